namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using System.Linq;

/// <summary>
/// Renders the source and destination addresses of an e-mail forward in their full form,
/// `mailbox@domain`.
/// </summary>
internal static class InternetBsForwardingAddress
{
    private const int MaxAddressLength = 254;

    /// <summary>
    /// Renders <paramref name="source"/> under <paramref name="domain"/>.
    /// </summary>
    /// <param name="source">The source, with or without its domain.</param>
    /// <param name="domain">The forwarded domain.</param>
    /// <returns>The address, or `null` when there is no source or it belongs to another domain.</returns>
    public static string? Source(string source, InternetBsDomainName domain)
    {
        string text = source.Trim().ToLowerInvariant();
        int at = text.IndexOf('@', StringComparison.Ordinal);
        string mailbox = at < 0 ? text : text[..at];

        // A source naming another domain is refused, not rewritten. Both sides are lowercase here,
        // so an ordinal match is enough.
        if (at >= 0 && !string.Equals(text[(at + 1)..], domain.Name, StringComparison.Ordinal))
        {
            return null;
        }

        string address = $"{mailbox}@{domain.Name}";
        // The limit applies to the full rendered address, so a mailbox that fits alone can still
        // fail once the domain is appended.
        return IsMailbox(mailbox) && address.Length <= MaxAddressLength ? address : null;
    }

    /// <summary>
    /// A destination as Internet.bs takes one: a mailbox and a registrable domain.
    /// </summary>
    /// <param name="destination">The destination.</param>
    /// <returns>The address, or `null` when there is none.</returns>
    public static string? Destination(string destination)
    {
        // Unlike Source, a destination keeps its case and is returned exactly as given once it
        // checks out.
        string text = destination.Trim();
        // The last '@' splits it, so any earlier '@' stays in the mailbox and fails IsMailbox. An
        // at of 0 or less means an empty mailbox or no '@'.
        int at = text.LastIndexOf('@');
        return at <= 0
            || text.Length > MaxAddressLength
            || !IsMailbox(text[..at])
            || InternetBsDomainName.TryParse(text[(at + 1)..]) is null
                ? null
                : text;
    }

    private static bool IsMailbox(string mailbox) => mailbox.Length > 0
        && !mailbox.Any(character => char.IsWhiteSpace(character) || char.IsControl(character)
            || character == '@');
}
