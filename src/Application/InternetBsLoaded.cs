using Renrelia.Hostpanel.Plugins.InternetBs.Domain;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

/// <summary>
/// A resolved target plus its parsed domain info.
/// </summary>
internal sealed record InternetBsLoaded(
    InternetBsTarget Target,
    InternetBsDomainInfo Info);
