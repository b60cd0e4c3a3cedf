namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

/// <summary>
/// A request to register a name: who it belongs to, which servers it starts delegated to, and who answers
/// for its records.
/// </summary>
/// <param name="Name">The name to register.</param>
/// <param name="Years">The length of the registration.</param>
/// <param name="Private">`true` when Internet.bs is to stand in as owner on the public record.</param>
/// <param name="Nameservers">The host names the domain starts delegated to.</param>
/// <param name="Contacts">Registrant, administrative and billing records.</param>
internal sealed record InternetBsRegistration(
    InternetBsDomainName Name,
    int Years,
    bool Private,
    IReadOnlyList<string> Nameservers,
    InternetBsRoleContacts Contacts)
{
}
