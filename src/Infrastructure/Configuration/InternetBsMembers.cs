/*
 * Names and literal values used when reading the registrar's JSON replies. Member names are
 * lowercase and literal values uppercase, and both must match the reply text exactly. They are
 * kept apart from the request parameter names, which use different casing for the same concepts.
 */
namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Configuration;

internal static class InternetBsMembers
{
    public const string Status = "status";
    public const string Code = "code";
    public const string Details = "details";
    public const string Field = "field";
    /// <summary>
    /// The three possible values of the status member: success, failure, or pending for work the
    /// registrar has accepted but not finished.
    /// </summary>
    public const string Success = "SUCCESS";
    public const string Failure = "FAILURE";
    public const string Pending = "PENDING";
    public const string Available = "AVAILABLE";
    public const string Unavailable = "UNAVAILABLE";
    public const string Price = "price";
    public const string IsPremium = "ispremium";
    public const string Yes = "YES";
    public const string DomainStatus = "domainstatus";
    public const string Registered = "REGISTERED";
    /// <summary>
    /// These multi-word status values contain spaces, so they must be compared against the whole
    /// reply value and not against a single token.
    /// </summary>
    public const string RegistrarLocked = "REGISTRAR LOCKED";
    public const string PendingTransfer = "PENDING TRANSFER";
    public const string ExpirationDate = "expirationdate";
    public const string RegistrarLock = "registrarlock";
    public const string Enabled = "ENABLED";
    public const string AutoRenew = "autorenew";
    public const string PrivateWhois = "privatewhois";
    /// <summary>
    /// Private whois reports its off state as DISABLED, while registrar lock and auto-renew use
    /// ENABLED for the on state.
    /// </summary>
    public const string PrivacyDisabled = "DISABLED";
    public const string Nameserver = "nameserver";
    public const string Contacts = "contacts";
    /// <summary>
    /// Keys for the four contact roles inside the contacts object, one per role.
    /// </summary>
    public const string Registrant = "registrant";
    public const string Admin = "admin";
    public const string Technical = "technical";
    public const string Billing = "billing";
    public const string FirstName = "firstname";
    public const string LastName = "lastname";
    public const string Organization = "organization";
    public const string Email = "email";
    public const string PhoneNumber = "phonenumber";
    public const string Street = "street";
    public const string Street2 = "street2";
    public const string City = "city";
    public const string State = "state";
    public const string PostalCode = "postalcode";
    public const string CountryCode = "countrycode";
    public const string TransferAuthInfo = "transferauthinfo";
    public const string Product = "product";
    public const string Expiration = "expiration";
    public const string NewExpiration = "newexpiration";
    public const string Records = "records";
    public const string Name = "name";
    public const string Value = "value";
    public const string Ttl = "ttl";
    public const string Priority = "priority";
    public const string Type = "type";
    public const string Rule = "rule";
    public const string Source = "source";
    public const string Destination = "destination";
    public const string Currency = "currency";
    public const string Operation = "operation";
    public const string Period = "period";
    public const string Registration = "registration";
    public const string Renewal = "renewal";
    public const string Transfer = "transfer";
}
