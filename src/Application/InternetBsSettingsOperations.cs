using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

/// <summary>
/// Every setting is read from the domain info first and returns AlreadyDone when the registrar
/// already holds the requested state, so a repeated request sends nothing twice.
/// </summary>
internal sealed class InternetBsSettingsOperations
{
    /// <summary>
    /// Names the read in the exception thrown when the domain info lacks its contacts.
    /// </summary>
    private const string DomainRead = "the domain info";

    private readonly IInternetBsApi _api;

    private readonly InternetBsDomainLoader _loader;

    public InternetBsSettingsOperations(IInternetBsApi api, InternetBsDomainLoader loader)
    {
        _api = api;
        _loader = loader;
    }

    public Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(
        RegistrarNameserversContext context,
        CancellationToken ct)
    {
        // Checked before loading, so a list that cannot be delegated to costs no request.
        if (InternetBsNameservers.Normalize(context.Nameservers) is not { } nameservers)
            return Task.FromResult(Refused(RegistrarRefusalReason.NameserversRejected));

        return ChangeAsync(
            context.Connection,
            context.Domain,
            info => InternetBsNameservers.SameSet(info.Nameservers, nameservers),
            target => _api.SetNameserversAsync(target.Connection, target.Name, nameservers, ct),
            ct);
    }

    public Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(
        RegistrarFlagContext context,
        CancellationToken ct) => ChangeAsync(
            context.Connection,
            context.Domain,
            info => info.AutoRenew == context.Enabled,
            target => _api.SetAutoRenewAsync(target.Connection, target.Name, context.Enabled, ct),
            ct);

    public Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(
        RegistrarFlagContext context,
        CancellationToken ct) => ChangeAsync(
            context.Connection,
            context.Domain,
            info => info.Private == context.Enabled,
            target => _api.SetPrivacyAsync(target.Connection, target.Name, context.Enabled, ct),
            ct);

    public Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(
        RegistrarFlagContext context,
        CancellationToken ct) => ChangeAsync(
            context.Connection,
            context.Domain,
            info => info.Locked == context.Enabled,
            target => _api.SetLockAsync(target.Connection, target.Name, context.Enabled, ct),
            ct);

    /// <summary>
    /// A transfer away needs the registrar lock off, so a locked domain is unlocked and an
    /// unlocked one is already released.
    /// </summary>
    public Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => ChangeAsync(
            context.Connection,
            context.Domain,
            info => !info.Locked,
            target => _api.SetLockAsync(target.Connection, target.Name, enabled: false, ct),
            ct);

    public Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => ReadAsync(
            context,
            info => ValueResult<RegistrarContact, RegistrarRefusalReason>.Done(
                (info.Contacts ?? throw new InternetBsUnexpectedReplyException(DomainRead, "the domain shows no contacts"))
                .Registrant),
            ct);

    public Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(
        RegistrarContactContext context,
        CancellationToken ct)
    {
        var contacts = InternetBsRoleContacts.Of(context.Contact, context.RoleContacts);

        // Checked before loading, like an order's contacts, so an incomplete one costs no request.
        if (!contacts.IsComplete())
            return Task.FromResult(Refused(RegistrarRefusalReason.ContactRejected));

        return ChangeAsync(
            context.Connection,
            context.Domain,
            info => info.Contacts is { } held && contacts.SameAs(held),
            target => _api.SetContactsAsync(target.Connection, target.Name, contacts, ct),
            ct);
    }

    /// <summary>
    /// Answers the transfer code the registrar holds; a domain without one has none to give.
    /// </summary>
    public Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => ReadAsync(
            context,
            info => info.AuthCode is { } code
                ? ValueResult<RegistrarEppCode, RegistrarRefusalReason>.Done(new RegistrarEppCode(code))
                : ValueResult<RegistrarEppCode, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.NotApplicable),
            ct);

    /// <summary>
    /// Loads the domain, answers AlreadyDone when <paramref name="held" /> finds the requested
    /// state there, and otherwise makes the one change.
    /// </summary>
    private async Task<OperationResult<RegistrarRefusalReason>> ChangeAsync(
        RegistrarConnection connection,
        RegistrarDomain domain,
        Func<InternetBsDomainInfo, bool> held,
        Func<InternetBsTarget, Task<InternetBsReply>> change,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsLoaded> loaded = await _loader.LoadAsync(connection, domain, ct);

        if (loaded.Failure is { } failure)
            return InternetBsOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidInput);

        (InternetBsTarget target, InternetBsDomainInfo info) = loaded.Value;

        return held(info)
            ? OperationResult<RegistrarRefusalReason>.AlreadyDone()
            : InternetBsOutcomes.Changed((await change(target)).Failure, RegistrarRefusalReason.InvalidInput);
    }

    private async Task<ValueResult<T, RegistrarRefusalReason>> ReadAsync<T>(
        RegistrarDomainContext context,
        Func<InternetBsDomainInfo, ValueResult<T, RegistrarRefusalReason>> read,
        CancellationToken ct)
        where T : class
    {
        InternetBsReply<InternetBsLoaded> loaded = await _loader.LoadAsync(context.Connection, context.Domain, ct);

        return loaded.Failure is { } failure
            ? InternetBsOutcomes.ValueFailure<T>(failure, RegistrarRefusalReason.InvalidInput)
            : read(loaded.Value.Info);
    }

    private static OperationResult<RegistrarRefusalReason> Refused(RegistrarRefusalReason reason) =>
        OperationResult<RegistrarRefusalReason>.Refused(reason);
}
