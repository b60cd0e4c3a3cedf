namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using global::Hostpanel.Sdk.Plugins.Registrar;

/// <summary>
///     Decides whether the contact an order was registered with matches the registrant
///     of an answer. Both sides are compared trimmed; the e-mail and the country are
///     compared without regard to their case.
/// </summary>
internal static class InternetBsContactMatch
{
    /// <summary>
    ///     Decides whether two contacts name the same person, organization, address and
    ///     e-mail; the expected phone is compared in the form it is sent, or as given
    ///     when it cannot be formatted.
    /// </summary>
    /// <param name="wanted">The contact the order was placed with.</param>
    /// <param name="held">The contact at the registry.</param>
    public static bool Same(RegistrarContact wanted, RegistrarContact held) =>
        Text(wanted.FirstName, held.FirstName)
            && Text(wanted.LastName, held.LastName)
            && Text(wanted.Organization, held.Organization)
            && Folded(wanted.Email, held.Email)
            && Text(InternetBsPhone.Format(wanted) ?? wanted.Phone, held.Phone)
            && Text(wanted.Address1, held.Address1)
            && Text(wanted.Address2, held.Address2)
            && Text(wanted.City, held.City)
            && Text(wanted.PostalCode, held.PostalCode)
            && Folded(wanted.Country, held.Country);

    /// <summary>
    ///     Compares two trimmed texts, where an absent side stands for the empty one.
    /// </summary>
    private static bool Text(string? left, string? right) =>
        string.Equals(left?.Trim() ?? string.Empty, right?.Trim() ?? string.Empty, StringComparison.Ordinal);

    /// <summary>
    ///     Compares two trimmed texts without regard to their case.
    /// </summary>
    private static bool Folded(string? left, string? right) =>
        string.Equals(left?.Trim() ?? string.Empty, right?.Trim() ?? string.Empty, StringComparison.OrdinalIgnoreCase);
}
