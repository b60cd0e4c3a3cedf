/*
 * Flattens the four role contacts into form fields for a command, and reads them back from an
 * answer's contacts object. Writing puts a role prefix on each field name, trims each value and
 * leaves out blank ones. Reading needs all four roles present as objects and otherwise gives null.
 * A missing required text field becomes an empty string, while organization and street2 become
 * null when empty.
 */
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

/// <summary>The contact fields a command takes, prefixed by the role they belong to.</summary>
internal static class InternetBsContactFields
{
    /// <summary>
    /// Roles are added in a fixed order: registrant, admin, technical, billing.
    /// </summary>
    public static void Write(List<KeyValuePair<string, string>> fields, InternetBsRoleContacts contacts)
    {
        Write(fields, "Registrant_", contacts.Registrant);
        Write(fields, "Admin_", contacts.Admin);
        Write(fields, "Technical_", contacts.Technical);
        Write(fields, "Billing_", contacts.Billing);
    }

    /// <summary>
    /// One role that is missing or not an object makes the whole result null rather than a partial
    /// set.
    /// </summary>
    public static InternetBsRoleContacts? Read(System.Text.Json.JsonElement contacts)
    {
        RegistrarContact? registrant = ReadOne(contacts, "registrant");
        RegistrarContact? admin = ReadOne(contacts, "admin");
        RegistrarContact? technical = ReadOne(contacts, "technical");
        RegistrarContact? billing = ReadOne(contacts, "billing");
        return registrant is null || admin is null || technical is null || billing is null
            ? null
            : new InternetBsRoleContacts(registrant, admin, technical, billing);
    }

    private static void Write(List<KeyValuePair<string, string>> fields, string prefix, RegistrarContact contact)
    {
        Add(fields, prefix + "FirstName", contact.FirstName);
        Add(fields, prefix + "LastName", contact.LastName);
        Add(fields, prefix + "Organization", contact.Organization);
        Add(fields, prefix + "Email", contact.Email);
        // The phone number is built by InternetBsPhone from the whole contact, not taken from one
        // stored field.
        Add(fields, prefix + "PhoneNumber", InternetBsPhone.Format(contact));
        Add(fields, prefix + "Street", contact.Address1);
        Add(fields, prefix + "Street2", contact.Address2);
        Add(fields, prefix + "City", contact.City);
        Add(fields, prefix + "State", contact.State);
        // The country code is upper-cased before sending, so " gb" goes out as "GB".
        Add(fields, prefix + "CountryCode", contact.Country.Trim().ToUpperInvariant());
        Add(fields, prefix + "PostalCode", contact.PostalCode);
    }

    private static void Add(List<KeyValuePair<string, string>> fields, string name, string? value)
    {
        // Null, empty or whitespace-only values add no field at all, so an absent Organization or
        // Street2 is left out rather than sent empty.
        if (!string.IsNullOrWhiteSpace(value))
        {
            fields.Add(new KeyValuePair<string, string>(name, value.Trim()));
        }
    }

    private static RegistrarContact? ReadOne(System.Text.Json.JsonElement contacts, string role)
    {
        if (InternetBsAnswer.Member(contacts, role, System.Text.Json.JsonValueKind.Object) is not { } contact)
        {
            return null;
        }

        return new RegistrarContact(
            Text(contact, "firstname"),
            Text(contact, "lastname"),
            Optional(contact, "organization"),
            Text(contact, "email"),
            Text(contact, "phonenumber"),
            Text(contact, "street"),
            Optional(contact, "street2"),
            Text(contact, "city"),
            Text(contact, "state"),
            Text(contact, "postalcode"),
            Text(contact, "countrycode"));
    }

    /// <summary>
    /// An absent or non-string field reads as an empty string, so required contact fields never
    /// come back null.
    /// </summary>
    private static string Text(System.Text.Json.JsonElement contact, string name)
    {
        return InternetBsAnswer.Text(contact, name) ?? string.Empty;
    }

    private static string? Optional(System.Text.Json.JsonElement contact, string name)
    {
        string? value = InternetBsAnswer.Text(contact, name);
        // An empty string counts as absent for the optional fields.
        return value is { Length: > 0 } ? value : null;
    }
}
