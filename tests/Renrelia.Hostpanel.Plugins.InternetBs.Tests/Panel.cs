using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using InternetBs.StandIn;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.InternetBs.Application;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Tests;

/// <summary>
/// The plug-in as the panel joins it: configuration, a logger and a transport over the Internet.bs
/// stand-in; <see cref="Script"/> answers a request in place of the stand-in where it returns one.
/// </summary>
internal sealed class Panel : DelegatingHandler, IPanelTransport
{
    public const string Key = "test-key";
    public const string Password = "test-password";

    public static readonly RegistrarContact Contact = new(
        "Ada", "Lovelace", null, "ada@example.org", "+44.2071234567", "12 Example Street", null,
        "London", "London", "EC1A 1BB", "GB");

    public Panel(string password = Password, TimeSpan? deadline = null, TimeProvider? time = null)
        : base(new InternetBsStandIn(Key, Password))
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["internetbs:api_key"] = Key,
            ["internetbs:api_password"] = password,
            ["internetbs:test_mode"] = "true",
        }).Build();
        Connection = new RegistrarConnection(Key, password, null, null, true);
        Plugin = new InternetBsRegistrarPlugin(
            configuration,
            NullLogger<InternetBsRegistrarPlugin>.Instance,
            this,
            deadline ?? TimeSpan.FromSeconds(60),
            time ?? TimeProvider.System);
    }

    public InternetBsRegistrarPlugin Plugin { get; }

    public RegistrarConnection Connection { get; }

    public InternetBsStandIn Api => (InternetBsStandIn)InnerHandler!;

    /// <summary>The commands the plug-in sent, in order.</summary>
    public List<string> Sent { get; } = [];

    public Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage?>> Script { get; set; } = (_, _) => Task.FromResult<HttpResponseMessage?>(null);

    public RegistrarDomainContext Domain(string name = "example.com") => new(Connection, new RegistrarDomain(name));

    public StandInDomain Held(string name = "example.com") => Api.Domains[name];

    public HttpClient CreateClient() => new(this, disposeHandler: false);

    /// <summary>Registers a domain through the plug-in.</summary>
    public async Task<StandInDomain> RegisterAsync(string name = "example.com", int years = 1, bool autoRenew = false)
    {
        await Plugin.RegisterAsync(Order(name, years, autoRenew), CancellationToken.None);
        // Clearing here leaves Sent holding only commands sent after registration, so the
        // registration traffic does not show up in a test's checks.
        Sent.Clear();
        return Held(name);
    }

    public RegistrarRegisterContext Order(string name = "example.com", int years = 1, bool autoRenew = false) =>
        new(Connection, name, years, Contact, new RegistrarRoleContacts(), ["ns1.example.net"], false, autoRenew, new Dictionary<string, string>());

    /// <summary>Answers <paramref name="command"/> with <paramref name="json"/> in place of the stand-in.</summary>
    public void Answer(string command, string json, System.Net.HttpStatusCode status = System.Net.HttpStatusCode.OK) =>
        Script = (request, _) => Task.FromResult(request.RequestUri!.AbsolutePath.EndsWith(command)
            ? new HttpResponseMessage(status) { RequestMessage = request, Content = new StringContent(json) }
            : null);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The path is logged before Script runs, so scripted answers are recorded too;
        // "/Domain/Create/" becomes "Domain/Create".
        Sent.Add(request.RequestUri!.AbsolutePath.Trim('/'));
        return await Script(request, cancellationToken) ?? await base.SendAsync(request, cancellationToken);
    }
}
