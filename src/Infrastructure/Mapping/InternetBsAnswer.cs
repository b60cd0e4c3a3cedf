using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using System.Globalization;
using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

/// <summary>The parsed root of one answer plus the names its fields are read under.</summary>
internal sealed class InternetBsAnswer
{
    private InternetBsAnswer(string command, JsonElement root, string status)
    {
        Command = command;
        Root = root;
        Status = status;
    }

    public string Command { get; }

    public JsonElement Root { get; }

    public string Status { get; }

    /// <summary>
    /// The comparison is exact and case-sensitive. Any other status, including one never seen
    /// before, does not count as a failure here.
    /// </summary>
    public bool IsFailure => Status == "FAILURE";

    /// <summary>Parses an answer, which promises one JSON object carrying a status.</summary>
    /// <exception cref="InternetBsUnexpectedReplyException">The body is not one.</exception>
    public static InternetBsAnswer Parse(string command, string body)
    {
        JsonElement root;
        try
        {
            using JsonDocument document = JsonDocument.Parse(body);

            // The document goes at the end, the root does not — cloned, so what it returned
            // still answers once the bytes it was read from are gone.
            root = document.RootElement.Clone();
        }
        catch (JsonException)
        {
            throw new InternetBsUnexpectedReplyException(command, "the answer is not JSON");
        }

        // An array, a bare value, a missing status or a status that is a number or null all end
        // here.
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("status", out JsonElement status)
            || status.ValueKind != JsonValueKind.String)
        {
            throw new InternetBsUnexpectedReplyException(command, "the answer has no status");
        }

        // GetString gives null only for a JSON null, which the check above already rules out.
        return new InternetBsAnswer(command, root, status.GetString() ?? string.Empty);
    }

    /// <summary>One string field, or null when it is absent or not a string.</summary>
    public static string? Text(JsonElement element, string name)
    {
        return element.ValueKind == JsonValueKind.Object
            && element.TryGetProperty(name, out JsonElement value)
            && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    /// <summary>
    /// A member of the wrong kind reads the same as an absent one.
    /// </summary>
    public static JsonElement? Member(JsonElement element, string name, JsonValueKind kind)
    {
        return element.ValueKind == JsonValueKind.Object
            && element.TryGetProperty(name, out JsonElement value)
            && value.ValueKind == kind
            ? value
            : null;
    }

    /// <summary>The number in a field, whether the answer wrote it as one or as a string.</summary>
    public static int? Number(JsonElement element, string name)
    {
        if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out JsonElement value))
        {
            return null;
        }

        // NumberStyles.None takes digits only: "100002" reads, while " 100002", "-5" and "1e5"
        // give null. A JSON number with a fraction or outside int range also gives null.
        return value.ValueKind switch
        {
            JsonValueKind.String
                => int.TryParse(value.GetString(), NumberStyles.None, CultureInfo.InvariantCulture, out int number)
                    ? number
                    : null,
            JsonValueKind.Number
                => value.TryGetInt32(out int number) ? number : null,
            _ => null
        };
    }

    public InternetBsUnexpectedReplyException Unexpected(string reason)
    {
        return new InternetBsUnexpectedReplyException(Command, reason);
    }
}
