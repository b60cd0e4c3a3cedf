namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using System.Linq;

/// <summary>
/// A name Internet.bs will accept as a registrable domain, normalised to its lowercase form.
/// </summary>
/// <param name="Name">The normalised name.</param>
internal sealed record InternetBsDomainName(string Name)
{
    /// <summary>
    /// Parses <paramref name="text"/> as a domain name. The match is case-insensitive and a trailing
    /// dot is dropped, so the same name always travels the same way.
    /// </summary>
    /// <param name="text">The caller's rendering of the name.</param>
    /// <returns>The name, or `null` when it is not registrable.</returns>
    public static InternetBsDomainName? TryParse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Lowercasing comes first, so IsLabelCharacter only needs to accept lowercase letters:
        // "Example.COM" passes as "example.com".
        string candidate = text.Trim().ToLowerInvariant();
        if (candidate.EndsWith('.'))
        {
            // Only one trailing dot is dropped. "example.com.." keeps an empty last label and
            // fails IsLabel.
            candidate = candidate[..^1];
        }

        if (candidate.Length > InternetBsLimits.MaxNameLength)
        {
            return null;
        }

        string[] labels = candidate.Split('.');
        // A name needs at least two labels, so a bare "localhost" is refused.
        return labels.Length < 2 || !labels.All(IsLabel) ? null : new InternetBsDomainName(candidate);
    }

    private static bool IsLabel(string label)
        => label.Length is >= 1 and <= InternetBsLimits.MaxLabelLength
            && label[0] != '-'
            && label[^1] != '-'
            && label.All(IsLabelCharacter);

    private static bool IsLabelCharacter(char character)
        => char.IsAsciiLetterLower(character) || char.IsAsciiDigit(character) || character == '-';
}
