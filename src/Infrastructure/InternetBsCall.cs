namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure;

/// <summary>
/// A record prints every member in its ToString; the override below narrows the parameters to a
/// count.
/// </summary>
internal sealed record InternetBsCall(
    string Command,
    IReadOnlyList<KeyValuePair<string, string>> Parameters)
{
    // Only how many parameters there are is printed, never what they hold.
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Command = ").Append(Command);
        builder.Append(", Parameters = ").Append(Parameters.Count);
        return true;
    }
}
