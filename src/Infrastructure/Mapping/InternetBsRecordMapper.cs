namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

using System.Globalization;
using System.Text.Json;
using Domain;
using global::Hostpanel.Sdk.Plugins.Enums;
using global::Hostpanel.Sdk.Plugins.Registrar;

/// <summary>
///     Translates the record of the answers of <c>dns/*</c> to a
///     <see cref="RegistrarDnsRecord" /> and the record collection back into the
///     fields of the writing commands; the protocol words live here, never in the
///     commands.
/// </summary>
internal static class InternetBsRecordMapper
{
    /// <summary>The protocol word of a supported record type.</summary>
    private static readonly IReadOnlyDictionary<string, RegistrarDnsRecordType> Types =
        new Dictionary<string, RegistrarDnsRecordType>(StringComparer.Ordinal)
        {
            ["A"] = RegistrarDnsRecordType.A,
            ["AAAA"] = RegistrarDnsRecordType.Aaaa,
            ["CNAME"] = RegistrarDnsRecordType.Cname,
            ["MX"] = RegistrarDnsRecordType.Mx,
            ["TXT"] = RegistrarDnsRecordType.Txt,
            ["NS"] = RegistrarDnsRecordType.Ns
        };

    /// <summary>
    ///     Reads every usable record of the zone; a record that does not match the
    ///     shape is skipped, so one malformed row does not hide the rest of the zone.
    ///     An answer without a record member yields no records.
    /// </summary>
    public static IReadOnlyList<RegistrarDnsRecord> Read(
        InternetBsAnswer answer,
        InternetBsDomainName domain)
    {
        // A missing records member is read as an empty zone, not as a failure.
        if (InternetBsAnswer.Member(answer.Root, "records", JsonValueKind.Array) is not { } records)
        {
            return [];
        }

        var list = new List<RegistrarDnsRecord>();

        foreach (var entry in records.EnumerateArray())
        {
            // A record that ReadOne rejects is dropped silently, and the remaining entries are
            // still read.
            if (ReadOne(entry, domain) is { } record)
            {
                list.Add(record);
            }
        }

        return list;
    }

    /// <summary>
    ///     Renders a record being added: the name, the type, the value, the TTL and
    ///     the priority when there is one.
    /// </summary>
    public static void WriteNew(
        List<KeyValuePair<string, string>> fields,
        RegistrarDnsRecord record,
        InternetBsDomainName domain)
    {
        // WriteName computes the name before adding anything, so a host outside the zone throws
        // while the field list is still untouched.
        WriteName(fields, record, domain);
        // Trimmed the same way the record comparisons trim values.
        fields.Add(new KeyValuePair<string, string>("Value", record.Value.Trim()));
        // Invariant culture keeps the number free of group separators.
        fields.Add(new KeyValuePair<string, string>("Ttl", record.Ttl.ToString(CultureInfo.InvariantCulture)));

        // The priority is sent only when it is set. CanWrite allows one on MX records alone.
        if (record.Priority is { } priority)
        {
            fields.Add(new KeyValuePair<string, string>(
                "Priority",
                priority.ToString(CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    ///     Renders the fields that tell an existing record apart: the name, the type
    ///     and the value.
    /// </summary>
    public static void WriteExisting(
        List<KeyValuePair<string, string>> fields,
        RegistrarDnsRecord record,
        InternetBsDomainName domain)
    {
        WriteName(fields, record, domain);
        // No TTL or priority is sent: type, name and value are the identity of a record, as in
        // InternetBsDnsRecords.Same.
        fields.Add(new KeyValuePair<string, string>("Value", record.Value.Trim()));
    }

    /// <summary>
    ///     Renders a changed record, the matching record first and its replacement
    ///     after it.
    /// </summary>
    public static void WriteUpdate(
        List<KeyValuePair<string, string>> fields,
        RegistrarDnsRecord current,
        RegistrarDnsRecord updated,
        InternetBsDomainName domain)
    {
        // The name and type come from the current record only. The updated record's host and type
        // are never sent, so an update cannot move or retype a record.
        WriteName(fields, current, domain);
        fields.Add(new KeyValuePair<string, string>("CurrentValue", current.Value.Trim()));
        fields.Add(new KeyValuePair<string, string>("NewValue", updated.Value.Trim()));
        // The TTL and priority come from the replacement.
        fields.Add(new KeyValuePair<string, string>("NewTtl", updated.Ttl.ToString(CultureInfo.InvariantCulture)));

        if (updated.Priority is { } priority)
        {
            fields.Add(new KeyValuePair<string, string>(
                "NewPriority",
                priority.ToString(CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    ///     Draws the name and the type every write shares; the full name is the
    ///     host joined below the zone, so the owner apex is sent as the bare zone.
    /// </summary>
    /// <exception cref="ArgumentException">The host does not make a name below the zone.</exception>
    private static void WriteName(
        List<KeyValuePair<string, string>> fields,
        RegistrarDnsRecord record,
        InternetBsDomainName domain)
    {
        // FullName yields null when the joined name is not a valid domain name.
        var fullName = InternetBsDnsRecords.FullName(record.Host, domain)
            ?? throw new ArgumentException("The host of the record is not below the zone.", nameof(record));

        fields.Add(new KeyValuePair<string, string>("FullRecordName", fullName));
        // WordOf throws for a type outside the supported six.
        fields.Add(new KeyValuePair<string, string>("Type", WordOf(record.Type)));
    }

    /// <summary>
    ///     Reduces one answer record to the shared record; a record past the shape,
    ///     of no usable type or naming nothing of the zone yields <c>null</c>.
    /// </summary>
    private static RegistrarDnsRecord? ReadOne(JsonElement record, InternetBsDomainName domain)
    {
        var type = InternetBsAnswer.Text(record, "type");
        var fullName = InternetBsAnswer.Text(record, "name");
        var value = InternetBsAnswer.Text(record, "value");

        // The word lookup is ordinal, so a lowercase "a" or "mx" counts as an unknown type and the
        // record is skipped.
        if (type is null || !Types.TryGetValue(type, out var kind) || fullName is null || value is null)
        {
            return null;
        }

        // Names outside the zone are skipped. The zone itself becomes "@".
        if (InternetBsDnsRecords.HostOf(fullName, domain) is not { } host)
        {
            return null;
        }

        // A missing TTL reads as 0.
        var ttl = InternetBsAnswer.Number(record, "ttl") ?? 0;
        // A priority is kept on MX records only. On other types it stays null, which matches what
        // CanWrite requires.
        var priority = kind == RegistrarDnsRecordType.Mx
            ? InternetBsAnswer.Number(record, "priority")
            : null;

        // Records read from the answer carry no identifier.
        return new RegistrarDnsRecord(null, kind, host, value, ttl, priority);
    }

    /// <summary>
    ///     Reads the protocol word of a supported type.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    ///     The type is not one of the supported ones.
    /// </exception>
    public static string WordOf(RegistrarDnsRecordType type) =>
        Types.FirstOrDefault(pair => pair.Value == type).Key
        ?? throw new ArgumentOutOfRangeException(nameof(type), type, "Not a supported record type.");
}
