using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;
/// Thrown when Internet.bs gives no usable answer and the result of the command is not known.
internal sealed class InternetBsUnavailableException(string command, InternetBsUnavailableKind kind, int? status = null) : Exception(Describe(command, status))
{
    /// <summary>
    /// Callers can tell the cause apart without parsing the message.
    /// </summary>
    public InternetBsUnavailableKind Kind { get; } = kind;

    /// <summary>
    /// A null status means no HTTP answer at all; status 502 gives "answered X with HTTP 502".
    /// </summary>
    private static string Describe(string command, int? status) => status is int code ? $"Internet.bs answered {command} with HTTP {code} and the result is not known." : $"Internet.bs gave no answer to {command} and the result is not known.";
}
