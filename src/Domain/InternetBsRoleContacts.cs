/*
 * Holds the registrant, admin, technical and billing contacts for one domain, with the registrant
 * passed as the fallback for each other role. Completeness and equality are checked role by role.
 */
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;
internal sealed record InternetBsRoleContacts(RegistrarContact Registrant, RegistrarContact Admin, RegistrarContact Technical, RegistrarContact Billing)
{
    public static InternetBsRoleContacts Of(RegistrarContact registrant, RegistrarRoleContacts roles) => new(registrant, roles.AdminOr(registrant), roles.TechnicalOr(registrant), roles.BillingOr(registrant));

    /// <summary>
    /// The order is registrant, admin, technical, billing. A contact used for several roles appears
    /// once per role.
    /// </summary>
    public IReadOnlyList<RegistrarContact> All => [Registrant, Admin, Technical, Billing];

    public bool IsComplete() => All.All(IsComplete);

    /// <summary>
    /// The comparison is role by role, so the same four contacts in different roles do not match.
    /// </summary>
    public bool SameAs(InternetBsRoleContacts other) => InternetBsContactMatch.Same(Registrant, other.Registrant) && InternetBsContactMatch.Same(Admin, other.Admin) && InternetBsContactMatch.Same(Technical, other.Technical) && InternetBsContactMatch.Same(Billing, other.Billing);

    /// A contact is complete only when it carries every field, a formattable phone and a two-letter country code.
    private static bool IsComplete(RegistrarContact contact)
    {
        // When the phone cannot be formatted, it becomes empty and fails the blank check like a
        // missing field.
        var fields = new[] { contact.FirstName, contact.LastName, contact.Email, InternetBsPhone.Format(contact) ?? string.Empty, contact.Address1, contact.City, contact.PostalCode };
        var country = contact.Country?.Trim() ?? string.Empty;
        // The country is trimmed first, so " gb " passes, while "GBR" or "G1" fails.
        return fields.All(value => !string.IsNullOrWhiteSpace(value)) && country.Length == 2 && country.All(char.IsAsciiLetter);
    }
}
