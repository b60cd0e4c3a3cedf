using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

/// <summary>What Internet.bs says when it will not do what was asked.</summary>
internal static class InternetBsErrors
{
    /// <summary>
    /// These codes arrive in a refusal's code field. Any code not listed fails classification
    /// rather than being guessed at.
    /// </summary>
    public const int InvalidValue = 100002;
    public const int MissingParameter = 100003;
    public const int PermissionDenied = 100005;
    public const int NotAvailable = 100017;
    public const int AlreadyExists = 100022;
    public const int DoesNotExist = 100023;
    public const int RecordNotFound = 104002;
    public const int ForwardConflict = 104003;
    public const int TransferNotAvailable = 106003;
    public const int InvalidCredentials = 107002;

    private static readonly string[] ContactFieldPrefixes =
        ["registrant_", "admin_", "technical_", "billing_"];

    /// <summary>Names what was refused, from the error code and from which fields it named.</summary>
    /// <exception cref="InternetBsUnexpectedReplyException">A code it does not recognise.</exception>
    public static InternetBsFailure Classify(InternetBsAnswer answer)
    {
        // The code may come as a JSON number or as a digit string.
        int code = InternetBsAnswer.Number(answer.Root, "code")
            ?? throw answer.Unexpected("the refusal has no error code");

        return code switch
        {
            InvalidCredentials => InternetBsFailure.AccessDenied,
            PermissionDenied => InternetBsFailure.NotHeld,
            NotAvailable => InternetBsFailure.DomainUnavailable,
            InvalidValue or MissingParameter
                => NamesContactField(answer.Root) ? InternetBsFailure.ContactInvalid : InternetBsFailure.InvalidRequest,
            TransferNotAvailable => InternetBsFailure.TransferNotAllowed,
            AlreadyExists => InternetBsFailure.AlreadyExists,
            DoesNotExist or RecordNotFound => InternetBsFailure.Missing,
            ForwardConflict => InternetBsFailure.Conflict,
            _ => throw answer.Unexpected($"the error code {code} is not one the plugin knows")
        };
    }

    /// <summary>
    /// Whether any rejected field in the details belongs to a contact role — how a contact
    /// is told apart from any other value.
    /// </summary>
    private static bool NamesContactField(System.Text.Json.JsonElement root)
    {
        // The prefix match ignores case, so Registrant_Email and registrant_email both count. With
        // no details array the refusal is InvalidRequest.
        return InternetBsAnswer.Member(root, "details", System.Text.Json.JsonValueKind.Array) is { } details
            && details.EnumerateArray()
                .Select(detail => InternetBsAnswer.Text(detail, "field") ?? string.Empty)
                .Any(field => ContactFieldPrefixes.Any(prefix => field.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)));
    }
}
