namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

/// <summary>
/// A snapshot of one domain, as Internet.bs reports it.
/// </summary>
/// <param name="Name">The registrable name.</param>
/// <param name="State">Where the domain is in its lifecycle.</param>
/// <param name="ExpiresAt">When the registration expires, in UTC.</param>
/// <param name="Locked">`true` while the domain is locked.</param>
/// <param name="AutoRenew">`true` once Internet.bs renews it before it expires.</param>
/// <param name="Private">`true` when contact requests go to Internet.bs rather than the registrant.</param>
/// <param name="Nameservers">The host names currently delegated to.</param>
/// <param name="Contacts">The WHOIS records the registrar reports on the domain.</param>
/// <param name="AuthCode">
/// The transfer PIN, absent until it has been fetched. It is secret material and never printed.
/// </param>
internal sealed record InternetBsDomainInfo(
    InternetBsDomainName Name,
    InternetBsDomainState State,
    DateTimeOffset? ExpiresAt,
    bool Locked,
    bool AutoRenew,
    bool Private,
    IReadOnlyList<string> Nameservers,
    InternetBsRoleContacts? Contacts,
    string? AuthCode)
{
    /// <inheritdoc/>
    public override string ToString()
        => $"{nameof(InternetBsDomainInfo)} {{ Name = {Name.Name}, State = {State}, "
        + $"ExpiresAt = {ExpiresAt}, Locked = {Locked}, AutoRenew = {AutoRenew}, "
        + $"Private = {Private}, Contacts = ***, AuthCode = *** }}";
}
