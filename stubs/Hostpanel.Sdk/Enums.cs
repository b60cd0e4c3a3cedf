// Stands in for the panel SDK (Hostpanel.Sdk), which cannot be had here: only what the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Enums;

public enum RegistrarRefusalReason
{
    OrderFailed = 1,
    InvalidInput,
    OperationDisabled,
    InvalidConnection,
    InvalidDomain,
    ContactRejected,
    NameserversRejected,
    NotApplicable,
    ExtendedAttributesNotSupported,
    InvalidTransferCode,
    Unauthorised,
    DomainUnavailable,
    TransferRefused,
    NotFound,
}

public enum RegistrarAvailabilityReason
{
    Taken = 1,
    Premium,
    InvalidDomain,
}

public enum RegistrarDnsRecordType
{
    A = 1,
    Aaaa,
    Cname,
    Mx,
    Txt,
    Ns,
}

public enum PanelConnectionOutcome
{
    Connected = 1,
    IncompleteConfiguration,
    AccessDenied,
    UnableToConnect,
}
