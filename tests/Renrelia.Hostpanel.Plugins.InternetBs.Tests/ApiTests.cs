/*
 * Unit tests for the InternetBs plug-in's lower layers. Crafted JSON answers go through
 * InternetBsAnswer.Parse into the error classifier, the outcome mapper and the price-list,
 * domain-state and date readers. Other tests drive CheckAvailabilityAsync through a Panel to check
 * how HTTP status codes, oversize bodies, foreign hosts and a missed deadline become exceptions.
 * Refusal and Success at the end build a parsed answer from a fragment of JSON members, so each
 * test states only the members it cares about. The connection rows check which credential and URL
 * combinations TryCreate accepts, and which base URI each one yields.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Microsoft.Extensions.Time.Testing;
using Renrelia.Hostpanel.Plugins.InternetBs.Application;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;
using Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Tests;

/// <summary>The rules the jobs rest on: errors and outcomes, the HTTP exchange, the connection and the readers.</summary>
public sealed class ApiTests
{
    /// <summary>
    /// CancellationToken.None never cancels, so the timeout test can end only through the plug-in's
    /// own deadline.
    /// </summary>
    private static readonly CancellationToken Ct = CancellationToken.None;
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with its own Panel and
    /// nothing recorded by one test carries over to the next.
    /// </summary>
    private readonly Panel _panel = new();

    /// <summary>
    /// Several codes share a failure: 100002 and 100003 are both InvalidRequest, and 100023 and
    /// 104002 are both Missing.
    /// </summary>
    [Theory]
    [InlineData(107002, "AccessDenied")]
    [InlineData(100005, "NotHeld")]
    [InlineData(100017, "DomainUnavailable")]
    [InlineData(100002, "InvalidRequest")]
    [InlineData(100003, "InvalidRequest")]
    [InlineData(100022, "AlreadyExists")]
    [InlineData(100023, "Missing")]
    [InlineData(104002, "Missing")]
    [InlineData(104003, "Conflict")]
    [InlineData(106003, "TransferNotAllowed")]
    public void Each_error_code_names_its_failure(int code, string failure)
    {
        // The code is written as a JSON string here, for example "code":"107002", while other
        // tests write it as a number, so Classify must accept both forms.
        Assert.Equal(Enum.Parse<InternetBsFailure>(failure), InternetBsErrors.Classify(Refusal($"\"code\":\"{code}\"")));
    }

    [Fact]
    public void A_contact_field_in_the_details_is_a_contact_failure_and_an_unknown_code_is_unexpected()
    {
        // The same code 100002 becomes ContactInvalid when a details entry names a contact field
        // such as Admin_Email, but stays InvalidRequest for a field like Period.
        Assert.Equal(
            InternetBsFailure.ContactInvalid,
            InternetBsErrors.Classify(Refusal("\"code\":100002,\"details\":[{\"field\":\"Admin_Email\"}]")));
        Assert.Equal(
            InternetBsFailure.InvalidRequest,
            InternetBsErrors.Classify(Refusal("\"code\":100002,\"details\":[{\"field\":\"Period\"}]")));
        // An unknown code, or no code at all, throws instead of yielding any failure value.
        Assert.Throws<InternetBsUnexpectedReplyException>(() => InternetBsErrors.Classify(Refusal("\"code\":999999")));
        Assert.Throws<InternetBsUnexpectedReplyException>(() => InternetBsErrors.Classify(Refusal("\"message\":\"no code\"")));
    }

    [Theory]
    [InlineData("AccessDenied", "Unauthorised")]
    [InlineData("DomainUnavailable", "DomainUnavailable")]
    [InlineData("ContactInvalid", "ContactRejected")]
    [InlineData("TransferNotAllowed", "TransferRefused")]
    [InlineData("InvalidRequest", "OrderFailed")]
    [InlineData("AlreadyExists", "OrderFailed")]
    [InlineData("Missing", "OrderFailed")]
    [InlineData("Conflict", "OrderFailed")]
    [InlineData("NotHeld", "NotFound")]
    public void Each_failure_maps_to_its_refusal(string failure, string reason)
    {
        // Every row passes OrderFailed as the second argument; AccessDenied must become
        // Unauthorised and NotHeld must become NotFound.
        Assert.Equal(
            Enum.Parse<RegistrarRefusalReason>(reason),
            InternetBsOutcomes.ReasonOf(Enum.Parse<InternetBsFailure>(failure), RegistrarRefusalReason.OrderFailed));
    }

    [Fact]
    public void A_domain_not_held_is_not_found_for_reads_and_writes_and_no_failure_is_no_failure()
    {
        // default(InternetBsFailure) means no failure, so asking for its reason is an argument
        // error, not a refusal.
        Assert.Throws<ArgumentOutOfRangeException>(() => InternetBsOutcomes.ReasonOf(default, RegistrarRefusalReason.OrderFailed));
        // NotHeld gives a NotFound outcome both through ValueFailure for reads and through Changed
        // for writes, while another failure such as Conflict stays Refused.
        Assert.Equal(
            ResultOutcome.NotFound,
            InternetBsOutcomes.ValueFailure<RegistrarOrder>(InternetBsFailure.NotHeld, RegistrarRefusalReason.OrderFailed).Outcome);
        Assert.Equal(
            ResultOutcome.NotFound,
            InternetBsOutcomes.Changed(InternetBsFailure.NotHeld, RegistrarRefusalReason.InvalidInput).Outcome);
        Assert.Equal(
            ResultOutcome.Refused,
            InternetBsOutcomes.Changed(InternetBsFailure.Conflict, RegistrarRefusalReason.InvalidInput).Outcome);
    }

    [Theory]
    [InlineData(429, "RateLimited")]
    [InlineData(503, "ServerError")]
    public async Task A_busy_or_failing_registry_is_unavailable(int status, string kind)
    {
        // The body "{}" has no status and would fail to parse, yet the expected exception is
        // Unavailable, so status 429 or 503 is judged before the body is read.
        _panel.Answer("Domain/Check", "{}", (HttpStatusCode)status);

        var error = await Assert.ThrowsAsync<InternetBsUnavailableException>(CheckAsync);

        Assert.Equal(Enum.Parse<InternetBsUnavailableKind>(kind), error.Kind);
    }

    [Fact]
    public async Task A_non_200_answer_an_answer_over_the_limit_and_one_from_another_host_are_unexpected()
    {
        // The body is a well-formed FAILURE with a known code, but a 400 still throws an
        // unexpected reply, so only a 200 answer reaches the classifier.
        _panel.Answer("Domain/Check", "{\"status\":\"FAILURE\",\"code\":100002}", HttpStatusCode.BadRequest);
        await Assert.ThrowsAsync<InternetBsUnexpectedReplyException>(CheckAsync);

        // RequestMessage is the real request, so the only fault is a body one byte longer than
        // InternetBsLimits.MaxResponseBytes.
        _panel.Script = (request, _) => Task.FromResult<HttpResponseMessage?>(new HttpResponseMessage
        {
            RequestMessage = request,
            Content = new ByteArrayContent(new byte[InternetBsLimits.MaxResponseBytes + 1]),
        });
        await Assert.ThrowsAsync<InternetBsUnexpectedReplyException>(CheckAsync);

        // The body is a valid answer, but RequestMessage names another host, so where the answer
        // claims to come from is the only fault.
        _panel.Script = (_, _) => Task.FromResult<HttpResponseMessage?>(new HttpResponseMessage
        {
            RequestMessage = new HttpRequestMessage(HttpMethod.Post, "https://elsewhere.example/Domain/Check"),
            Content = new StringContent("{\"status\":\"AVAILABLE\"}"),
        });
        await Assert.ThrowsAsync<InternetBsUnexpectedReplyException>(CheckAsync);
    }

    [Fact]
    public async Task A_registry_that_never_answers_times_out_at_the_deadline()
    {
        // With FakeTimeProvider, the 5-second deadline moves only when the test calls Advance, so
        // no real time passes.
        var time = new FakeTimeProvider();
        var panel = new Panel(deadline: TimeSpan.FromSeconds(5), time: time);
        var entered = new TaskCompletionSource();
        // The script signals that it has started and then waits on the request's token
        // indefinitely, so the call can end only when the plug-in cancels that token at its
        // deadline.
        panel.Script = async (_, ct) =>
        {
            entered.SetResult();
            await Task.Delay(Timeout.Infinite, ct);
            return null;
        };

        var call = panel.Plugin.CheckAvailabilityAsync(new(panel.Connection, "example.com"), Ct);
        // Waiting until the request is in flight makes sure time is not advanced before the call
        // has started.
        await entered.Task;
        // At 4 of the 5 seconds the call must still be running; the last second reaches the
        // deadline and the call fails with Kind Timeout.
        time.Advance(TimeSpan.FromSeconds(4));
        Assert.False(call.IsCompleted);
        time.Advance(TimeSpan.FromSeconds(1));

        Assert.Equal(InternetBsUnavailableKind.Timeout, (await Assert.ThrowsAsync<InternetBsUnavailableException>(() => call)).Kind);
    }

    /// <summary>
    /// Each body fails in a different way: it is not JSON, it is an array instead of an object, or
    /// its status is a number instead of a string.
    /// </summary>
    [Theory]
    [InlineData("not json")]
    [InlineData("[\"status\"]")]
    [InlineData("{\"status\":1}")]
    public void An_answer_that_is_not_json_or_has_no_status_is_unexpected(string body)
    {
        Assert.Throws<InternetBsUnexpectedReplyException>(() => InternetBsAnswer.Parse("Domain/Info", body));
    }

    [Theory]
    [InlineData(null, "password", null, true, null)]
    [InlineData("key", " ", null, true, null)]
    [InlineData("key", "pass word", null, true, null)]
    [InlineData("key", "password", "https://api.internet.bs/", true, null)]
    [InlineData("key", "password", "https://testapi.internet.bs/v2/", true, null)]
    [InlineData(" key ", "password", null, true, "https://testapi.internet.bs/")]
    [InlineData("key", "password", "https://API.internet.bs", false, "https://api.internet.bs/")]
    public void A_connection_needs_credentials_and_the_host_of_its_environment(
        string? account, string key, string? url, bool testMode, string? baseUri)
    {
        var connection = InternetBsConnection.TryCreate(new RegistrarConnection(account, key, null, url, testMode));

        Assert.Equal(baseUri, connection?.BaseUri.ToString());
        Assert.Equal(baseUri is null ? null : "key", connection?.ApiKey);
    }

    [Fact]
    public void The_price_list_is_ordered_by_tld_and_a_price_must_be_a_number()
    {
        // The types arrive with a leading dot and in any case (.NET). The com entry has two
        // periods. The org entry, whose only operation is restore, is dropped without its
        // unreadable price causing an error.
        var answer = Success(
            "\"currency\":\"EUR\",\"product\":[" +
            "{\"type\":\".NET\",\"operation\":\"renewal\",\"period\":{\"1\":\"9.50\"}}," +
            "{\"type\":\".com\",\"operation\":\"registration\",\"period\":{\"1\":\"8.00\",\"2\":\"16.00\"}}," +
            "{\"type\":\".org\",\"operation\":\"restore\",\"period\":{\"1\":\"oops\"}}]");

        var prices = InternetBsPriceListReader.Read(answer);

        // Tlds are stored lower-case without the dot and sorted, so com comes before net even
        // though net came first; Register and Renew are keyed by the period number.
        Assert.Equal(["com", "net"], prices.Select(price => price.Tld));
        Assert.Equal(16.00m, prices[0].Register[2]);
        Assert.Equal(9.50m, prices[1].Renew[1]);
        // A thousands separator as in 1,200.00 throws instead of being read as 1200.
        Assert.Throws<InternetBsUnexpectedReplyException>(() => InternetBsPriceListReader.Read(Success(
            "\"currency\":\"EUR\",\"product\":[{\"type\":\".com\",\"operation\":\"renewal\",\"period\":{\"1\":\"1,200.00\"}}]")));
    }

    /// <summary>
    /// Both REGISTERED and REGISTRAR LOCKED count as Active, and an unknown word falls back to
    /// Pending instead of throwing.
    /// </summary>
    [Theory]
    [InlineData("REGISTERED", "Active")]
    [InlineData("REGISTRAR LOCKED", "Active")]
    [InlineData("PENDING TRANSFER", "PendingTransfer")]
    [InlineData("SOMETHING NEW", "Pending")]
    public void A_status_word_reads_as_its_state(string word, string state)
    {
        Assert.Equal(Enum.Parse<InternetBsDomainState>(state), InternetBsDomainReader.StateOf(word));
    }

    [Fact]
    public void A_date_must_be_written_yyyy_MM_dd()
    {
        // Success(string.Empty) parses {"status":"SUCCESS"} with no other members, which is enough
        // for the date reader's answer argument.
        var answer = Success(string.Empty);

        // Only the slashed form parses: 2027/03/04 is midnight UTC on 4 March 2027, n/a gives no
        // date, and 2027-03-04 throws.
        Assert.Equal(new DateTimeOffset(2027, 3, 4, 0, 0, 0, TimeSpan.Zero), InternetBsDates.Read(answer, "2027/03/04"));
        Assert.Null(InternetBsDates.Read(answer, "n/a"));
        Assert.Throws<InternetBsUnexpectedReplyException>(() => InternetBsDates.Read(answer, "2027-03-04"));
    }

    /// <summary>
    /// The exception this call meets depends on what _panel was set to answer for Domain/Check.
    /// </summary>
    private Task CheckAsync() => _panel.Plugin.CheckAvailabilityAsync(new(_panel.Connection, "example.com"), Ct);

    /// <summary>
    /// Wraps members in a FAILURE object parsed as the reply to Domain/Create; for example
    /// "code":100017 gives {"status":"FAILURE","code":100017}.
    /// </summary>
    private static InternetBsAnswer Refusal(string members) =>
        InternetBsAnswer.Parse("Domain/Create", $"{{\"status\":\"FAILURE\",{members}}}");

    /// <summary>
    /// The comma is added only when members is non-empty, so Success(string.Empty) still produces
    /// valid JSON.
    /// </summary>
    private static InternetBsAnswer Success(string members) =>
        InternetBsAnswer.Parse("Account/PriceList/Get", $"{{\"status\":\"SUCCESS\"{(members.Length > 0 ? "," : string.Empty)}{members}}}");
}
