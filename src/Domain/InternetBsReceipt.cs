namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

/// <summary>
/// What Internet.bs remembered about a charge it had to be asked to repeat: whether it has settled and,
/// for a registration, when the domain expires.
/// </summary>
/// <param name="ExpiresAt">
/// The registration's expiry in UTC. Absent on a receipt that has not settled yet.
/// </param>
/// <param name="Pending">
/// `true` while Internet.bs has not finished, so a retry can find nothing.
/// </param>
internal sealed record InternetBsReceipt(DateTimeOffset? ExpiresAt, bool Pending)
{
}
