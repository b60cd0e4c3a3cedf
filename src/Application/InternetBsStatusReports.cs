using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

/// <summary>
/// The health report of the status probe, read off the connection test.
/// </summary>
internal static class InternetBsStatusReports
{
    public static PluginStatusReport From(PanelConnectionTestResult result, bool testMode)
    {
        var api = testMode ? "test" : "production";

        return result.Outcome == PanelConnectionOutcome.Connected
            ? new PluginStatusReport(true, $"The Internet.bs {api} API answered the connection test.")
            : new PluginStatusReport(false, $"The Internet.bs {api} API failed the connection test: {result.Outcome}.");
    }
}
