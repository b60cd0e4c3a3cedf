namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

/// <summary>
/// The bounds Internet.bs publishes, and our own on how long we will let a single response hold a worker.
/// </summary>
internal static class InternetBsLimits
{
    /// <summary>The shortest registration Internet.bs takes.</summary>
    public const int MinYears = 1;

    /// <summary>The longest registration Internet.bs takes.</summary>
    public const int MaxYears = 10;

    /// <summary>A transfer is paid for one year in advance.</summary>
    public const int TransferYears = 1;

    /// <summary>The most name servers Internet.bs will delegate a domain to.</summary>
    public const int MaxNameservers = 13;

    /// <summary>The most octets a fully qualified domain name may carry end to end.</summary>
    public const int MaxNameLength = 253;

    /// <summary>The most octets a single label may carry.</summary>
    public const int MaxLabelLength = 63;

    /// <summary>The most octets an account credential may carry.</summary>
    public const int MaxCredentialLength = 128;

    /// <summary>The most octets one response is read into before the read is abandoned.</summary>
    public const int MaxResponseBytes = 8 * 1024 * 1024;

    /// <summary>How long a single call may hold a worker from connect through to the last byte.</summary>
    public static readonly TimeSpan ResponseDeadline = TimeSpan.FromSeconds(60);
}
