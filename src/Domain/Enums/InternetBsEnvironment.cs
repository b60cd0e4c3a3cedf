/*
 * Production or test target; zero matches no member.
 */
namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

internal enum InternetBsEnvironment
{
    Production = 1,
    Test,
}
