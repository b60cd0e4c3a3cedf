namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using global::Hostpanel.Sdk.Plugins.Enums;
using global::Hostpanel.Sdk.Plugins.Registrar;

/// <summary>
///     The host and identity rules of the records of a zone: a record is named by its
///     full name below the zone, and the records are compared by type, name and value.
/// </summary>
internal static class InternetBsDnsRecords
{
    /// <summary>
    ///     The host of a record that sits on the zone itself, as the writing side names
    ///     it.
    /// </summary>
    public const string ZoneHost = "@";

    /// <summary>
    ///     Decides whether a record type may be read and written at the store.
    /// </summary>
    public static bool IsSupported(RegistrarDnsRecordType type) => type
        is RegistrarDnsRecordType.A
            or RegistrarDnsRecordType.Aaaa
            or RegistrarDnsRecordType.Cname
            or RegistrarDnsRecordType.Mx
            or RegistrarDnsRecordType.Txt
            or RegistrarDnsRecordType.Ns;

    /// <summary>
    ///     Decides whether a record may be written at the store: a supported type, a
    ///     value that is not blank, a priority that is not negative on an MX record and
    ///     absent on any other, and a TTL that is not negative.
    /// </summary>
    public static bool CanWrite(RegistrarDnsRecord record) =>
        IsSupported(record.Type)
            && !string.IsNullOrWhiteSpace(record.Value)
            && (record.Type == RegistrarDnsRecordType.Mx ? record.Priority is >= 0 : record.Priority is null)
            && record.Ttl >= 0;

    /// <summary>
    ///     The full name of a host below the zone of <paramref name="domain" />: an
    ///     absent host or one that already names the zone is the zone itself, a host
    ///     ending in the zone stands as it is, and any other host is joined below it;
    ///     a wildcard is checked without its wildcard label; a name that is not a valid
    ///     domain name yields <c>null</c>.
    /// </summary>
    public static string? FullName(string host, InternetBsDomainName domain)
    {
        var given = host.Trim().TrimEnd('.').ToLowerInvariant();

        // An empty host, "@" and the zone name all stand for the zone itself.
        if (given.Length == 0 || given == ZoneHost || given == domain.Name)
        {
            return domain.Name;
        }

        var fullName = given.EndsWith("." + domain.Name, StringComparison.Ordinal)
            ? given
            : given + "." + domain.Name;
        var inDomain = fullName.StartsWith("*.", StringComparison.Ordinal)
            ? fullName[2..]
            : fullName;

        return InternetBsDomainName.TryParse(inDomain) is null ? null : fullName;
    }

    /// <summary>
    ///     The host of a full name below the zone of <paramref name="domain" />: the
    ///     zone itself names the host <c>@</c> and every other shape yields
    ///     <c>null</c>.
    /// </summary>
    public static string? HostOf(string fullName, InternetBsDomainName domain)
    {
        // This uses the same normalization as FullName, so a host read here writes back to the
        // same full name.
        var given = fullName.Trim().TrimEnd('.').ToLowerInvariant();

        if (given == domain.Name)
        {
            return ZoneHost;
        }

        var below = "." + domain.Name;

        return given.EndsWith(below, StringComparison.Ordinal) && given.Length > below.Length
            ? given[..^below.Length]
            : null;
    }

    /// <summary>
    ///     Decides whether two records name the same entry and carry the same value:
    ///     the type, the full name and the value are the identity of a record here,
    ///     so a TTL or priority alone stays the record it names; a value that differs
    ///     only by a trailing dot names the same entry; TXT values are compared with
    ///     their case, every other value without regard to it.
    /// </summary>
    public static bool Same(
        RegistrarDnsRecord left,
        RegistrarDnsRecord right,
        InternetBsDomainName domain) => left.Type == right.Type
            && string.Equals(FullName(left.Host, domain), FullName(right.Host, domain), StringComparison.Ordinal)
            && string.Equals(
                left.Value.Trim().TrimEnd('.'),
                right.Value.Trim().TrimEnd('.'),
                left.Type == RegistrarDnsRecordType.Txt
                    ? StringComparison.Ordinal
                    : StringComparison.OrdinalIgnoreCase);

    /// <summary>
    ///     Decides whether two records are the same in exact values too: the same
    ///     identity, TTL and priority; the value compares the way
    ///     <see cref="Same" /> compares it.
    /// </summary>
    public static bool Exact(
        RegistrarDnsRecord left,
        RegistrarDnsRecord right,
        InternetBsDomainName domain) => Same(left, right, domain)
            && left.Ttl == right.Ttl
            && left.Priority == right.Priority;

    /// <summary>
    ///     Decides whether two records belong to the same set: the type and the full
    ///     name alone, whatever their values.
    /// </summary>
    public static bool SameSet(
        RegistrarDnsRecord left,
        RegistrarDnsRecord right,
        InternetBsDomainName domain) => left.Type == right.Type
            && string.Equals(FullName(left.Host, domain), FullName(right.Host, domain), StringComparison.Ordinal);
}
