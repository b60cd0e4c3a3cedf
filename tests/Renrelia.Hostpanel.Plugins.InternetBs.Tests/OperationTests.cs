/*
 * Tests for the less common branches of the order, DNS and email forwarding jobs: checks made
 * before any request, a retry after a lost answer, a renewal or DNS move that is partly done, and
 * refusals for records or rules the registry cannot hold. Each test drives the plug-in through
 * _panel and checks the result, the held domain and the commands in _panel.Sent. Move builds one
 * DNS update, an A record at www replaced by a CNAME, and two tests share it.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using InternetBs.StandIn;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Tests;

/// <summary>The branches of the orders, DNS and forwarding clusters.</summary>
public sealed class OperationTests
{
    private static readonly CancellationToken Ct = CancellationToken.None;
    private static readonly DateTime Today = DateTime.UtcNow.Date;
    private readonly Panel _panel = new();

    [Fact]
    public async Task An_order_out_of_term_or_with_extended_attributes_is_refused_before_any_request()
    {
        // Eleven years, an extended attribute, a zero-year renewal and a blank transfer code are
        // all refused locally; the empty Sent shows that none of them reached the registry.
        var tooLong = await _panel.Plugin.RegisterAsync(_panel.Order(years: 11), Ct);
        var attributes = await _panel.Plugin.RegisterAsync(
            _panel.Order() with { ExtendedAttributes = new Dictionary<string, string> { ["x-nexus"] = "C11" } }, Ct);
        var renewal = await _panel.Plugin.RenewAsync(new(_panel.Connection, new("example.com"), 0, null), Ct);
        var transfer = await _panel.Plugin.TransferAsync(
            new(_panel.Connection, "other.com", 1, "  ", Panel.Contact, new(), false, new Dictionary<string, string>()), Ct);

        Assert.Equal(RegistrarRefusalReason.OrderFailed, tooLong.Reason);
        Assert.Equal(RegistrarRefusalReason.ExtendedAttributesNotSupported, attributes.Reason);
        Assert.Equal(RegistrarRefusalReason.OrderFailed, renewal.Reason);
        Assert.Equal(RegistrarRefusalReason.InvalidTransferCode, transfer.Reason);
        Assert.Empty(_panel.Sent);
    }

    [Fact]
    public async Task A_register_that_meets_already_exists_and_finds_the_domain_held_is_already_done()
    {
        // Domain/Create is passed on to the registry so the domain really is created, then
        // replaced by a FAILURE with code 100022. Every other command gets null, and the test
        // relies on such requests being answered normally.
        _panel.Script = async (request, ct) =>
        {
            if (!request.RequestUri!.AbsolutePath.EndsWith("Domain/Create"))
                return null;

            // The first attempt went through at the registry; only its answer was lost.
            await new HttpMessageInvoker(_panel.Api, disposeHandler: false).SendAsync(request, ct);
            return new HttpResponseMessage { RequestMessage = request, Content = new StringContent("{\"status\":\"FAILURE\",\"code\":100022}") };
        };

        // After the already-exists failure, the job finds the domain held with the expected
        // two-year expiry and reports AlreadyDone; auto renew still ends up switched on.
        var result = await _panel.Plugin.RegisterAsync(_panel.Order(years: 2, autoRenew: true), Ct);

        Assert.Equal(ResultOutcome.AlreadyDone, result.Outcome);
        Assert.Equal(new DateTimeOffset(Today.AddYears(2)), result.Value!.ExpiresAt);
        Assert.True(_panel.Held().AutoRenew);
    }

    [Fact]
    public async Task A_register_refused_for_a_name_held_elsewhere_is_refused()
    {
        // Code 100017 is classified as DomainUnavailable, and the job refuses with that same
        // reason.
        _panel.Answer("Domain/Create", "{\"status\":\"FAILURE\",\"code\":100017}");

        var result = await _panel.Plugin.RegisterAsync(_panel.Order(), Ct);

        Assert.Equal(RegistrarRefusalReason.DomainUnavailable, result.Reason);
    }

    [Fact]
    public async Task A_renewal_the_registry_already_shows_is_already_done()
    {
        await _panel.RegisterAsync(years: 3);

        // The caller expects a current expiry one year out and renews by two, giving Today plus
        // three years; the domain already holds that expiry, so the job reports AlreadyDone
        // without sending Domain/Renew.
        var result = await _panel.Plugin.RenewAsync(
            new(_panel.Connection, new("example.com"), 2, new DateTimeOffset(Today.AddYears(1))), Ct);

        Assert.Equal(ResultOutcome.AlreadyDone, result.Outcome);
        Assert.Equal(Today.AddYears(3), _panel.Held().ExpiresAt);
        Assert.DoesNotContain("Domain/Renew", _panel.Sent);
    }

    [Fact]
    public async Task A_dns_move_adds_the_new_record_before_it_removes_the_old_one()
    {
        (await _panel.RegisterAsync()).Records.Add(new StandInRecord("www.example.com", "A", "192.0.2.1", 600, null));

        // The type changes from A to CNAME, so the job lists the zone, adds the new record and
        // only then removes the old one, as the order in Sent shows.
        var result = await _panel.Plugin.UpdateDnsRecordAsync(Move(), Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.Equal(["Domain/DnsRecord/List", "Domain/DnsRecord/Add", "Domain/DnsRecord/Remove"], _panel.Sent);
        Assert.Equal([new StandInRecord("www.example.com", "CNAME", "example.net", 300, null)], _panel.Held().Records);
    }

    [Fact]
    public async Task A_retried_dns_move_only_finishes_what_is_left()
    {
        var held = await _panel.RegisterAsync();
        held.Records.Add(new StandInRecord("www.example.com", "A", "192.0.2.1", 600, null));
        held.Records.Add(new StandInRecord("www.example.com", "CNAME", "example.net", 300, null));

        // Both records already exist, as after an interrupted move; the first call only removes
        // the A record, and the second finds nothing left to do.
        var removing = await _panel.Plugin.UpdateDnsRecordAsync(Move(), Ct);
        var done = await _panel.Plugin.UpdateDnsRecordAsync(Move(), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (removing.Outcome, done.Outcome));
        Assert.DoesNotContain("Domain/DnsRecord/Add", _panel.Sent);
        Assert.Equal([new StandInRecord("www.example.com", "CNAME", "example.net", 300, null)], held.Records);
    }

    [Fact]
    public async Task Deleting_a_record_not_held_is_already_done_and_one_that_cannot_be_written_is_refused()
    {
        await _panel.RegisterAsync();

        // Deleting a record the zone lacks is AlreadyDone, while an A record with a priority and a
        // host containing an underscore are refused as InvalidInput.
        var deleted = await _panel.Plugin.DeleteDnsRecordAsync(
            new(_panel.Connection, new("example.com"), new(null, RegistrarDnsRecordType.A, "www", "192.0.2.1", 0, null)), Ct);
        var priority = await _panel.Plugin.AddDnsRecordAsync(
            new(_panel.Connection, new("example.com"), new(null, RegistrarDnsRecordType.A, "www", "192.0.2.1", 600, 10)), Ct);
        var outside = await _panel.Plugin.AddDnsRecordAsync(
            new(_panel.Connection, new("example.com"), new(null, RegistrarDnsRecordType.A, "bad_host", "192.0.2.1", 600, null)), Ct);

        Assert.Equal(ResultOutcome.AlreadyDone, deleted.Outcome);
        Assert.Equal(RegistrarRefusalReason.InvalidInput, priority.Reason);
        Assert.Equal(RegistrarRefusalReason.InvalidInput, outside.Reason);
        // Three calls produce only two List reads and no write, so one of them is decided without
        // reading the zone.
        Assert.Equal(["Domain/DnsRecord/List", "Domain/DnsRecord/List"], _panel.Sent);
    }

    [Fact]
    public async Task A_zone_of_a_domain_not_held_is_not_found()
    {
        // free.com is not held, so its zone is NotFound, while a malformed name is refused as
        // OperationDisabled.
        var result = await _panel.Plugin.GetDnsRecordsAsync(_panel.Domain("free.com"), Ct);
        var invalid = await _panel.Plugin.GetDnsRecordsAsync(_panel.Domain("not a domain"), Ct);

        Assert.Equal(ResultOutcome.NotFound, result.Outcome);
        Assert.Equal(RegistrarRefusalReason.OperationDisabled, invalid.Reason);
    }

    [Fact]
    public async Task A_forward_elsewhere_a_missing_rule_and_another_domains_source_are_refused()
    {
        (await _panel.RegisterAsync()).Forwards["info@example.com"] = "dest@example.net";

        // These are a source already forwarded to another destination, a rule that does not exist,
        // and a source in another domain. Only forwarding lists are sent, and the existing rule
        // stays as it was.
        var elsewhere = await _panel.Plugin.AddEmailForwardingRuleAsync(
            new(_panel.Connection, new("example.com"), new("info", "other@example.net")), Ct);
        var missing = await _panel.Plugin.UpdateEmailForwardingRuleAsync(
            new(_panel.Connection, new("example.com"), new("sales", "other@example.net")), Ct);
        var foreign = await _panel.Plugin.AddEmailForwardingRuleAsync(
            new(_panel.Connection, new("example.com"), new("sales@other.com", "other@example.net")), Ct);

        Assert.Equal(RegistrarRefusalReason.OperationDisabled, elsewhere.Reason);
        Assert.Equal(ResultOutcome.NotFound, missing.Outcome);
        Assert.Equal(RegistrarRefusalReason.OperationDisabled, foreign.Reason);
        Assert.Equal("dest@example.net", Assert.Single(_panel.Held().Forwards).Value);
        Assert.All(_panel.Sent, command => Assert.Equal("Domain/EmailForward/List", command));
    }

    /// <summary>
    /// The old A record is given with TTL 0 and the new CNAME with TTL 300; both sit at www, so the
    /// move changes the type and value at a single name.
    /// </summary>
    private RegistrarDnsRecordUpdateContext Move() => new(
        _panel.Connection,
        new("example.com"),
        new(null, RegistrarDnsRecordType.A, "www", "192.0.2.1", 0, null),
        new(null, RegistrarDnsRecordType.Cname, "www", "example.net", 300, null));
}
