/*
 * Maps a registrar connection test onto a panel connection outcome. It turns the stored settings
 * into an Internet.bs connection and probes it once through the API. A probe failure is mapped to
 * an outcome. The two Internet.bs exception types become a failed result instead of an error.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;
internal sealed class InternetBsAccountOperations(IInternetBsApi api, ILogger logger)
{
    public async Task<PanelConnectionTestResult> TestConnectionAsync(RegistrarTestConnectionContext context, CancellationToken ct)
    {
        var connection = InternetBsConnection.TryCreate(context.Connection);
        // When the settings cannot form a connection, the test stops here without calling the API.
        if (connection is null) return PanelConnectionTestResult.Failed(PanelConnectionOutcome.IncompleteConfiguration);
        try
        {
            // A probe with no failure counts as connected. AccessDenied gets its own outcome, and
            // every other failure becomes UnableToConnect.
            return (await api.ProbeAsync(connection, ct)).Failure switch
            {
                null => PanelConnectionTestResult.Connected(),
                InternetBsFailure.AccessDenied => PanelConnectionTestResult.Failed(PanelConnectionOutcome.AccessDenied),
                _ => PanelConnectionTestResult.Failed(PanelConnectionOutcome.UnableToConnect)
            };
        }
        catch (Exception exception) when (exception is InternetBsUnavailableException or InternetBsUnexpectedReplyException)
        {
            // Only the exception type name is logged. Exceptions of any other type are not caught
            // here and reach the caller.
            logger.LogWarning("The Internet.bs connection test failed with {ExceptionType}.", exception.GetType().Name);
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.UnableToConnect);
        }
    }
}
