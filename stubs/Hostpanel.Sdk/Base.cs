// Stands in for the panel SDK (Hostpanel.Sdk), which cannot be had here: only what the plug-in calls.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base of a registrar plug-in: its id and the configuration section named by it.</summary>
public abstract class RegistrarProviderBase
{
    private readonly string _id;
    private readonly IConfiguration _configuration;

    protected RegistrarProviderBase(string id, IConfiguration configuration, ILogger logger)
    {
        _id = id;
        _configuration = configuration;
    }

    /// <summary>Reads <paramref name="key"/> from the section named by the plug-in id.</summary>
    protected string? GetConfig(string key) => _configuration.GetSection(_id)[key];
}
