// Stands in for the panel SDK (Hostpanel.Sdk), which cannot be had here: only what the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plug-in's health probe.</summary>
public interface IPluginStatus
{
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

public sealed record PluginStatusReport(bool Healthy, string Message);
