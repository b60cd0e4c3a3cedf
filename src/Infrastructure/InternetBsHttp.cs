using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;
using System.Net;
using System.Net.Http.Headers;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure;

/// <summary>
/// Makes one POST to an Internet.bs command and hands back the status and the answer,
/// and nothing else — reading the answer is the mapping's business.
/// </summary>
internal sealed class InternetBsHttp
{
    private const string JsonMediaType = "application/json";

    /// <summary>
    /// One deadline covers a whole SendAsync call, from the request through to the last byte of the
    /// body.
    /// </summary>
    private readonly IPanelTransport _transport;
    private readonly PluginHttp _http;
    private readonly TimeSpan _deadline;
    private readonly TimeProvider _time;

    public InternetBsHttp(IPanelTransport transport, TimeSpan deadline, TimeProvider time)
    {
        _transport = transport;
        _http = new PluginHttp(time);
        _deadline = deadline;
        _time = time;
    }

    public async Task<InternetBsHttpReply> SendAsync(
        InternetBsConnection connection,
        InternetBsCall call,
        CancellationToken ct)
    {
        // The deadline is one promise about the whole attempt, so the clock starts before
        // the request does and each read is offered only what is left of it.
        long started = _time.GetTimestamp();
        try
        {
            HttpClient http = _transport.CreateClient();
            using HttpRequestMessage request = Build(connection, call);
            using HttpResponseMessage response =
                await _http.SendAsync(http, request, Remaining(started), ct);
            // A redirect off the API host ends here, before its status or body counts for
            // anything; the fault is translated below.
            PluginHttp.EnsureFinalHost(response, connection.BaseUri);

            // A busy registry answering "slow down" is not a refused request — asking
            // again later, unchanged, is the whole point.
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                throw new InternetBsUnavailableException(
                    call.Command,
                    InternetBsUnavailableKind.RateLimited,
                    (int)response.StatusCode);
            }

            // Any 5xx means the registry is down rather than the request wrong. Other statuses,
            // 4xx included, go on to be read, because the body is where a refusal is explained.
            if ((int)response.StatusCode >= 500)
            {
                throw new InternetBsUnavailableException(
                    call.Command,
                    InternetBsUnavailableKind.ServerError,
                    (int)response.StatusCode);
            }

            // A body longer than the cap ends as OverLimit and becomes an unexpected reply.
            byte[] body = await _http.ReadBoundedAsync(
                response,
                InternetBsLimits.MaxResponseBytes,
                Remaining(started),
                ct);
            // The body is decoded as UTF-8 whatever charset the response declares.
            return new InternetBsHttpReply(response.StatusCode, System.Text.Encoding.UTF8.GetString(body));
        }
        catch (PluginHttpException exception)
        {
            throw Translate(exception, call.Command);
        }
    }

    /// <summary>
    /// Never zero or negative. With a 30 s deadline and 30.5 s gone, this gives one tick, so the
    /// read times out at once instead of being handed no time at all.
    /// </summary>
    private TimeSpan Remaining(long started)
    {
        TimeSpan left = _deadline - _time.GetElapsedTime(started);
        return left > TimeSpan.Zero ? left : TimeSpan.FromTicks(1);
    }

    /// <summary>
    /// A fault not named here is taken as the host being unreachable, which leaves it open to a
    /// later retry.
    /// </summary>
    private static Exception Translate(PluginHttpException exception, string command)
    {
        return exception.Fault switch
        {
            // An answer that was too long or came from elsewhere is not a valid one —
            // asking again says nothing new.
            PluginHttpFault.OverLimit
                => new InternetBsUnexpectedReplyException(command, "the answer is longer than the limit"),
            PluginHttpFault.WrongHost
                => new InternetBsUnexpectedReplyException(command, "the answer did not come from the API host"),
            PluginHttpFault.TimedOut
                => new InternetBsUnavailableException(command, InternetBsUnavailableKind.Timeout),
            _ => new InternetBsUnavailableException(command, InternetBsUnavailableKind.Unreachable)
        };
    }

    /// <summary>
    /// The credentials go first, then the command's parameters in their own order, all in the form
    /// body. The command resolves as a relative URI, so a base path /api/ with Domain/Info gives
    /// /api/Domain/Info, while /api without the slash would be replaced.
    /// </summary>
    private static HttpRequestMessage Build(InternetBsConnection connection, InternetBsCall call)
    {
        var fields = new List<KeyValuePair<string, string>>
        {
            new("ApiKey", connection.ApiKey),
            new("Password", connection.Password),
            new("ResponseFormat", "JSON")
        };
        fields.AddRange(call.Parameters);

        var request = new HttpRequestMessage(HttpMethod.Post, new Uri(connection.BaseUri, call.Command))
        {
            Content = new FormUrlEncodedContent(fields)
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        return request;
    }
}

/// <summary>
/// Status and body only; whether the body means success is left to InternetBsAnswer.
/// </summary>
internal sealed record InternetBsHttpReply(HttpStatusCode Status, string Body)
{
    // Only the length of the body is printed, never what it holds.
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Status = ").Append((int)Status);
        builder.Append(", Body = ").Append(Body.Length).Append(" characters");
        return true;
    }
}
