namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

/// <summary>
/// The two Internet.bs hosts. Production debits and registers for real; the test host neither debits nor
/// registers.
/// </summary>
internal static class InternetBsEndpoints
{
    /// <summary>Production.</summary>
    public const string ProductionHost = "api.internet.bs";

    /// <summary>The host that neither debits nor registers.</summary>
    public const string TestHost = "testapi.internet.bs";

    /// <summary>
    /// The host for <paramref name="environment"/>.
    /// </summary>
    /// <param name="environment">The requested environment.</param>
    /// <returns>The host name.</returns>
    public static string HostOf(InternetBsEnvironment environment) => environment switch
    {
        InternetBsEnvironment.Production => ProductionHost,
        InternetBsEnvironment.Test => TestHost,
        _ => throw new ArgumentOutOfRangeException(nameof(environment), environment, "Not an environment."),
    };
}
