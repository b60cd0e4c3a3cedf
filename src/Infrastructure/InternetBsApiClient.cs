using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;
using Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure;

/// <summary>
/// Every Internet.bs call the plugin makes, in the vocabulary the core speaks.
/// Nothing above this class knows a form field, a status text, or a wire shape — and a failure
/// that belongs to the provider comes back as a value, because an expected refusal is not a fault.
/// </summary>
internal sealed class InternetBsApiClient(InternetBsHttp http, ILogger logger) : IInternetBsApi
{
    private readonly InternetBsHttp _http = http;

    private readonly ILogger _logger = logger;

    public async Task<InternetBsReply<RegistrarAvailability>> CheckAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        CancellationToken ct)
    {
        var answer = await SendAsync(connection, "Domain/Check", DomainField(name), ct);

        if (!answer.IsFailure)
        {
            return InternetBsReply<RegistrarAvailability>.Answered(InternetBsOrderReader.Availability(answer));
        }

        // An invalid request is the reply for a name the provider refuses to accept at all.
        // It is reported as an invalid domain rather than as a refusal.
        var failure = Classify(answer);

        // Classify has already logged this refusal, so a name the provider rejects still leaves a
        // warning even though the caller gets an ordinary "not available" answer.
        return failure is InternetBsFailure.InvalidRequest
            ? InternetBsReply<RegistrarAvailability>.Answered(new RegistrarAvailability(false)
              {
                  Reason = RegistrarAvailabilityReason.InvalidDomain,
              })
            : InternetBsReply<RegistrarAvailability>.Refused(failure);
    }

    public async Task<InternetBsReply<InternetBsDomainInfo>> GetDomainAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        CancellationToken ct)
    {
        var answer = await SendAsync(connection, "Domain/Info", DomainField(name), ct);

        return Read(answer, accepted => InternetBsDomainReader.Read(accepted, name));
    }

    public async Task<InternetBsReply<InternetBsReceipt>> RegisterAsync(
        InternetBsConnection connection,
        InternetBsRegistration registration,
        CancellationToken ct)
    {
        var fields = DomainField(registration.Name);
        // Registration and renewal share PeriodOf, so both send the term in the same "<years>Y"
        // form.
        fields.Add(new ("Period", PeriodOf(registration.Years)));
        fields.Add(new ("privateWhois", PrivacyOf(registration.Private)));

        // The nameserver list is sent only when there is one; an empty value is never sent.
        if (registration.Nameservers.Count > 0)
        {
            fields.Add(new ("Ns_list", string.Join(',', registration.Nameservers)));
        }

        InternetBsContactFields.Write(fields, registration.Contacts);

        var answer = await SendAsync(connection, "Domain/Create", fields, ct);

        return Read(answer, accepted => InternetBsOrderReader.Receipt(accepted, "expiration"));
    }

    public async Task<InternetBsReply<InternetBsReceipt>> TransferAsync(
        InternetBsConnection connection,
        InternetBsTransfer transfer,
        CancellationToken ct)
    {
        var fields = DomainField(transfer.Name);
        // The auth code is passed on unchanged; whether it is valid is the provider's decision.
        fields.Add(new ("transferAuthInfo", transfer.AuthCode));
        fields.Add(new ("privateWhois", PrivacyOf(transfer.Private)));
        InternetBsContactFields.Write(fields, transfer.Contacts);

        var answer = await SendAsync(connection, "Domain/Transfer/Initiate", fields, ct);

        // Accepting a transfer only submits a request; the registry decides later. The receipt is
        // therefore marked `Pending`, so the caller does not take its expiration as final.
        return Read(
            answer,
            accepted => InternetBsOrderReader.Receipt(accepted, "expiration") with { Pending = true });
    }

    public async Task<InternetBsReply<InternetBsReceipt>> RenewAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        int years,
        CancellationToken ct)
    {
        var fields = DomainField(name);
        fields.Add(new ("Period", PeriodOf(years)));

        var answer = await SendAsync(connection, "Domain/Renew", fields, ct);

        // The date the renewal reached, read from the new expiration rather than the old one.
        return Read(
            answer,
            accepted => InternetBsOrderReader.Receipt(accepted, "newexpiration"));
    }

    public Task<InternetBsReply> CancelTransferAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        CancellationToken ct)
    {
        return ChangeAsync(connection, "Domain/Transfer/Cancel", DomainField(name), ct);
    }

    public Task<InternetBsReply> SetNameserversAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        IReadOnlyList<string> nameservers,
        CancellationToken ct)
    {
        var fields = DomainField(name);
        // Unlike RegisterAsync, the field goes out even for an empty list, as an empty string. Two
        // servers "a" and "b" become "a,b".
        fields.Add(new ("Ns_list", string.Join(',', nameservers)));

        return ChangeAsync(connection, "Domain/Update", fields, ct);
    }

    public Task<InternetBsReply> SetAutoRenewAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        bool enabled,
        CancellationToken ct)
    {
        var fields = DomainField(name);
        // The flag goes out as the words "YES" or "NO", not as a boolean.
        fields.Add(new ("AutoRenew", enabled ? "YES" : "NO"));

        return ChangeAsync(connection, "Domain/Update", fields, ct);
    }

    public Task<InternetBsReply> SetLockAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        bool enabled,
        CancellationToken ct)
    {
        // The lock has no on/off field; the state is chosen by picking one of two commands.
        var command = enabled ? "Domain/RegistrarLock/Enable" : "Domain/RegistrarLock/Disable";

        return ChangeAsync(connection, command, DomainField(name), ct);
    }

    public Task<InternetBsReply> SetPrivacyAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        bool enabled,
        CancellationToken ct)
    {
        var fields = DomainField(name);

        if (!enabled)
        {
            return ChangeAsync(connection, "Domain/PrivateWhois/Disable", fields, ct);
        }

        // Enabling privacy names its extent; `FULL` is the one requested.
        fields.Add(new ("type", "FULL"));

        return ChangeAsync(connection, "Domain/PrivateWhois/Enable", fields, ct);
    }

    public Task<InternetBsReply> SetContactsAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        InternetBsRoleContacts contacts,
        CancellationToken ct)
    {
        // There is no separate "contact update" command in this API: the contacts are parameters
        // of *Domain/Update*, so all roles go out together even when only one of them changed.
        var fields = DomainField(name);
        InternetBsContactFields.Write(fields, contacts);

        return ChangeAsync(connection, "Domain/Update", fields, ct);
    }

    public async Task<InternetBsReply<IReadOnlyList<RegistrarDnsRecord>>> GetRecordsAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        CancellationToken ct)
    {
        var answer = await SendAsync(connection, "Domain/DnsRecord/List", DomainField(name), ct);

        return Read(answer, accepted => InternetBsRecordMapper.Read(accepted, name));
    }

    public Task<InternetBsReply> AddRecordAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        RegistrarDnsRecord record,
        CancellationToken ct)
    {
        // No Domain field is added here; the request holds only what the mapper writes from the
        // record and the name.
        var fields = new List<KeyValuePair<string, string>>();
        InternetBsRecordMapper.WriteNew(fields, record, name);

        return ChangeAsync(connection, "Domain/DnsRecord/Add", fields, ct);
    }

    public Task<InternetBsReply> UpdateRecordAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        RegistrarDnsRecord current,
        RegistrarDnsRecord updated,
        CancellationToken ct)
    {
        // Both the current and the updated record go to the mapper, so the provider can find the
        // existing entry and replace it.
        var fields = new List<KeyValuePair<string, string>>();
        InternetBsRecordMapper.WriteUpdate(fields, current, updated, name);

        return ChangeAsync(connection, "Domain/DnsRecord/Update", fields, ct);
    }

    public Task<InternetBsReply> RemoveRecordAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        RegistrarDnsRecord record,
        CancellationToken ct)
    {
        var fields = new List<KeyValuePair<string, string>>();
        InternetBsRecordMapper.WriteExisting(fields, record, name);

        return ChangeAsync(connection, "Domain/DnsRecord/Remove", fields, ct);
    }

    public async Task<InternetBsReply<IReadOnlyList<RegistrarEmailForwardingRule>>> GetForwardsAsync(
        InternetBsConnection connection,
        InternetBsDomainName name,
        CancellationToken ct)
    {
        var answer = await SendAsync(connection, "Domain/EmailForward/List", DomainField(name), ct);

        return Read(
            answer,
            accepted => InternetBsForwardingReader.Read(accepted));
    }

    public Task<InternetBsReply> AddForwardAsync(
        InternetBsConnection connection,
        string source,
        string destination,
        CancellationToken ct)
    {
        // Forwarding rules carry no Domain field; the source and destination strings are sent
        // exactly as given.
        return ChangeAsync(connection, "Domain/EmailForward/Add", RuleFields(source, destination), ct);
    }

    public Task<InternetBsReply> UpdateForwardAsync(
        InternetBsConnection connection,
        string source,
        string destination,
        CancellationToken ct)
    {
        return ChangeAsync(connection, "Domain/EmailForward/Update", RuleFields(source, destination), ct);
    }

    public Task<InternetBsReply> RemoveForwardAsync(
        InternetBsConnection connection,
        string source,
        CancellationToken ct)
    {
        // *Remove* names the rule by its source alone.
        var fields = new List<KeyValuePair<string, string>> { new ("Source", source) };

        return ChangeAsync(connection, "Domain/EmailForward/Remove", fields, ct);
    }

    public async Task<InternetBsReply<IReadOnlyList<RegistrarTldPricing>>> GetPriceListAsync(
        InternetBsConnection connection,
        CancellationToken ct)
    {
        // Version 2 of the price list is the one requested.
        var fields = new List<KeyValuePair<string, string>> { new ("version", "2") };

        var answer = await SendAsync(connection, "Account/PriceList/Get", fields, ct);

        return Read(answer, InternetBsPriceListReader.Read);
    }

    /// <summary>
    /// ChangeAsync throws the balance away; only a SUCCESS status counts. Any other status throws
    /// rather than passing as a working connection.
    /// </summary>
    public Task<InternetBsReply> ProbeAsync(InternetBsConnection connection, CancellationToken ct)
    {
        // The account balance needs no domain, so reading it checks the connection and the key.
        return ChangeAsync(
            connection,
            "Account/Balance/Get",
            new List<KeyValuePair<string, string>>(),
            ct);
    }

    /// <summary>
    /// A call whose only information is whether it was taken — trigger a transfer, set a
    /// nameserver, switch the lock. The provider answers those with a status and nothing else, so
    /// there is nothing to read back and nothing to invent.
    /// </summary>
    private async Task<InternetBsReply> ChangeAsync(
        InternetBsConnection connection,
        string command,
        List<KeyValuePair<string, string>> fields,
        CancellationToken ct)
    {
        var answer = await SendAsync(connection, command, fields, ct);

        if (answer.IsFailure)
        {
            return InternetBsReply.Refused(Classify(answer));
        }

        // The failure check runs first, so a refusal wins over this check; only an answer that is
        // not a failure is held to the exact status text.
        if (answer.Status is not "SUCCESS")
        {
            // A status that is *neither* success nor failure is not a refusal.
            throw answer.Unexpected("the status is neither success nor failure");
        }

        return InternetBsReply.Accepted;
    }

    /// <summary>
    /// Fold a parsed answer into one of three things: the value, a refusal, or a thrown
    /// <see cref="InternetBsUnexpectedReplyException"/>. Every command with something to read
    /// back ends exactly this way, so it is spelled once.
    /// </summary>
    private InternetBsReply<T> Read<T>(InternetBsAnswer answer, Func<InternetBsAnswer, T> read)
        where T : class
    {
        // Any answer that is not a failure reaches the reader, whatever its status text; the
        // reader runs only on that branch, and a failure never reaches it.
        return answer.IsFailure
            ? InternetBsReply<T>.Refused(Classify(answer))
            : InternetBsReply<T>.Answered(read(answer));
    }

    /// <summary>
    /// One translation of a refusal, used by every command.
    /// </summary>
    private InternetBsFailure Classify(InternetBsAnswer answer)
    {
        var failure = InternetBsErrors.Classify(answer);

        // A domain the account does not hold is an ordinary answer to a read. Only a *refusal* to
        // act is logged.
        if (failure is not InternetBsFailure.NotHeld)
        {
            // NotHeld stays silent for every command, writes included; every other class,
            // InvalidRequest among them, is logged as a warning with the command name.
            _logger.LogWarning("Internet.bs refused {Command}: {Failure}.", answer.Command, failure);
        }

        return failure;
    }

    /// <summary>
    /// One call, one form post. Any HTTP status other than OK is an unexpected reply; otherwise
    /// the body is parsed into an answer.
    /// </summary>
    private async Task<InternetBsAnswer> SendAsync(
        InternetBsConnection connection,
        string command,
        List<KeyValuePair<string, string>> fields,
        CancellationToken ct)
    {
        // Each command is a single form post over the given connection; this class makes no retry.
        var reply = await _http.SendAsync(connection, new InternetBsCall(command, fields), ct);

        // A non-OK status throws before the body is parsed, so an HTTP error never turns into a
        // refusal value; only a parsed answer can be classified.
        if (reply.Status is not HttpStatusCode.OK)
        {
            throw new InternetBsUnexpectedReplyException(command, $"the HTTP status is {(int)reply.Status}");
        }

        return InternetBsAnswer.Parse(command, reply.Body);
    }

    private static List<KeyValuePair<string, string>> DomainField(InternetBsDomainName name)
    {
        // Every domain-scoped command starts from this single field, and further fields are
        // appended to the list it returns.
        return [new ("Domain", name.Name)];
    }

    private static List<KeyValuePair<string, string>> RuleFields(string source, string destination)
    {
        return [new ("Source", source), new ("Destination", destination)];
    }

    private static string PeriodOf(int years)
    {
        // The invariant culture keeps the digits plain whatever the server locale; 2 years becomes
        // "2Y". There is no range check here, so 0 becomes "0Y" and the provider decides.
        return years.ToString(System.Globalization.CultureInfo.InvariantCulture) + 'Y';
    }

    private static string PrivacyOf(bool enabled)
    {
        // At registration and transfer, privacy is a field value. "FULL" matches the type that
        // SetPrivacyAsync sends with its Enable command.
        return enabled ? "FULL" : "DISABLE";
    }
}
