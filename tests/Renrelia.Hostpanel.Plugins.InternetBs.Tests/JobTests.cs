/*
 * End-to-end tests that run each registrar job of the plug-in against the registry behind
 * _panel.Api, then check both the result and the domain the registry holds. A test sets up state
 * through RegisterAsync or by editing the object Held returns, calls one Plugin method with
 * _panel.Connection, and often repeats the call to prove the second one is AlreadyDone.
 * _panel.Sent lists the registry commands in order, which lets tests show that a repeat or a
 * refusal sends no write.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using InternetBs.StandIn;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Tests;

/// <summary>One test a job, through the plug-in as the panel joins it, checked against the stand-in's state.</summary>
public sealed class JobTests
{
    private static readonly CancellationToken Ct = CancellationToken.None;
    /// <summary>
    /// Expected expiries are built as this UTC date plus whole years, so they match only when the
    /// registry counts terms from the same day.
    /// </summary>
    private static readonly DateTime Today = DateTime.UtcNow.Date;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own registry and command
    /// log.
    /// </summary>
    private readonly Panel _panel = new();

    [Fact]
    public async Task Availability_tells_a_held_name_from_a_free_one()
    {
        // Registering example.com first makes it held, so only free.com should be available.
        await _panel.RegisterAsync();

        var held = await _panel.Plugin.CheckAvailabilityAsync(new(_panel.Connection, "example.com"), Ct);
        var free = await _panel.Plugin.CheckAvailabilityAsync(new(_panel.Connection, "free.com"), Ct);

        // The whole availability record is compared, so a held name must come back with Available
        // false and Reason Taken.
        Assert.Equal(new RegistrarAvailability(false) { Reason = RegistrarAvailabilityReason.Taken }, held.Value);
        Assert.True(free.Value!.Available);
    }

    [Fact]
    public async Task Pricing_lists_the_price_table()
    {
        var result = await _panel.Plugin.GetTldPricingAsync(new(_panel.Connection), Ct);

        var com = Assert.Single(result.Value!, price => price.Tld == "com");
        Assert.Equal(_panel.Api.Currency, com.Currency);
        // Each operation's period-to-price map must equal the registry's own table for com; net
        // has no transfer prices there, so its Transfer map is empty, not absent.
        Assert.Equal(_panel.Api.Prices["com"]["registration"], com.Register);
        Assert.Equal(_panel.Api.Prices["com"]["transfer"], com.Transfer);
        Assert.Equal(_panel.Api.Prices["com"]["renewal"], com.Renew);
        Assert.Empty(result.Value!.Single(price => price.Tld == "net").Transfer);
    }

    [Fact]
    public async Task Register_holds_the_domain_and_switches_auto_renew_on()
    {
        // With two years, auto renew and privacy on, the expiry is two years from today and the
        // last RegistrarOrder flag is false; a transfer, below, gives true.
        var result = await _panel.Plugin.RegisterAsync(_panel.Order(years: 2, autoRenew: true) with { WhoisPrivacy = true }, Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.Equal(new RegistrarOrder("example.com", new DateTimeOffset(Today.AddYears(2)), false), result.Value);
        Assert.True(_panel.Held().AutoRenew);
        Assert.True(_panel.Held().Private);
        // ns1.example.net comes from the order Panel builds.
        Assert.Equal(["ns1.example.net"], _panel.Held().Nameservers);
    }

    [Fact]
    public async Task Transfer_leaves_the_domain_pending()
    {
        // The transfer code " CODE " is padded with spaces and still succeeds, while an all-blank
        // code is refused in OperationTests.
        var result = await _panel.Plugin.TransferAsync(
            new(_panel.Connection, "other.com", 1, " CODE ", Panel.Contact, new(), false, new Dictionary<string, string>()), Ct);

        // A transfer reports no expiry and sets the last flag, and the registry holds the name
        // with status PENDING TRANSFER.
        Assert.Equal(new RegistrarOrder("other.com", null, true), result.Value);
        Assert.Equal("PENDING TRANSFER", _panel.Held("other.com").Status);
    }

    [Fact]
    public async Task Renew_extends_the_expiry()
    {
        await _panel.RegisterAsync();

        // Registered for one year and renewed by two, so the expiry lands at Today plus three
        // years; null is given in place of the expected current expiry.
        var result = await _panel.Plugin.RenewAsync(new(_panel.Connection, new("example.com"), 2, null), Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.Equal(Today.AddYears(3), _panel.Held().ExpiresAt);
        Assert.Equal(new DateTimeOffset(Today.AddYears(3)), result.Value!.ExpiresAt);
    }

    [Fact]
    public async Task Domain_active_reports_the_held_state()
    {
        await _panel.RegisterAsync();

        var result = await _panel.Plugin.CheckDomainActiveAsync(_panel.Domain(), Ct);

        Assert.Equal(new RegistrarOrder("example.com", new DateTimeOffset(Today.AddYears(1)), false), result.Value);
    }

    [Fact]
    public async Task Cancel_transfer_drops_a_pending_transfer_and_refuses_an_active_domain()
    {
        await _panel.RegisterAsync();
        // The status is set directly because only a domain with a transfer in progress can be
        // cancelled.
        _panel.Held().Status = "PENDING TRANSFER";

        var result = await _panel.Plugin.CancelTransferAsync(_panel.Domain(), Ct);
        // Captured before the second RegisterAsync re-creates example.com for the refusal case.
        var dropped = !_panel.Api.Domains.ContainsKey("example.com");
        await _panel.RegisterAsync();
        var active = await _panel.Plugin.CancelTransferAsync(_panel.Domain(), Ct);

        Assert.Equal((ResultOutcome.Done, true), (result.Outcome, dropped));
        Assert.Equal(RegistrarRefusalReason.NotApplicable, active.Reason);
        // The only command recorded is one Domain/Info, so the refusal for an active domain is
        // decided from a read and sends no write.
        Assert.Equal(["Domain/Info"], _panel.Sent);
    }

    [Fact]
    public async Task Outgoing_transfer_unlocks_a_locked_domain()
    {
        (await _panel.RegisterAsync()).Locked = true;

        var result = await _panel.Plugin.InitiateOutgoingTransferAsync(_panel.Domain(), Ct);
        // The repeat finds the domain already unlocked and reports AlreadyDone.
        var again = await _panel.Plugin.InitiateOutgoingTransferAsync(_panel.Domain(), Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.False(_panel.Held().Locked);
        Assert.Equal(ResultOutcome.AlreadyDone, again.Outcome);
    }

    [Fact]
    public async Task Epp_code_is_the_held_transfer_code()
    {
        var held = await _panel.RegisterAsync();

        // The code is read before it is cleared; a domain without a code is then refused as
        // NotApplicable instead of returning an empty code.
        var code = held.AuthCode;
        var result = await _panel.Plugin.GetEppCodeAsync(_panel.Domain(), Ct);
        held.AuthCode = null;
        var none = await _panel.Plugin.GetEppCodeAsync(_panel.Domain(), Ct);

        Assert.Equal(new RegistrarEppCode(code!), result.Value);
        Assert.Equal(RegistrarRefusalReason.NotApplicable, none.Reason);
    }

    [Fact]
    public async Task Nameservers_are_delegated_once()
    {
        await _panel.RegisterAsync();

        // The first list is mixed case with a trailing dot and is stored as ns1.host.org and
        // ns2.host.org. The second call gives the same names in another order and counts as the
        // same set, so it is AlreadyDone. A name with a space is refused as NameserversRejected.
        var result = await _panel.Plugin.SetNameserversAsync(new(_panel.Connection, new("example.com"), ["NS1.Host.org.", "ns2.host.org"]), Ct);
        var again = await _panel.Plugin.SetNameserversAsync(new(_panel.Connection, new("example.com"), ["ns2.host.org", "ns1.host.org"]), Ct);
        var rejected = await _panel.Plugin.SetNameserversAsync(new(_panel.Connection, new("example.com"), ["not a host"]), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (result.Outcome, again.Outcome));
        Assert.Equal(["ns1.host.org", "ns2.host.org"], _panel.Held().Nameservers);
        Assert.Equal(RegistrarRefusalReason.NameserversRejected, rejected.Reason);
    }

    [Fact]
    public async Task Auto_renew_is_switched()
    {
        (await _panel.RegisterAsync()).AutoRenew = true;

        // Auto renew was forced on beforehand, so switching it off is a real change and should be
        // Done.
        var result = await _panel.Plugin.SetAutoRenewAsync(new(_panel.Connection, new("example.com"), false), Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.False(_panel.Held().AutoRenew);
    }

    [Fact]
    public async Task Privacy_is_switched_once()
    {
        await _panel.RegisterAsync();

        var result = await _panel.Plugin.SetWhoisPrivacyAsync(new(_panel.Connection, new("example.com"), true), Ct);
        // Privacy was already on after the first call, so the repeat is AlreadyDone.
        var again = await _panel.Plugin.SetWhoisPrivacyAsync(new(_panel.Connection, new("example.com"), true), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (result.Outcome, again.Outcome));
        Assert.True(_panel.Held().Private);
    }

    [Fact]
    public async Task Lock_is_switched_and_a_repeat_sends_nothing()
    {
        await _panel.RegisterAsync();

        var result = await _panel.Plugin.SetRegistrarLockAsync(new(_panel.Connection, new("example.com"), true), Ct);
        var again = await _panel.Plugin.SetRegistrarLockAsync(new(_panel.Connection, new("example.com"), true), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (result.Outcome, again.Outcome));
        Assert.True(_panel.Held().Locked);
        // Each call starts with a Domain/Info read; only the first one goes on to
        // RegistrarLock/Enable, and the repeat stops after the read.
        Assert.Equal(["Domain/Info", "Domain/RegistrarLock/Enable", "Domain/Info"], _panel.Sent);
    }

    [Fact]
    public async Task Get_contact_is_the_held_registrant()
    {
        await _panel.RegisterAsync();

        var result = await _panel.Plugin.GetContactAsync(_panel.Domain(), Ct);

        // The registrant read back must equal Panel.Contact, the contact RegisterAsync stored.
        Assert.Equal(Panel.Contact, result.Value);
    }

    [Fact]
    public async Task Set_contact_changes_every_role_once()
    {
        await _panel.RegisterAsync();
        // The with expression copies Panel.Contact and changes only the names, so every other
        // field stays what RegisterAsync stored.
        var grace = Panel.Contact with { FirstName = "Grace", LastName = "Hopper" };

        var result = await _panel.Plugin.SetContactAsync(new(_panel.Connection, new("example.com"), grace, new()), Ct);
        var again = await _panel.Plugin.SetContactAsync(new(_panel.Connection, new("example.com"), grace, new()), Ct);
        // The three-letter country GBR is refused as ContactRejected, while the same contact with
        // its original country was accepted.
        var incomplete = await _panel.Plugin.SetContactAsync(
            new(_panel.Connection, new("example.com"), grace with { Country = "GBR" }, new()), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (result.Outcome, again.Outcome));
        // Every contact role held for the domain now has the first name Grace, so one SetContact
        // call writes all roles.
        Assert.All(_panel.Held().Contacts.Values, role => Assert.Equal("Grace", role["FirstName"]));
        Assert.Equal(RegistrarRefusalReason.ContactRejected, incomplete.Reason);
    }

    [Fact]
    public async Task Dns_list_reads_the_zone()
    {
        var held = await _panel.RegisterAsync();
        held.Records.Add(new StandInRecord("www.example.com", "A", "192.0.2.1", 600, null));
        held.Records.Add(new StandInRecord("example.com", "MX", "mail.example.com", 600, 10));
        held.Records.Add(new StandInRecord("www.elsewhere.com", "A", "192.0.2.9", 600, null));

        var result = await _panel.Plugin.GetDnsRecordsAsync(_panel.Domain(), Ct);

        // Ids come back null, and the MX keeps its priority 10 while the A record has none.
        Assert.Equal(
            [new(null, RegistrarDnsRecordType.A, "www", "192.0.2.1", 600, null), new(null, RegistrarDnsRecordType.Mx, "@", "mail.example.com", 600, 10)],
            result.Value!);
    }

    [Fact]
    public async Task Dns_add_writes_the_record_once()
    {
        await _panel.RegisterAsync();
        // Host @ stands for the apex and is stored in the registry as example.com.
        var record = new RegistrarDnsRecord(null, RegistrarDnsRecordType.Mx, "@", "mail.example.com", 600, 10);

        var result = await _panel.Plugin.AddDnsRecordAsync(new(_panel.Connection, new("example.com"), record), Ct);
        var again = await _panel.Plugin.AddDnsRecordAsync(new(_panel.Connection, new("example.com"), record), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (result.Outcome, again.Outcome));
        // A single MX after two adds shows that the repeat was recognised as already present.
        Assert.Equal([new StandInRecord("example.com", "MX", "mail.example.com", 600, 10)], _panel.Held().Records);
    }

    [Fact]
    public async Task Dns_update_changes_the_record_in_place()
    {
        (await _panel.RegisterAsync()).Records.Add(new StandInRecord("www.example.com", "A", "192.0.2.1", 600, null));

        var result = await _panel.Plugin.UpdateDnsRecordAsync(new(
            _panel.Connection,
            new("example.com"),
            new(null, RegistrarDnsRecordType.A, "www", "192.0.2.1", 0, null),
            new(null, RegistrarDnsRecordType.A, "www.example.com", "192.0.2.2", 300, null)), Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.Equal([new StandInRecord("www.example.com", "A", "192.0.2.2", 300, null)], _panel.Held().Records);
        Assert.Contains("Domain/DnsRecord/Update", _panel.Sent);
    }

    [Fact]
    public async Task Dns_delete_removes_the_held_record()
    {
        (await _panel.RegisterAsync()).Records.Add(new StandInRecord("www.example.com", "TXT", "Hello", 600, null));

        // The TXT record is matched with TTL 0 as well, so the TTL takes no part in finding the
        // record to delete.
        var result = await _panel.Plugin.DeleteDnsRecordAsync(
            new(_panel.Connection, new("example.com"), new(null, RegistrarDnsRecordType.Txt, "www", "Hello", 0, null)), Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.Empty(_panel.Held().Records);
    }

    [Fact]
    public async Task Email_forwarding_switch_is_not_supported()
    {
        // The job answers NotSupported without sending anything, as the empty Sent shows.
        var result = await _panel.Plugin.SetEmailForwardingAsync(new(_panel.Connection, new("example.com"), true), Ct);

        Assert.Equal(ResultOutcome.NotSupported, result.Outcome);
        Assert.Empty(_panel.Sent);
    }

    [Fact]
    public async Task Forwarding_rule_add_forwards_the_source()
    {
        await _panel.RegisterAsync();

        var result = await _panel.Plugin.AddEmailForwardingRuleAsync(
            new(_panel.Connection, new("example.com"), new("Info", "dest@example.net")), Ct);
        var again = await _panel.Plugin.AddEmailForwardingRuleAsync(
            new(_panel.Connection, new("example.com"), new("info@example.com", "DEST@example.net")), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (result.Outcome, again.Outcome));
        Assert.Equal("dest@example.net", _panel.Held().Forwards["info@example.com"]);
    }

    [Fact]
    public async Task Forwarding_rule_update_changes_the_destination()
    {
        (await _panel.RegisterAsync()).Forwards["info@example.com"] = "dest@example.net";

        var result = await _panel.Plugin.UpdateEmailForwardingRuleAsync(
            new(_panel.Connection, new("example.com"), new("info", "other@example.net")), Ct);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.Equal("other@example.net", _panel.Held().Forwards["info@example.com"]);
    }

    [Fact]
    public async Task Forwarding_rule_delete_removes_the_source_once()
    {
        (await _panel.RegisterAsync()).Forwards["info@example.com"] = "dest@example.net";

        var result = await _panel.Plugin.DeleteEmailForwardingRuleAsync(new(_panel.Connection, new("example.com"), "info"), Ct);
        // After the first delete the source is gone, so the repeat is AlreadyDone.
        var again = await _panel.Plugin.DeleteEmailForwardingRuleAsync(new(_panel.Connection, new("example.com"), "info"), Ct);

        Assert.Equal((ResultOutcome.Done, ResultOutcome.AlreadyDone), (result.Outcome, again.Outcome));
        Assert.Empty(_panel.Held().Forwards);
    }

    [Fact]
    public async Task Connection_test_connects_and_tells_a_wrong_password()
    {
        // A Panel built with "wrong" connects with a different password, which the registry
        // denies.
        var wrong = new Panel("wrong");

        var result = await _panel.Plugin.TestConnectionAsync(new(_panel.Connection), Ct);
        var denied = await wrong.Plugin.TestConnectionAsync(new(wrong.Connection), Ct);
        // With no ApiKey the connection is reported as incomplete, not as a denial.
        var incomplete = await _panel.Plugin.TestConnectionAsync(new(_panel.Connection with { ApiKey = null }), Ct);
        var hosts = new List<string>();
        // From here on the script only records each request's host; test mode picks
        // testapi.internet.bs and TestMode false picks api.internet.bs.
        _panel.Script = (request, _) => { hosts.Add(request.RequestUri!.Host); return Task.FromResult<HttpResponseMessage?>(null); };
        await _panel.Plugin.TestConnectionAsync(new(_panel.Connection), Ct);
        await _panel.Plugin.TestConnectionAsync(new(_panel.Connection with { TestMode = false }), Ct);

        Assert.Equal(["testapi.internet.bs", "api.internet.bs"], hosts);
        Assert.Equal(PanelConnectionOutcome.Connected, result.Outcome);
        Assert.Equal(PanelConnectionOutcome.AccessDenied, denied.Outcome);
        Assert.Equal(PanelConnectionOutcome.IncompleteConfiguration, incomplete.Outcome);
    }

    [Fact]
    public async Task Status_probe_reads_the_plugin_settings()
    {
        // GetStatusAsync takes no connection and uses the plug-in's settings; the healthy probe
        // mentions the test API, and the failing one names AccessDenied.
        var healthy = await _panel.Plugin.GetStatusAsync(Ct);
        var unhealthy = await new Panel("wrong").Plugin.GetStatusAsync(Ct);

        Assert.True(healthy.Healthy);
        Assert.Contains("test API", healthy.Message);
        Assert.False(unhealthy.Healthy);
        Assert.Contains(nameof(PanelConnectionOutcome.AccessDenied), unhealthy.Message);
    }
}
