// Stands in for the Internet.bs API, which cannot be reached here: the state it keeps for one domain.
namespace InternetBs.StandIn;

public sealed class StandInDomain
{
    /// <summary>REGISTERED, or PENDING TRANSFER until a transfer completes.</summary>
    public string Status { get; set; } = "REGISTERED";

    public DateTime? ExpiresAt { get; set; }

    public bool Locked { get; set; }

    public bool AutoRenew { get; set; }

    public bool Private { get; set; }

    public List<string> Nameservers { get; set; } = [];

    /// <summary>Each role's fields under the request's names (FirstName, PhoneNumber, ...), by role (Registrant, ...).</summary>
    public Dictionary<string, Dictionary<string, string>> Contacts { get; } = [];

    public string? AuthCode { get; set; }

    public List<StandInRecord> Records { get; } = [];

    /// <summary>Destinations by source address.</summary>
    public Dictionary<string, string> Forwards { get; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed record StandInRecord(string Name, string Type, string Value, int Ttl, int? Priority);
