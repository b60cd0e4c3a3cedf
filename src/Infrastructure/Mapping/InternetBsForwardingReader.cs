using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

/// <summary>
/// The forwarding rules an answer carries, as an object with one property per rule.
/// </summary>
internal static class InternetBsForwardingReader
{
    public static IReadOnlyList<RegistrarEmailForwardingRule> Read(InternetBsAnswer answer)
    {
        // A domain with no rules writes nothing at all, and that is a domain with
        // nothing to forward, not an unreadable answer.
        if (!answer.Root.TryGetProperty("rule", out System.Text.Json.JsonElement rules))
        {
            return System.Array.Empty<RegistrarEmailForwardingRule>();
        }

        // A rule field that is present but not an object is refused rather than read as no rules.
        if (rules.ValueKind != System.Text.Json.JsonValueKind.Object)
        {
            throw answer.Unexpected("the forwarding rules are not an object");
        }

        var rows = new List<RegistrarEmailForwardingRule>();
        // The property names are not used; each rule is read only from its value.
        foreach (System.Text.Json.JsonProperty property in rules.EnumerateObject())
        {
            // A rule without both ends cannot be kept.
            string? source = InternetBsAnswer.Text(property.Value, "source");
            string? destination = InternetBsAnswer.Text(property.Value, "destination");
            if (source is null || destination is null)
            {
                throw answer.Unexpected("a forwarding rule has no source or no destination");
            }

            // Sources are lower-cased while destinations are only trimmed, so " Sales " is kept as
            // "sales".
            rows.Add(new RegistrarEmailForwardingRule(
                source.Trim().ToLowerInvariant(),
                destination.Trim()));
        }

        return rows;
    }
}
