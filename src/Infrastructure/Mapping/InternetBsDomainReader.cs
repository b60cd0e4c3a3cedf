/*
 * Builds the domain description from a parsed answer's root: state, expiry, flags, nameservers,
 * contacts and transfer code. Only a missing or non-string domainstatus, or a badly written expiry
 * date, makes the read fail. The other fields fall back to false, null or an empty list. Contacts
 * are kept only when a contacts object carries all four roles.
 */
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

/// <summary>The reading shared by a check and a look up, which carry the same description.</summary>
internal static class InternetBsDomainReader
{
    public static InternetBsDomainInfo Read(
        InternetBsAnswer answer,
        InternetBsDomainName name)
    {
        System.Text.Json.JsonElement root = answer.Root;
        // Unlike every other field here, the status is required, and its absence throws.
        string state = InternetBsAnswer.Text(root, "domainstatus")
            ?? throw answer.Unexpected("the domain has no status");
        InternetBsRoleContacts? contacts =
            InternetBsAnswer.Member(root, "contacts", System.Text.Json.JsonValueKind.Object) is { } found
            ? InternetBsContactFields.Read(found)
            : null;

        // The lock is true only for exactly "ENABLED" and auto-renew only for exactly "YES", so
        // any other word or a missing field reads false. Private whois, by contrast, is true for
        // any word but "DISABLED", and false only when that word is given or the field is missing.
        return new InternetBsDomainInfo(
            name,
            StateOf(state),
            InternetBsDates.Read(answer, InternetBsAnswer.Text(root, "expirationdate")),
            InternetBsAnswer.Text(root, "registrarlock") == "ENABLED",
            InternetBsAnswer.Text(root, "autorenew") == "YES",
            // "DISABLED" is how the registry says the choice is off.
            InternetBsAnswer.Text(root, "privatewhois") is { } whois && whois != "DISABLED",
            Nameservers(root),
            contacts,
            InternetBsAnswer.Text(root, "transferauthinfo") is { Length: > 0 } code ? code : null);
    }

    public static InternetBsDomainState StateOf(string word)
    {
        // The match is exact and case-sensitive, and any word not listed, including unknown ones,
        // maps to Pending.
        return word switch
        {
            // A domain locked against transfer is still registered here.
            "REGISTERED" or "REGISTRAR LOCKED" => InternetBsDomainState.Active,
            "PENDING TRANSFER" => InternetBsDomainState.PendingTransfer,
            _ => InternetBsDomainState.Pending
        };
    }

    private static IReadOnlyList<string> Nameservers(System.Text.Json.JsonElement root)
    {
        // Non-string and empty entries are dropped, and a missing or non-array field gives an
        // empty list.
        return InternetBsAnswer.Member(root, "nameserver", System.Text.Json.JsonValueKind.Array) is { } server
            ? server.EnumerateArray()
                .Where(entry => entry.ValueKind == System.Text.Json.JsonValueKind.String)
                .Select(entry => entry.GetString() ?? string.Empty)
                .Where(entry => entry.Length > 0)
                .ToList()
            : System.Array.Empty<string>();
    }
}
