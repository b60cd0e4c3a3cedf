/*
 * Resolves a connection and domain into an InternetBs target, then fetches that domain's details
 * through IInternetBsApi and returns both together as InternetBsLoaded. A failed resolve is
 * returned as the refusal without any API call. A failed GetDomainAsync passes its failure through
 * unchanged, and no partial result is built.
 */
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

internal sealed class InternetBsDomainLoader
{
    private readonly IInternetBsApi _api;

    public InternetBsDomainLoader(IInternetBsApi api)
        => _api = api;

    public async Task<InternetBsReply<InternetBsLoaded>> LoadAsync(
        RegistrarConnection connection,
        RegistrarDomain domain,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsTarget> target = InternetBsTarget.Resolve(connection, domain);

        if (target.Failure is { } scope)
            return InternetBsReply<InternetBsLoaded>.Refused(scope);

        InternetBsReply<InternetBsDomainInfo> info =
            await _api.GetDomainAsync(target.Value.Connection, target.Value.Name, ct);

        return info.Failure is { } failure
            ? InternetBsReply<InternetBsLoaded>.Refused(failure)
            : InternetBsReply<InternetBsLoaded>.Answered(new InternetBsLoaded(target.Value, info.Value));
    }
}
