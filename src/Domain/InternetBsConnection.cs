namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using System.Text;
using Domain.Enums;
using global::Hostpanel.Sdk.Plugins.Registrar;

/// <summary>
///     The account credentials and the base address that serve every request; the
///     text form of the connection hides both credentials.
/// </summary>
internal sealed record InternetBsConnection(string ApiKey, string Password, Uri BaseUri)
{
    /// <summary>
    ///     Builds the connection the store settings describe, or yields <c>null</c> when
    ///     a credential is missing, a credential is not of the shape allowed or the
    ///     configured address is not one of the endpoint's.
    /// </summary>
    public static InternetBsConnection? TryCreate(RegistrarConnection connection)
    {
        // The account name becomes ApiKey and the API key becomes Password, following the
        // constructor's positions.
        var accountName = connection.AccountName?.Trim();
        var apiKey = connection.ApiKey?.Trim();

        // Credentials are trimmed before they are checked, so blanks at either end are dropped,
        // while a blank inside one rejects it.
        if (accountName is null || apiKey is null || !IsCredential(accountName) || !IsCredential(apiKey))
        {
            return null;
        }

        // Test mode selects the test host. The configured address has to match that host, not the
        // production one.
        var environment = connection.TestMode
            ? InternetBsEnvironment.Test
            : InternetBsEnvironment.Production;

        return ResolveBase(connection.ApiUrl, environment) is { } baseUri
            ? new InternetBsConnection(accountName, apiKey, baseUri)
            : null;
    }

    /// <summary>
    ///     Credentials travel in the query string, so one that carries a blank,
    ///     whitespace or unprintable character would change the query of every
    ///     request or end the HTTP field; such a credential is not of the shape
    ///     allowed.
    /// </summary>
    private static bool IsCredential(string text) => text is { Length: >= 1 and <= InternetBsLimits.MaxCredentialLength }
        && !text.Any(character => char.IsWhiteSpace(character) || char.IsControl(character));

    /// <summary>
    ///     The standard address of the environment when the store left the address
    ///     empty or when it names the host of the environment exactly; anything else,
    ///     an address of the other environment included, is not of the shape the
    ///     endpoint serves.
    /// </summary>
    /// <param name="apiUrl">The configured address.</param>
    /// <param name="environment">The selected environment.</param>
    private static Uri? ResolveBase(string? apiUrl, InternetBsEnvironment environment)
    {
        var host = InternetBsEndpoints.HostOf(environment);
        // The standard address is always returned in place of the given one, so the letter case or
        // form of the configured text never reaches a request.
        var standard = new Uri(Uri.UriSchemeHttps + Uri.SchemeDelimiter + host + "/");

        if (string.IsNullOrWhiteSpace(apiUrl))
        {
            return standard;
        }

        return Uri.TryCreate(apiUrl.Trim(), UriKind.Absolute, out var given)
            && given.Scheme == Uri.UriSchemeHttps
            && given.IsDefaultPort
            && given.UserInfo.Length == 0
            && given.AbsolutePath == "/"
            && given.Query.Length == 0
            && given.Fragment.Length == 0
            // Host names are compared without regard to case.
            && string.Equals(given.Host, host, StringComparison.OrdinalIgnoreCase)
                ? standard
                : null;
    }

    /// <summary>
    ///     Writes the members of the text form with both credentials hidden.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        // This replaces the record's generated member printer, so ToString and logging show "***"
        // instead of either credential.
        builder.Append("ApiKey = ").Append("***");
        builder.Append(", Password = ").Append("***");
        builder.Append(", BaseUri = ").Append(BaseUri);

        return true;
    }
}
