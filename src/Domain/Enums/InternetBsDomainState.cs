/*
 * Domain states; numbering starts at 1, so zero matches no member.
 */
namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

internal enum InternetBsDomainState
{
    Active = 1,
    PendingTransfer,
    Pending,
}
