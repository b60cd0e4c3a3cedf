/*
 * Failure kinds a registrar call can report; zero matches no member.
 */
namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

internal enum InternetBsFailure
{
    AccessDenied = 1,
    NotHeld,
    DomainUnavailable,
    InvalidRequest,
    ContactInvalid,
    TransferNotAllowed,
    AlreadyExists,
    Missing,
    Conflict,
}
