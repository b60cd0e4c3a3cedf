namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using System.Text.RegularExpressions;
using global::Hostpanel.Sdk.Plugins.Registrar;

/// <summary>
/// Whether a phone number is the shape Internet.bs takes on a contact record.
/// </summary>
internal static partial class InternetBsPhone
{
    /// <summary>
    /// The EPP wire form of <paramref name="contact"/>'s telephone, a plus sign, one to three digits, a
    /// dot, and the subscriber number, or `null` when the record does not say one.
    /// </summary>
    /// <param name="contact">The contact being rendered.</param>
    /// <returns>The telephone, or `null` when it is absent or in another shape.</returns>
    public static string? Format(RegistrarContact contact)
    {
        // A parsed number wins over the raw text whenever both are present.
        if (contact.PhoneNumber is { } parsed)
        {
            return parsed.ToEpp();
        }

        string? raw = contact.Phone?.Trim();
        // Raw text is only accepted verbatim in EPP form, such as "+44.2071234567". "+44 20 7123
        // 4567" gives null rather than being reformatted.
        return raw is not null && EppForm().IsMatch(raw) ? raw : null;
    }

    [GeneratedRegex(@"^\+[0-9]{1,3}\.[0-9]{1,14}$", RegexOptions.CultureInvariant)]
    private static partial Regex EppForm();
}
