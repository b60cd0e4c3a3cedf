using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Microsoft.Extensions.Logging;
using DomainInternetBsConnection = Renrelia.Hostpanel.Plugins.InternetBs.Domain.InternetBsConnection;
using DomainInternetBsFailure = Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums.InternetBsFailure;
using SdkPanelConnectionOutcome = Hostpanel.Sdk.Plugins.Enums.PanelConnectionOutcome;
using SdkRegistrarTestConnectionContext = Hostpanel.Sdk.Plugins.Registrar.RegistrarTestConnectionContext;
using SystemThreadingCancellationToken = System.Threading.CancellationToken;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;
internal sealed class InternetBsAccountOperations(IInternetBsApi api, ILogger logger)
{
    public async Task<PanelConnectionTestResult> TestConnectionAsync(SdkRegistrarTestConnectionContext context, SystemThreadingCancellationToken ct)
    {
        var connection = DomainInternetBsConnection.TryCreate(context.Connection);
        // Settings that cannot form a connection are reported as incomplete configuration without
        // calling Internet.bs.
        if (connection is null) return PanelConnectionTestResult.Failed(SdkPanelConnectionOutcome.IncompleteConfiguration);
        try
        {
            // A null failure means the probe succeeded. Only access denied gets its own outcome,
            // and every other failure is reported as unable to connect.
            return (await api.ProbeAsync(connection, ct)).Failure switch
            {
                null => PanelConnectionTestResult.Connected(),
                DomainInternetBsFailure.AccessDenied => PanelConnectionTestResult.Failed(SdkPanelConnectionOutcome.AccessDenied),
                _ => PanelConnectionTestResult.Failed(SdkPanelConnectionOutcome.UnableToConnect)
            };
        }
        catch (Exception exception) when (exception is InternetBsUnavailableException or InternetBsUnexpectedReplyException)
        {
            // Only the exception type name is logged, not its message or stack trace.
            logger.LogWarning("The Internet.bs connection test failed with {ExceptionType}.", exception.GetType().Name);
            // Any other exception is not caught here and reaches the caller.
            return PanelConnectionTestResult.Failed(SdkPanelConnectionOutcome.UnableToConnect);
        }
    }
}
