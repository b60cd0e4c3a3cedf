// Stands in for the panel SDK (Hostpanel.Sdk), which cannot be had here: only what the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Http;

public enum PluginHttpFault
{
    TimedOut = 1,
    Unreachable,
    OverLimit,
    WrongHost,
}

public sealed class PluginHttpException(PluginHttpFault fault, Exception? inner = null)
    : Exception($"The HTTP exchange failed: {fault}.", inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>
/// Sends a plug-in's requests and reads their answers within a time-out measured on the given clock;
/// the caller's own cancellation stays an <see cref="OperationCanceledException"/>.
/// </summary>
public sealed class PluginHttp(TimeProvider time)
{
    public Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage request, TimeSpan timeout, CancellationToken ct) =>
        WithinAsync(timeout, ct, limit => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, limit));

    /// <summary>Reads the body, refusing one longer than <paramref name="maxBytes"/>.</summary>
    public Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan timeout, CancellationToken ct) =>
        WithinAsync(timeout, ct, async limit =>
        {
            await using var body = await response.Content.ReadAsStreamAsync(limit);
            using var kept = new MemoryStream();
            var buffer = new byte[81920];
            int read;
            while ((read = await body.ReadAsync(buffer, limit)) > 0)
            {
                if (kept.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.OverLimit);
                }

                kept.Write(buffer, 0, read);
            }

            return kept.ToArray();
        });

    /// <summary>Refuses an answer from a host other than <paramref name="baseUri"/>'s, as after a redirect.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri baseUri)
    {
        if (!string.Equals(response.RequestMessage?.RequestUri?.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
        {
            throw new PluginHttpException(PluginHttpFault.WrongHost);
        }
    }

    private async Task<T> WithinAsync<T>(TimeSpan timeout, CancellationToken ct, Func<CancellationToken, Task<T>> work)
    {
        using var timer = new CancellationTokenSource(timeout, time);
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            return await work(limit.Token);
        }
        catch (OperationCanceledException exception) when (timer.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.TimedOut, exception);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Unreachable, exception);
        }
    }
}
