using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

/// <summary>
/// The connection and the domain name every domain call runs against.
/// </summary>
internal sealed record InternetBsTarget(InternetBsConnection Connection, InternetBsDomainName Name)
{
    /// <summary>
    /// Settings that form no connection are refused as access denied, and a name that is not
    /// registrable as an invalid request, both before any registrar call.
    /// </summary>
    public static InternetBsReply<InternetBsTarget> Resolve(RegistrarConnection connection, RegistrarDomain domain)
    {
        if (InternetBsConnection.TryCreate(connection) is not { } resolved)
            return InternetBsReply<InternetBsTarget>.Refused(InternetBsFailure.AccessDenied);

        return InternetBsDomainName.TryParse(domain.Name) is { } name
            ? InternetBsReply<InternetBsTarget>.Answered(new InternetBsTarget(resolved, name))
            : InternetBsReply<InternetBsTarget>.Refused(InternetBsFailure.InvalidRequest);
    }
}
