using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

/// <summary>
/// Record equality compares Records by list reference, not element contents.
/// </summary>
internal sealed record InternetBsZone(
    InternetBsTarget Target,
    IReadOnlyList<RegistrarDnsRecord> Records);
