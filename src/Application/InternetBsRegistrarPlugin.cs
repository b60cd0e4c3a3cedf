using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

/// <summary>
///     The Internet.bs domain-registrar connector.
///     <para>
///         A one-class composition root: it wires the registrar provider base to one shared API client and hands
///         each port to the matching cluster of operations -- orders, settings, DNS, email forwarding and the
///         account check.
///     </para>
/// </summary>
public sealed class InternetBsRegistrarPlugin :
    RegistrarProviderBase,
    IRegistrarOperationsPlugin,
    IRegistrarPlugin,
    IRegistrarEmailForwardingPlugin,
    IPluginStatus
{
    /// <summary>The catalogue id this connector registers under.</summary>
    public const string PluginId = "internetbs";

    /// <summary>
    /// Each cluster is built once in the constructor and never reassigned, and all five share the
    /// same API client.
    /// </summary>
    private readonly InternetBsAccountOperations _account;
    private readonly InternetBsDnsOperations _dns;
    private readonly InternetBsForwardingOperations _forwarding;

    private readonly InternetBsOrderOperations _orders;
    private readonly InternetBsSettingsOperations _settings;

    /// <summary>Constructor injection -- configuration, the scoped logger and the panel transport.</summary>
    public InternetBsRegistrarPlugin(IConfiguration configuration, ILogger<InternetBsRegistrarPlugin> logger,
        IPanelTransport transport)
        : this(configuration, logger, transport, InternetBsLimits.ResponseDeadline, TimeProvider.System)
    {
    }

    /// <summary>
    ///     Test seam -- the deadline and the clock the gateway measures that deadline against are the plugin's, so a test can
    ///     replace
    ///     the transport with a hung one and have a deterministic clock release its stopwatch.
    /// </summary>
    /// <param name="transport">
    ///     The panel's outbound HTTP capability in production; a recording, failing or hanging fake in a
    ///     test.
    /// </param>
    /// <param name="deadline">The whole-operation deadline the gateway enforces.</param>
    /// <param name="time">The single elapsed-time source -- TimeProvider.System in production, a fake in a test.</param>
    internal InternetBsRegistrarPlugin(IConfiguration configuration, ILogger<InternetBsRegistrarPlugin> logger,
        IPanelTransport transport, TimeSpan deadline, TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        // One HTTP wrapper and one client serve every cluster. The deadline and clock given here
        // therefore bound each call from any operation, including the status probe.
        var client = new InternetBsApiClient(new InternetBsHttp(transport, deadline, time), logger);
        // Orders and settings share this loader over the same client. DNS, forwarding and the
        // account check call the client directly.
        var loader = new InternetBsDomainLoader(client);

        // Only orders and the account check are handed the logger; the other clusters receive none
        // from this class.
        _orders = new InternetBsOrderOperations(client, loader, logger);
        _settings = new InternetBsSettingsOperations(client, loader);
        _dns = new InternetBsDnsOperations(client);
        _forwarding = new InternetBsForwardingOperations(client);
        _account = new InternetBsAccountOperations(client, logger);
    }

    // --- IRegistrarPlugin ---

    /// <inheritdoc />
    public Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(
        RegistrarAvailabilityContext context, CancellationToken ct)
    {
        // Availability, register, transfer, renew, the activity check and cancel all route to the
        // orders cluster. Pricing goes there too, further down.
        return _orders.CheckAvailabilityAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(RegistrarRegisterContext context,
        CancellationToken ct)
    {
        return _orders.RegisterAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(RegistrarTransferContext context,
        CancellationToken ct)
    {
        return _orders.TransferAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(RegistrarRenewContext context,
        CancellationToken ct)
    {
        return _orders.RenewAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        return _orders.CheckDomainActiveAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(RegistrarDomainContext context,
        CancellationToken ct)
    {
        return _orders.CancelTransferAsync(context, ct);
    }

    // --- IRegistrarOperationsPlugin ---

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        // Outgoing transfer and the EPP code are served by the settings cluster, not by orders.
        return _settings.InitiateOutgoingTransferAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(RegistrarDomainContext context,
        CancellationToken ct)
    {
        return _settings.GetEppCodeAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(RegistrarNameserversContext context,
        CancellationToken ct)
    {
        return _settings.SetNameserversAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(RegistrarFlagContext context,
        CancellationToken ct)
    {
        return _settings.SetAutoRenewAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(RegistrarFlagContext context,
        CancellationToken ct)
    {
        return _settings.SetWhoisPrivacyAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(RegistrarFlagContext context,
        CancellationToken ct)
    {
        return _settings.SetRegistrarLockAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(RegistrarDomainContext context,
        CancellationToken ct)
    {
        return _settings.GetContactAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(RegistrarContactContext context,
        CancellationToken ct)
    {
        return _settings.SetContactAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        return _dns.GetDnsRecordsAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(RegistrarDnsRecordContext context,
        CancellationToken ct)
    {
        return _dns.AddDnsRecordAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(RegistrarDnsRecordUpdateContext context,
        CancellationToken ct)
    {
        return _dns.UpdateDnsRecordAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(RegistrarDnsRecordRemovalContext context, CancellationToken ct)
    {
        return _dns.DeleteDnsRecordAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(
        RegistrarPricingContext context, CancellationToken ct)
    {
        // Pricing sits in this interface section but is answered by the orders cluster.
        return _orders.GetTldPricingAsync(context, ct);
    }

    // --- IRegistrarEmailForwardingPlugin ---

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> SetEmailForwardingAsync(RegistrarFlagContext context,
        CancellationToken ct)
    {
        // The on/off switch for email forwarding answers NotSupported without contacting the
        // registrar. Only the rule operations below reach the forwarding cluster.
        return Task.FromResult(OperationResult<RegistrarRefusalReason>.NotSupported());
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> AddEmailForwardingRuleAsync(
        RegistrarEmailForwardingRuleContext context, CancellationToken ct)
    {
        return _forwarding.AddEmailForwardingRuleAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> UpdateEmailForwardingRuleAsync(
        RegistrarEmailForwardingRuleContext context, CancellationToken ct)
    {
        return _forwarding.UpdateEmailForwardingRuleAsync(context, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<RegistrarRefusalReason>> DeleteEmailForwardingRuleAsync(
        RegistrarEmailForwardingRemovalContext context, CancellationToken ct)
    {
        return _forwarding.DeleteEmailForwardingRuleAsync(context, ct);
    }

    // --- the connection test, shared with the health probe ---

    /// <inheritdoc />
    public Task<PanelConnectionTestResult> TestConnectionAsync(RegistrarTestConnectionContext context,
        CancellationToken ct)
    {
        // GetStatusAsync also goes through this method, so the health probe and the panel's
        // connection test take the same path.
        return _account.TestConnectionAsync(context, ct);
    }

    /// <summary>
    ///     The single typed health probe: the cheap authenticated account check this connector already owns.
    /// </summary>
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        // A missing or unparseable test_mode leaves testMode false, so the probe runs in non-test
        // mode. bool.TryParse accepts only true or false in any letter case, so a value such as 1
        // also reads as false.
        _ = bool.TryParse(GetConfig("test_mode"), out var testMode);
        // The probe reads credentials from this plugin's own configuration rather than from a
        // caller-supplied connection.
        var connection = new RegistrarConnection(GetConfig("api_key"), GetConfig("api_password"),
            null, null, testMode);
        // Cancellation reaches the account check through ct, while the gateway's whole-operation
        // deadline still applies on its own.
        var result = await TestConnectionAsync(new RegistrarTestConnectionContext(connection), ct);
        // The parsed flag is passed alongside the result.
        return InternetBsStatusReports.From(result, testMode);
    }
}
