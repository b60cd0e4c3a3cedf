// Stands in for the panel SDK (Hostpanel.Sdk), which cannot be had here: only what the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.Registrar;

/// <summary>The registrar account settings the panel keeps for a store.</summary>
public sealed record RegistrarConnection(string? AccountName, string? ApiKey, string? ApiSecret, string? ApiUrl, bool TestMode);

/// <summary>A domain the panel manages.</summary>
public sealed record RegistrarDomain(string Name);

/// <summary>A telephone number parsed into its country code and subscriber number.</summary>
public sealed record RegistrarPhoneNumber(int CountryCode, string Subscriber)
{
    public string ToEpp() => $"+{CountryCode}.{Subscriber}";
}

public sealed record RegistrarContact(
    string FirstName,
    string LastName,
    string? Organization,
    string Email,
    string Phone,
    string Address1,
    string? Address2,
    string City,
    string State,
    string PostalCode,
    string Country)
{
    /// <summary>The telephone as the panel parsed it, when it could.</summary>
    public RegistrarPhoneNumber? PhoneNumber { get; init; }
}

/// <summary>The contacts of the other roles, each absent where the registrant serves.</summary>
public sealed record RegistrarRoleContacts(
    RegistrarContact? Admin = null,
    RegistrarContact? Technical = null,
    RegistrarContact? Billing = null)
{
    public RegistrarContact AdminOr(RegistrarContact registrant) => Admin ?? registrant;

    public RegistrarContact TechnicalOr(RegistrarContact registrant) => Technical ?? registrant;

    public RegistrarContact BillingOr(RegistrarContact registrant) => Billing ?? registrant;
}

public sealed record RegistrarAvailability(bool Available)
{
    public RegistrarAvailabilityReason? Reason { get; init; }
}

public sealed record RegistrarOrder(string DomainName, DateTimeOffset? ExpiresAt, bool Pending);

public sealed record RegistrarEppCode(string Code);

public sealed record RegistrarDnsRecord(string? Id, RegistrarDnsRecordType Type, string Host, string Value, int Ttl, int? Priority);

public sealed record RegistrarEmailForwardingRule(string Source, string Destination);

/// <summary>The prices of one TLD, each by the number of years.</summary>
public sealed record RegistrarTldPricing(
    string Tld,
    string Currency,
    IReadOnlyDictionary<int, decimal> Register,
    IReadOnlyDictionary<int, decimal> Transfer,
    IReadOnlyDictionary<int, decimal> Renew);

public sealed record RegistrarTestConnectionContext(RegistrarConnection Connection);

public sealed record RegistrarPricingContext(RegistrarConnection Connection);

public sealed record RegistrarAvailabilityContext(RegistrarConnection Connection, string DomainName);

public sealed record RegistrarRegisterContext(
    RegistrarConnection Connection,
    string DomainName,
    int Years,
    RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts,
    IReadOnlyList<string> Nameservers,
    bool WhoisPrivacy,
    bool AutoRenew,
    IReadOnlyDictionary<string, string> ExtendedAttributes);

public sealed record RegistrarTransferContext(
    RegistrarConnection Connection,
    string DomainName,
    int Years,
    string EppCode,
    RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts,
    bool WhoisPrivacy,
    IReadOnlyDictionary<string, string> ExtendedAttributes);

public sealed record RegistrarRenewContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    int Years,
    DateTimeOffset? CurrentExpiresAt);

public sealed record RegistrarDomainContext(RegistrarConnection Connection, RegistrarDomain Domain);

public sealed record RegistrarNameserversContext(RegistrarConnection Connection, RegistrarDomain Domain, IReadOnlyList<string> Nameservers);

public sealed record RegistrarFlagContext(RegistrarConnection Connection, RegistrarDomain Domain, bool Enabled);

public sealed record RegistrarContactContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts);

public sealed record RegistrarDnsRecordContext(RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Record);

public sealed record RegistrarDnsRecordUpdateContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    RegistrarDnsRecord Current,
    RegistrarDnsRecord Updated);

public sealed record RegistrarDnsRecordRemovalContext(RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Record);

public sealed record RegistrarEmailForwardingRuleContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    RegistrarEmailForwardingRule Rule);

public sealed record RegistrarEmailForwardingRemovalContext(RegistrarConnection Connection, RegistrarDomain Domain, string Source);

/// <summary>The orders of a registrar plug-in, and the panel's connection test.</summary>
public interface IRegistrarPlugin
{
    Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(RegistrarAvailabilityContext context, CancellationToken ct);

    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(RegistrarRegisterContext context, CancellationToken ct);

    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(RegistrarTransferContext context, CancellationToken ct);

    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(RegistrarRenewContext context, CancellationToken ct);

    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(RegistrarDomainContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(RegistrarDomainContext context, CancellationToken ct);

    Task<PanelConnectionTestResult> TestConnectionAsync(RegistrarTestConnectionContext context, CancellationToken ct);
}

/// <summary>The management of a domain the registrar holds.</summary>
public interface IRegistrarOperationsPlugin
{
    Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(RegistrarDomainContext context, CancellationToken ct);

    Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(RegistrarDomainContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(RegistrarNameserversContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(RegistrarFlagContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(RegistrarFlagContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(RegistrarFlagContext context, CancellationToken ct);

    Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(RegistrarDomainContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(RegistrarContactContext context, CancellationToken ct);

    Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(RegistrarDomainContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(RegistrarDnsRecordContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(RegistrarDnsRecordUpdateContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(RegistrarDnsRecordRemovalContext context, CancellationToken ct);

    Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(RegistrarPricingContext context, CancellationToken ct);
}

/// <summary>The e-mail forwarding of a domain.</summary>
public interface IRegistrarEmailForwardingPlugin
{
    Task<OperationResult<RegistrarRefusalReason>> SetEmailForwardingAsync(RegistrarFlagContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> AddEmailForwardingRuleAsync(RegistrarEmailForwardingRuleContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> UpdateEmailForwardingRuleAsync(RegistrarEmailForwardingRuleContext context, CancellationToken ct);

    Task<OperationResult<RegistrarRefusalReason>> DeleteEmailForwardingRuleAsync(RegistrarEmailForwardingRemovalContext context, CancellationToken ct);
}
