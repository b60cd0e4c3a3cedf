// Stands in for the panel SDK (Hostpanel.Sdk), which cannot be had here: only what the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>The panel's outbound HTTP, handed to a plug-in.</summary>
public interface IPanelTransport
{
    HttpClient CreateClient();
}

public sealed record PanelConnectionTestResult(PanelConnectionOutcome Outcome)
{
    public static PanelConnectionTestResult Connected() => new(PanelConnectionOutcome.Connected);

    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(outcome);
}
