/*
 * Runs the registrar order operations against the Internet.bs API: availability checks, TLD
 * pricing, registration, transfer, renewal, a status check and cancelling a pending transfer. Each
 * public method first turns the raw connection and domain inputs into typed values and refuses bad
 * input before any network call. It then calls IInternetBsApi and converts reply failures into
 * ValueResult or OperationResult outcomes through InternetBsOutcomes. Renewal, the status check
 * and transfer cancellation resolve the domain through InternetBsDomainLoader rather than parsing
 * it here. Automatic renewal is switched on by a separate call, and a failure there is only
 * logged, so it never changes the order's result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;

using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

/// <summary>
/// The plugin's order work.
/// </summary>
/// <remarks>
/// Register and transfer read the domain info before ordering, so a retry of an order that already went through is
/// answered from the account rather than ordered again.
/// </remarks>
internal sealed class InternetBsOrderOperations
{
    /// <summary>
    /// Operation label passed to InternetBsUnexpectedReplyException when a renewal check finds a
    /// domain with no expiry.
    /// </summary>
    private const string DomainRead = "the domain info";

    private readonly IInternetBsApi _api;

    /// <summary>
    /// Supplies the connection, the parsed name and the current domain info in one lookup for
    /// renew, the status check and transfer cancellation.
    /// </summary>
    private readonly InternetBsDomainLoader _loader;

    private readonly ILogger _logger;

    public InternetBsOrderOperations(IInternetBsApi api, InternetBsDomainLoader loader, ILogger logger)
    {
        _api = api;
        _loader = loader;
        _logger = logger;
    }

    public async Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(RegistrarAvailabilityContext context, CancellationToken ct)
    {
        // A connection that cannot be built is refused with InvalidConnection before any API call.
        var connection = InternetBsConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidConnection);
        }

        var name = InternetBsDomainName.TryParse(context.DomainName);
        if (name is null)
        {
            // A malformed name is not a refusal: the check completes with Available false and the
            // reason InvalidDomain.
            return ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Done(
                new RegistrarAvailability(Available: false) { Reason = RegistrarAvailabilityReason.InvalidDomain });
        }

        var reply = await _api.CheckAsync(connection, name, ct);

        // OrderFailed is passed to InternetBsOutcomes alongside the API failure; otherwise the
        // reply value is returned as is.
        return reply.Failure is { } failure
            ? InternetBsOutcomes.ValueFailure<RegistrarAvailability>(failure, RegistrarRefusalReason.OrderFailed)
            : ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Done(reply.Value);
    }

    public async Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(RegistrarPricingContext context, CancellationToken ct)
    {
        var connection = InternetBsConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidConnection);
        }

        // The price list needs only the connection, so no domain name is parsed for pricing.
        var reply = await _api.GetPriceListAsync(connection, ct);

        return reply.Failure is { } failure
            ? InternetBsOutcomes.ValueFailure<IReadOnlyList<RegistrarTldPricing>>(failure, RegistrarRefusalReason.OrderFailed)
            : ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>.Done(reply.Value);
    }

    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(RegistrarRegisterContext context, CancellationToken ct)
    {
        var connection = InternetBsConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return Refused(RegistrarRefusalReason.InvalidConnection);
        }

        // Extended attributes are not supported here; any given would otherwise be dropped silently.
        if (context.ExtendedAttributes.Count > 0)
        {
            return Refused(RegistrarRefusalReason.ExtendedAttributesNotSupported);
        }

        var name = InternetBsDomainName.TryParse(context.DomainName);
        if (name is null)
        {
            return Refused(RegistrarRefusalReason.InvalidDomain);
        }

        // Both limits are inclusive, because the pattern refuses only values below MinYears or
        // above MaxYears.
        if (context.Years is < InternetBsLimits.MinYears or > InternetBsLimits.MaxYears)
        {
            return Refused(RegistrarRefusalReason.OrderFailed);
        }

        // The main contact is combined with the role contacts, and an incomplete set is refused
        // before the network is touched.
        var contacts = InternetBsRoleContacts.Of(context.Contact, context.RoleContacts);
        if (!contacts.IsComplete())
        {
            return Refused(RegistrarRefusalReason.ContactRejected);
        }

        // Normalize returns null for a nameserver list it will not accept, and that is refused as
        // NameserversRejected.
        var nameservers = InternetBsNameservers.Normalize(context.Nameservers);
        if (nameservers is null)
        {
            return Refused(RegistrarRefusalReason.NameserversRejected);
        }

        // Any failure other than NotHeld is reported rather than taken as leave to register.
        var held = await _api.GetDomainAsync(connection, name, ct);
        if (held.Failure is { } heldFailure && heldFailure != InternetBsFailure.NotHeld)
        {
            return InternetBsOutcomes.ValueFailure<RegistrarOrder>(heldFailure, RegistrarRefusalReason.OrderFailed);
        }

        // The domain is already in the account, so no new order is placed: automatic renewal is
        // brought in line and the stored details are returned as AlreadyDone.
        if (held.Failure is null)
        {
            await ApplyAutoRenewAsync(connection, held.Value, context.AutoRenew, ct);
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(OrderOf(held.Value));
        }

        var registration = new InternetBsRegistration(name, context.Years, context.WhoisPrivacy, nameservers, contacts);
        var reply = await _api.RegisterAsync(connection, registration, ct);
        // AlreadyExists from the order triggers a re-read. If the domain now reads back from the
        // account, an earlier or concurrent order went through. If the re-read fails, raced stays
        // null and the original AlreadyExists failure is reported below.
        var raced = reply.Failure is InternetBsFailure.AlreadyExists
            ? await HeldAsync(connection, name, ct)
            : null;

        if (raced is not null)
        {
            await ApplyAutoRenewAsync(connection, raced, context.AutoRenew, ct);
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(OrderOf(raced));
        }

        if (reply.Failure is { } failure)
        {
            return InternetBsOutcomes.ValueFailure<RegistrarOrder>(failure, RegistrarRefusalReason.OrderFailed);
        }

        // Automatic renewal is only requested after a successful order, and a refusal here still
        // leaves the result Done.
        if (context.AutoRenew)
        {
            await SwitchAutoRenewAsync(connection, name, ct);
        }

        // Expiry and pending status come from the registration reply, not from a fresh domain
        // read.
        return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
            new RegistrarOrder(name.Name, reply.Value.ExpiresAt, reply.Value.Pending));
    }

    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(RegistrarTransferContext context, CancellationToken ct)
    {
        var connection = InternetBsConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return Refused(RegistrarRefusalReason.InvalidConnection);
        }

        // Unlike register, transfer takes no nameservers and never touches automatic renewal.
        if (context.ExtendedAttributes.Count > 0)
        {
            return Refused(RegistrarRefusalReason.ExtendedAttributesNotSupported);
        }

        var name = InternetBsDomainName.TryParse(context.DomainName);
        if (name is null)
        {
            return Refused(RegistrarRefusalReason.InvalidDomain);
        }

        // A transfer extends the registration by exactly one year, so no other term is accepted.
        if (context.Years != InternetBsLimits.TransferYears)
        {
            return Refused(RegistrarRefusalReason.OrderFailed);
        }

        // A blank or whitespace-only code is refused. The code is trimmed before it is sent.
        if (string.IsNullOrWhiteSpace(context.EppCode))
        {
            return Refused(RegistrarRefusalReason.InvalidTransferCode);
        }

        var contacts = InternetBsRoleContacts.Of(context.Contact, context.RoleContacts);
        if (!contacts.IsComplete())
        {
            return Refused(RegistrarRefusalReason.ContactRejected);
        }

        var held = await _api.GetDomainAsync(connection, name, ct);
        if (held.Failure is null)
        {
            // Already under this account: reported as done.
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(OrderOf(held.Value));
        }

        // Here the successful lookup is handled before the failure test, so only a failure other
        // than NotHeld reaches this branch.
        if (held.Failure is { } heldFailure && heldFailure != InternetBsFailure.NotHeld)
        {
            return InternetBsOutcomes.ValueFailure<RegistrarOrder>(heldFailure, RegistrarRefusalReason.OrderFailed);
        }

        var transfer = new InternetBsTransfer(
            name,
            context.EppCode.Trim(),
            context.WhoisPrivacy,
            contacts);

        var reply = await _api.TransferAsync(connection, transfer, ct);
        // Same recovery as in register: AlreadyExists counts as done only if the domain can then
        // be read from the account.
        var raced = reply.Failure is InternetBsFailure.AlreadyExists
            ? await HeldAsync(connection, name, ct)
            : null;

        if (raced is not null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(OrderOf(raced));
        }

        return reply.Failure is { } failure
            ? InternetBsOutcomes.ValueFailure<RegistrarOrder>(failure, RegistrarRefusalReason.OrderFailed)
            // A transfer just ordered is always pending and its expiry is not known yet.
            : ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(new RegistrarOrder(name.Name, ExpiresAt: null, Pending: true));
    }

    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(RegistrarRenewContext context, CancellationToken ct)
    {
        // The term is checked before the loader runs, so an out-of-range term is refused without a
        // network call.
        if (context.Years is < InternetBsLimits.MinYears or > InternetBsLimits.MaxYears)
        {
            return Refused(RegistrarRefusalReason.OrderFailed);
        }

        var loaded = await _loader.LoadAsync(context.Connection, context.Domain, ct);

        if (loaded.Failure is { } loadFailure)
        {
            return InternetBsOutcomes.ValueFailure<RegistrarOrder>(loadFailure, RegistrarRefusalReason.OrderFailed);
        }

        var (target, info) = loaded.Value;

        // A renewal whose expiry the registry already carries is reported as done, so a retry does not renew twice.
        if (context.CurrentExpiresAt is { } current)
        {
            // Once the caller gives a current expiry, the registry's expiry is needed for the
            // comparison, and its absence is treated as an unexpected reply.
            if (info.ExpiresAt is not { } expiresAt)
            {
                throw new InternetBsUnexpectedReplyException(DomainRead, "the domain shows no expiry");
            }

            // Only UTC calendar dates are compared. With Years 2, a registry expiry two years
            // after the given current expiry, or later, counts as already renewed. If the registry
            // shows only one year on, the renewal is placed. With no CurrentExpiresAt the renewal
            // is always placed.
            if (expiresAt.UtcDateTime.Date >= current.AddYears(context.Years).UtcDateTime.Date)
            {
                return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(
                    new RegistrarOrder(target.Name.Name, expiresAt, Pending: false));
            }
        }

        // The loader's connection and name are used, so the renewal targets exactly the domain
        // that was just read.
        var reply = await _api.RenewAsync(target.Connection, target.Name, context.Years, ct);

        return reply.Failure is { } failure
            ? InternetBsOutcomes.ValueFailure<RegistrarOrder>(failure, RegistrarRefusalReason.OrderFailed)
            : ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(new RegistrarOrder(target.Name.Name, reply.Value.ExpiresAt, reply.Value.Pending));
    }

    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(RegistrarDomainContext context, CancellationToken ct)
    {
        var loaded = await _loader.LoadAsync(context.Connection, context.Domain, ct);

        // A domain that loads is reported as Done, and OrderOf marks it pending unless its state
        // is Active.
        return loaded.Failure is { } failure
            ? InternetBsOutcomes.ValueFailure<RegistrarOrder>(failure, RegistrarRefusalReason.OrderFailed)
            : ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(OrderOf(loaded.Value.Info));
    }

    /// <summary>
    /// Cancels a transfer that is still pending, refuses for an active domain and leaves a pending domain as it is.
    /// </summary>
    public async Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(RegistrarDomainContext context, CancellationToken ct)
    {
        var loaded = await _loader.LoadAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } loadFailure)
        {
            return InternetBsOutcomes.ActionFailure(loadFailure, RegistrarRefusalReason.OrderFailed);
        }

        var (target, info) = loaded.Value;

        // The API is only called in the PendingTransfer case, and Changed passes on that call's
        // failure, if any. Any state outside the three handled ones throws.
        return info.State switch
        {
            InternetBsDomainState.PendingTransfer =>
                InternetBsOutcomes.Changed((await _api.CancelTransferAsync(target.Connection, target.Name, ct)).Failure, RegistrarRefusalReason.NotApplicable),

            // Only a pending transfer can be cancelled.
            InternetBsDomainState.Active => OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.NotApplicable),

            // There is no transfer to withdraw.
            InternetBsDomainState.Pending => OperationResult<RegistrarRefusalReason>.AlreadyDone(),

            _ => throw new ArgumentOutOfRangeException(nameof(context), info.State, "Not a domain state."),
        };
    }

    /// <summary>
    /// Every failure, NotHeld included, yields null, so callers treat any unreadable domain as not
    /// held.
    /// </summary>
    private async Task<InternetBsDomainInfo?> HeldAsync(InternetBsConnection connection, InternetBsDomainName name, CancellationToken ct)
    {
        var reply = await _api.GetDomainAsync(connection, name, ct);
        return reply.Failure is null ? reply.Value : null;
    }

    /// <summary>
    /// Pending is true for every state other than Active, including PendingTransfer.
    /// </summary>
    private static RegistrarOrder OrderOf(InternetBsDomainInfo info) =>
        new(info.Name.Name, info.ExpiresAt, Pending: info.State != InternetBsDomainState.Active);

    private async Task ApplyAutoRenewAsync(InternetBsConnection connection, InternetBsDomainInfo info, bool wanted, CancellationToken ct)
    {
        // Automatic renewal is only ever switched on, never off. It is skipped when already on or
        // when the domain is not yet Active.
        if (wanted && !info.AutoRenew && info.State == InternetBsDomainState.Active)
        {
            await SwitchAutoRenewAsync(connection, info.Name, ct);
        }
    }

    private async Task SwitchAutoRenewAsync(InternetBsConnection connection, InternetBsDomainName name, CancellationToken ct)
    {
        // The failure is logged as a warning and not returned, so the caller's outcome stays as it
        // was.
        var reply = await _api.SetAutoRenewAsync(connection, name, enabled: true, ct);
        if (reply.Failure is { } failure)
        {
            _logger.LogWarning(
                "Internet.bs registered the domain but refused to switch automatic renewal on: {Failure}.",
                failure);
        }
    }

    /// <summary>
    /// Shorthand for the refusals returned by register, transfer and renew.
    /// </summary>
    private static ValueResult<RegistrarOrder, RegistrarRefusalReason> Refused(RegistrarRefusalReason reason) =>
        ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(reason);
}
