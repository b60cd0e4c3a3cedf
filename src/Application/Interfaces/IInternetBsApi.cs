/*
 * Declares the calls the plugin makes to the registrar API, so callers depend on this contract and
 * not on transport code. Each method takes the connection to use and a cancellation token, and
 * returns a reply wrapper. The generic wrapper carries data such as availability, domain info, a
 * receipt or a list. The non-generic wrapper only reports the outcome. Domain-scoped calls take a
 * domain name type, while the email-forward add, update and remove calls take plain source and
 * destination strings.
 */
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;

internal interface IInternetBsApi
{
    Task<InternetBsReply<RegistrarAvailability>> CheckAsync(InternetBsConnection connection, InternetBsDomainName name, CancellationToken ct);

    Task<InternetBsReply<InternetBsDomainInfo>> GetDomainAsync(InternetBsConnection connection, InternetBsDomainName name, CancellationToken ct);

    Task<InternetBsReply<InternetBsReceipt>> RegisterAsync(InternetBsConnection connection, InternetBsRegistration registration, CancellationToken ct);

    Task<InternetBsReply<InternetBsReceipt>> TransferAsync(InternetBsConnection connection, InternetBsTransfer transfer, CancellationToken ct);

    /// <summary>
    /// The interface sets no range on years; any limit has to come from the implementation or the
    /// registrar.
    /// </summary>
    Task<InternetBsReply<InternetBsReceipt>> RenewAsync(InternetBsConnection connection, InternetBsDomainName name, int years, CancellationToken ct);

    Task<InternetBsReply> CancelTransferAsync(InternetBsConnection connection, InternetBsDomainName name, CancellationToken ct);

    Task<InternetBsReply> SetNameserversAsync(InternetBsConnection connection, InternetBsDomainName name, IReadOnlyList<string> nameservers, CancellationToken ct);

    Task<InternetBsReply> SetAutoRenewAsync(InternetBsConnection connection, InternetBsDomainName name, bool enabled, CancellationToken ct);

    Task<InternetBsReply> SetLockAsync(InternetBsConnection connection, InternetBsDomainName name, bool enabled, CancellationToken ct);

    Task<InternetBsReply> SetPrivacyAsync(InternetBsConnection connection, InternetBsDomainName name, bool enabled, CancellationToken ct);

    Task<InternetBsReply> SetContactsAsync(InternetBsConnection connection, InternetBsDomainName name, InternetBsRoleContacts contacts, CancellationToken ct);

    Task<InternetBsReply<IReadOnlyList<RegistrarDnsRecord>>> GetRecordsAsync(InternetBsConnection connection, InternetBsDomainName name, CancellationToken ct);

    Task<InternetBsReply> AddRecordAsync(InternetBsConnection connection, InternetBsDomainName name, RegistrarDnsRecord record, CancellationToken ct);

    /// <summary>
    /// Both the existing record and its replacement are passed, so the record to change can be
    /// found by its current values before the new ones are applied.
    /// </summary>
    Task<InternetBsReply> UpdateRecordAsync(InternetBsConnection connection, InternetBsDomainName name, RegistrarDnsRecord current, RegistrarDnsRecord updated, CancellationToken ct);

    Task<InternetBsReply> RemoveRecordAsync(InternetBsConnection connection, InternetBsDomainName name, RegistrarDnsRecord record, CancellationToken ct);

    Task<InternetBsReply<IReadOnlyList<RegistrarEmailForwardingRule>>> GetForwardsAsync(InternetBsConnection connection, InternetBsDomainName name, CancellationToken ct);

    Task<InternetBsReply> AddForwardAsync(InternetBsConnection connection, string source, string destination, CancellationToken ct);

    Task<InternetBsReply> UpdateForwardAsync(InternetBsConnection connection, string source, string destination, CancellationToken ct);

    Task<InternetBsReply> RemoveForwardAsync(InternetBsConnection connection, string source, CancellationToken ct);

    Task<InternetBsReply<IReadOnlyList<RegistrarTldPricing>>> GetPriceListAsync(InternetBsConnection connection, CancellationToken ct);

    /// <summary>
    /// Carries no data, only whether a call with this connection succeeded, so it can check
    /// credentials and reachability.
    /// </summary>
    Task<InternetBsReply> ProbeAsync(InternetBsConnection connection, CancellationToken ct);
}
