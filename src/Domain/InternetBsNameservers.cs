namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using System.Linq;

/// <summary>
/// Which name servers a domain is meant to be delegated to.
/// </summary>
internal static class InternetBsNameservers
{
    /// <summary>
    /// The name servers expanded to lowercase, duplicates dropped, or `null` when any of them is not a
    /// host name Internet.bs will delegate to or there are more than it will take. An empty list is a
    /// valid answer.
    /// </summary>
    /// <param name="servers">The name servers being asked for.</param>
    /// <returns>The normalised names.</returns>
    public static IReadOnlyList<string>? Normalize(IReadOnlyList<string> servers)
    {
        List<string> names = [];
        foreach (string server in servers)
        {
            InternetBsDomainName? name = InternetBsDomainName.TryParse(server);
            if (name is null)
            {
                // One bad entry rejects the whole list rather than being skipped.
                return null;
            }

            // Duplicates are found after normalising, so "NS1.Example.com." and "ns1.example.com"
            // count once. The first spelling's position is kept.
            if (!names.Contains(name.Name, StringComparer.Ordinal))
            {
                names.Add(name.Name);
            }
        }

        // The limit counts distinct names, so fourteen entries with one repeat still pass.
        return names.Count <= InternetBsLimits.MaxNameservers ? names : null;
    }

    /// <summary>
    /// Whether the two lists name the same servers, ignoring case and order.
    /// </summary>
    /// <param name="left">One side.</param>
    /// <param name="right">The other.</param>
    /// <returns>`true` when they agree.</returns>
    public static bool SameSet(IReadOnlyList<string> left, IReadOnlyList<string> right)
    {
        HashSet<string> first = new(left.Select(Trimmed), StringComparer.OrdinalIgnoreCase);
        HashSet<string> second = new(right.Select(Trimmed), StringComparer.OrdinalIgnoreCase);
        return first.SetEquals(second);
    }

    /// <summary>
    /// SameSet does no validation. Every trailing dot is stripped, and a blank entry becomes an
    /// empty string that still counts.
    /// </summary>
    private static string Trimmed(string name) => name.Trim().TrimEnd('.');
}
