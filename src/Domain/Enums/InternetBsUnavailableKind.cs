/*
 * Reasons the registrar service could not be reached; zero matches no member.
 */
namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

internal enum InternetBsUnavailableKind
{
    RateLimited = 1,
    ServerError,
    Timeout,
    Unreachable,
}
