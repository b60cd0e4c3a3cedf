/*
 * Command paths for the registrar API, one constant per operation, grouped by the leading Domain
 * or Account segment. Callers pick a path here instead of building strings inline, so a renamed
 * endpoint changes in one place.
 */
namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Configuration;

internal static class InternetBsCommands
{
    public const string Check = "Domain/Check";
    public const string Info = "Domain/Info";
    public const string Create = "Domain/Create";
    public const string TransferInitiate = "Domain/Transfer/Initiate";
    public const string TransferCancel = "Domain/Transfer/Cancel";
    public const string Renew = "Domain/Renew";
    public const string Update = "Domain/Update";
    /// <summary>
    /// Lock and private whois are toggled through separate enable and disable paths rather than one
    /// path with a flag, so a setter must choose the path from the requested state.
    /// </summary>
    public const string LockEnable = "Domain/RegistrarLock/Enable";
    public const string LockDisable = "Domain/RegistrarLock/Disable";
    public const string PrivacyEnable = "Domain/PrivateWhois/Enable";
    public const string PrivacyDisable = "Domain/PrivateWhois/Disable";
    public const string RecordList = "Domain/DnsRecord/List";
    public const string RecordAdd = "Domain/DnsRecord/Add";
    public const string RecordUpdate = "Domain/DnsRecord/Update";
    public const string RecordRemove = "Domain/DnsRecord/Remove";
    public const string ForwardList = "Domain/EmailForward/List";
    public const string ForwardAdd = "Domain/EmailForward/Add";
    public const string ForwardUpdate = "Domain/EmailForward/Update";
    public const string ForwardRemove = "Domain/EmailForward/Remove";
    public const string PriceList = "Account/PriceList/Get";
    public const string Balance = "Account/Balance/Get";
}
