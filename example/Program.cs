// Plays the panel's part: builds the plug-in as the panel would, over the Internet.bs stand-in, and
// runs one command a line from standard input.
using System.Collections;
using System.Globalization;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using InternetBs.StandIn;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.InternetBs.Application;
using static Print;

// Loads appsettings.json from the program's folder, with command-line settings overriding it. It
// then builds the registrar plug-in over an in-memory InternetBsStandIn handler and runs one
// command for each line read from standard input, until input ends. The first word of a line picks
// an entry in the commands table, and the line is checked against that entry's argument count. The
// entry's delegate then builds the plug-in's context record from the remaining words and the one
// shared connection, awaits a single plug-in call and formats the result through Print.Show.
var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddCommandLine(args)
    .Build();
// Every log level from Trace up goes to standard error, so log lines never mix with the echoed
// commands and results written to standard output.
using var logging = LoggerFactory.Create(builder => builder.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));
// The handler refuses any request whose ApiKey and Password form fields differ from these two
// settings. The `!` only silences the null warning, so a missing setting is passed on as null.
using var api = new InternetBsStandIn(configuration["standin:api_key"]!, configuration["standin:api_password"]!);
var plugin = new InternetBsRegistrarPlugin(configuration, logging.CreateLogger<InternetBsRegistrarPlugin>(), new StandInTransport(api));
// TestMode is true only when internetbs:test_mode parses as a boolean true, so "True" gives true
// while "yes", an empty value or a missing setting give false.
var connection = new RegistrarConnection(
    configuration["internetbs:api_key"],
    configuration["internetbs:api_password"],
    null,
    null,
    bool.TryParse(configuration["internetbs:test_mode"], out var testMode) && testMode);
// A single empty dictionary is shared as the extended attributes of every register and transfer.
var none = new Dictionary<string, string>();
var ct = CancellationToken.None;

// Each entry holds the usage text, the minimum number of words after the command, and a delegate
// over those words. Extra words are passed through: most delegates ignore them, while register,
// renew, set-contact, dns-add and dns-update read them as optional arguments.
var commands = new Dictionary<string, (string Usage, int Arguments, Func<string[], Task<string>> Run)>
{
    // Below, register takes the configured contact unchanged, no role contacts, comma-split
    // nameservers (none if omitted) and privacy and auto-renew off. Transfer always asks for one
    // year. Renew reads an optional expiry with the invariant culture, and a date without an
    // offset is taken as UTC. dns-update and dns-delete describe the current record with TTL 0 and
    // no priority, so only type, host and value identify it.
    ["status"] = ("status", 0, async _ => Show(await plugin.GetStatusAsync(ct))),
    ["test"] = ("test", 0, async _ => Show(await plugin.TestConnectionAsync(new(connection), ct))),
    ["check"] = ("check NAME", 1, async a => Show(await plugin.CheckAvailabilityAsync(new(connection, a[0]), ct))),
    ["prices"] = ("prices", 0, async _ => Show(await plugin.GetTldPricingAsync(new(connection), ct))),
    ["register"] = ("register NAME YEARS [NS,NS...]", 2, async a => Show(await plugin.RegisterAsync(
        new(connection, a[0], int.Parse(a[1], CultureInfo.InvariantCulture), Contact([]), new(), a.Length > 2 ? a[2].Split(',') : [], false, false, none), ct))),
    ["transfer"] = ("transfer NAME CODE", 2, async a => Show(await plugin.TransferAsync(
        new(connection, a[0], 1, a[1], Contact([]), new(), false, none), ct))),
    ["renew"] = ("renew NAME YEARS [CURRENT-EXPIRY]", 2, async a => Show(await plugin.RenewAsync(
        new(connection, new(a[0]), int.Parse(a[1], CultureInfo.InvariantCulture),
            a.Length > 2 ? DateTimeOffset.Parse(a[2], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) : null), ct))),
    ["active"] = ("active NAME", 1, async a => Show(await plugin.CheckDomainActiveAsync(Domain(a), ct))),
    ["cancel-transfer"] = ("cancel-transfer NAME", 1, async a => Show(await plugin.CancelTransferAsync(Domain(a), ct))),
    ["outgoing"] = ("outgoing NAME", 1, async a => Show(await plugin.InitiateOutgoingTransferAsync(Domain(a), ct))),
    ["epp"] = ("epp NAME", 1, async a => Show(await plugin.GetEppCodeAsync(Domain(a), ct))),
    ["nameservers"] = ("nameservers NAME NS[,NS...]", 2, async a => Show(await plugin.SetNameserversAsync(new(connection, new(a[0]), a[1].Split(',')), ct))),
    ["autorenew"] = ("autorenew NAME on|off", 2, async a => Show(await plugin.SetAutoRenewAsync(Flag(a), ct))),
    ["privacy"] = ("privacy NAME on|off", 2, async a => Show(await plugin.SetWhoisPrivacyAsync(Flag(a), ct))),
    ["lock"] = ("lock NAME on|off", 2, async a => Show(await plugin.SetRegistrarLockAsync(Flag(a), ct))),
    ["contact"] = ("contact NAME", 1, async a => Show(await plugin.GetContactAsync(Domain(a), ct))),
    ["set-contact"] = ("set-contact NAME [Field=value ...]", 1, async a => Show(await plugin.SetContactAsync(new(connection, new(a[0]), Contact(a[1..]), new()), ct))),
    ["dns"] = ("dns NAME", 1, async a => Show(await plugin.GetDnsRecordsAsync(Domain(a), ct))),
    ["dns-add"] = ("dns-add NAME TYPE HOST VALUE TTL [PRIORITY]", 5, async a => Show(await plugin.AddDnsRecordAsync(
        new(connection, new(a[0]), Record(a[1], a[2], a[3], a[4], a.ElementAtOrDefault(5))), ct))),
    ["dns-update"] = ("dns-update NAME TYPE HOST VALUE NEW-TYPE NEW-HOST NEW-VALUE TTL [PRIORITY]", 8, async a => Show(await plugin.UpdateDnsRecordAsync(
        new(connection, new(a[0]), Record(a[1], a[2], a[3], "0", null), Record(a[4], a[5], a[6], a[7], a.ElementAtOrDefault(8))), ct))),
    ["dns-delete"] = ("dns-delete NAME TYPE HOST VALUE", 4, async a => Show(await plugin.DeleteDnsRecordAsync(
        new(connection, new(a[0]), Record(a[1], a[2], a[3], "0", null)), ct))),
    ["forwarding"] = ("forwarding NAME on|off", 2, async a => Show(await plugin.SetEmailForwardingAsync(Flag(a), ct))),
    ["forward-add"] = ("forward-add NAME SOURCE DESTINATION", 3, async a => Show(await plugin.AddEmailForwardingRuleAsync(
        new(connection, new(a[0]), new(a[1], a[2])), ct))),
    ["forward-update"] = ("forward-update NAME SOURCE DESTINATION", 3, async a => Show(await plugin.UpdateEmailForwardingRuleAsync(
        new(connection, new(a[0]), new(a[1], a[2])), ct))),
    ["forward-delete"] = ("forward-delete NAME SOURCE", 2, async a => Show(await plugin.DeleteEmailForwardingRuleAsync(
        new(connection, new(a[0]), a[1]), ct))),
};

// ReadLine returns null at end of input, which ends the loop and the program.
while (Console.ReadLine() is { } line)
{
    // Only spaces separate words. Runs of spaces produce no empty words, and each word is trimmed.
    // A blank line is skipped without being echoed.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (words.Length == 0)
    {
        continue;
    }

    // The trimmed line is echoed so that each printed answer follows the command it belongs to.
    Console.WriteLine($"> {line.Trim()}");
    if (!commands.TryGetValue(words[0], out var command) || words.Length - 1 < command.Arguments)
    {
        // An unknown command prints every command name joined by " | ". A known command with too
        // few words prints its own usage, so "check" alone gives "usage: check NAME".
        Console.WriteLine("usage: " + (commands.TryGetValue(words[0], out command) ? command.Usage : string.Join(" | ", commands.Keys)));
        continue;
    }

    // Any failure is printed and the loop goes on to the next line.
    try
    {
        Console.WriteLine(await command.Run(words[1..]));
    }
    catch (Exception exception) when (exception is FormatException or ArgumentException)
    {
        // Bad input gives these exceptions: int.Parse text, an unknown DNS type, a word other than
        // on or off, or a change without a name before '='. Any ArgumentException raised inside
        // the plug-in is also shown as usage. An oversized number such as 99999999999 throws
        // OverflowException, which lands in the error branch instead.
        Console.WriteLine("usage: " + command.Usage);
    }
    catch (Exception exception)
    {
        Console.WriteLine($"error: {exception.Message}");
    }
}

// Builds the context for commands that need nothing but the domain name.
RegistrarDomainContext Domain(string[] a) => new(connection, new(a[0]));

// Only the exact lowercase words are accepted, so "ON" throws FormatException and the usage is
// printed.
RegistrarFlagContext Flag(string[] a) => new(connection, new(a[0]), a[1] switch
{
    "on" => true,
    "off" => false,
    _ => throw new FormatException(),
});

// The type is matched case-insensitively, and Enum.Parse also accepts a numeric string. The Id
// stays null, and the priority is null when no word was given for it.
RegistrarDnsRecord Record(string type, string host, string value, string ttl, string? priority) => new(
    null,
    Enum.Parse<RegistrarDnsRecordType>(type, ignoreCase: true),
    host,
    value,
    int.Parse(ttl, CultureInfo.InvariantCulture),
    priority is null ? null : int.Parse(priority, CultureInfo.InvariantCulture));

// The settings' contact, with the given Field=value changes.
RegistrarContact Contact(string[] changes)
{
    // Field names match without regard to case, so "email=x" replaces the configured Email. A
    // configured key with no value becomes an empty string.
    var fields = configuration.GetSection("contact").GetChildren()
        .ToDictionary(field => field.Key, field => field.Value ?? string.Empty, StringComparer.OrdinalIgnoreCase);
    foreach (var change in changes)
    {
        var at = change.IndexOf('=');
        // The split is at the first '=', so "Email=a=b" sets Email to "a=b". A word with no '=' or
        // with nothing before it throws FormatException. Names outside the eleven read below are
        // stored but never used.
        fields[at > 0 ? change[..at] : throw new FormatException()] = change[(at + 1)..];
    }

    string Field(string name) => fields.GetValueOrDefault(name, string.Empty);
    // An empty Organization or Address2 becomes null, while empty required fields stay empty
    // strings.
    string? Optional(string name) => Field(name) is { Length: > 0 } value ? value : null;

    // PhoneNumber is not set here and stays null.
    return new(Field("FirstName"), Field("LastName"), Optional("Organization"), Field("Email"), Field("Phone"),
        Field("Address1"), Optional("Address2"), Field("City"), Field("State"), Field("PostalCode"), Field("Country"));
}

sealed class StandInTransport(HttpMessageHandler handler) : IPanelTransport
{
    /// <summary>
    /// With disposeHandler false, disposing a client leaves the one shared handler, and the domains
    /// it holds, intact for later calls. The handler itself is disposed once, by the using
    /// declaration that created it.
    /// </summary>
    public HttpClient CreateClient() => new(handler, disposeHandler: false);
}

/// <summary>Prints a result: its outcome, the refusal reason and the value.</summary>
internal static class Print
{
    public static string Show(PluginStatusReport report) => $"healthy={report.Healthy} {report.Message}";

    public static string Show(PanelConnectionTestResult test) => $"outcome={test.Outcome}";

    /// <summary>
    /// Overloads are picked by the result's static type. A missing reason prints "-", and the value
    /// is rendered through Text.
    /// </summary>
    public static string Show<T>(ValueResult<T, RegistrarRefusalReason> result) =>
        $"outcome={result.Outcome} reason={result.Reason?.ToString() ?? "-"} value={Text(result.Value)}";

    public static string Show(OperationResult<RegistrarRefusalReason> result) =>
        $"outcome={result.Outcome} reason={result.Reason?.ToString() ?? "-"}";

    /// <summary>
    /// A pricing record fills one line. Any other sequence prints each item on its own line
    /// indented by two spaces, recursing into nested items. Strings are excluded because they are
    /// themselves sequences of characters.
    /// </summary>
    public static string Text(object? value) => value switch
    {
        null => "-",
        RegistrarTldPricing price => $"{price.Tld} {price.Currency} register {Prices(price.Register)} transfer {Prices(price.Transfer)} renew {Prices(price.Renew)}",
        IEnumerable items and not string => string.Concat(items.Cast<object>().Select(item => Environment.NewLine + "  " + Text(item))),
        _ => value.ToString()!,
    };

    /// <summary>
    /// Gives, for example, "1y=10.99,2y=21.98", or "-" for an empty map. The decimal is formatted
    /// with the current culture.
    /// </summary>
    public static string Prices(IReadOnlyDictionary<int, decimal> prices) =>
        prices.Count == 0 ? "-" : string.Join(",", prices.Select(price => $"{price.Key}y={price.Value}"));
}
