/*
 * Request parameter names and fixed values for registrar calls. Names are case-sensitive and
 * differ in casing from the reply member names, for example privateWhois here against privatewhois
 * in replies. Credentials and the JSON response format are named here alongside the operation
 * parameters.
 */
namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Configuration;

internal static class InternetBsParameters
{
    public const string ApiKey = "ApiKey";
    public const string Password = "Password";
    public const string ResponseFormat = "ResponseFormat";
    public const string Json = "JSON";
    public const string Domain = "Domain";
    public const string Period = "Period";
    public const string YearsUnit = "Y";
    /// <summary>
    /// Several nameservers go in one parameter, joined by the separator below, for example
    /// ns1.example.com,ns2.example.com.
    /// </summary>
    public const string NameserverList = "Ns_list";
    public const string NameserverSeparator = ",";
    public const string PrivateWhois = "privateWhois";
    public const string PrivacyType = "type";
    public const string PrivacyFull = "FULL";
    public const string PrivacyDisable = "DISABLE";
    public const string TransferAuthInfo = "transferAuthInfo";
    public const string AutoRenew = "AutoRenew";
    public const string Yes = "YES";
    public const string No = "NO";
    /// <summary>
    /// Role prefixes end in an underscore so they join directly with a field name below, for
    /// example Registrant_ plus FirstName gives Registrant_FirstName.
    /// </summary>
    public const string Registrant = "Registrant_";
    public const string Admin = "Admin_";
    public const string Technical = "Technical_";
    public const string Billing = "Billing_";
    public const string FirstName = "FirstName";
    public const string LastName = "LastName";
    public const string Organization = "Organization";
    public const string Email = "Email";
    public const string PhoneNumber = "PhoneNumber";
    public const string Street = "Street";
    public const string Street2 = "Street2";
    public const string City = "City";
    public const string State = "State";
    public const string CountryCode = "CountryCode";
    public const string PostalCode = "PostalCode";
    public const string FullRecordName = "FullRecordName";
    public const string Type = "Type";
    public const string Value = "Value";
    public const string Ttl = "Ttl";
    public const string Priority = "Priority";
    /// <summary>
    /// A record update names the current value and then the new value, TTL and priority, matching
    /// the old-and-new pair the record update call takes.
    /// </summary>
    public const string CurrentValue = "CurrentValue";
    public const string NewValue = "NewValue";
    public const string NewTtl = "NewTtl";
    public const string NewPriority = "NewPriority";
    public const string Source = "Source";
    public const string Destination = "Destination";
    public const string Version = "version";
    public const string PriceListVersion = "2";
}
