/*
 * Adds, updates and deletes email forwarding rules for one domain through IInternetBsApi. Each
 * public method loads the target and its current rules with LoadAsync, then normalizes the
 * caller's addresses. It compares them with the loaded rules before deciding whether to call the
 * API. Addresses match ignoring surrounding whitespace and letter case. Local refusals and load
 * failures both use OperationDisabled as the reason, and a rule already in the wanted state is
 * reported as AlreadyDone.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

internal sealed class InternetBsForwardingOperations
{
    private readonly IInternetBsApi _api;

    public InternetBsForwardingOperations(IInternetBsApi api) => _api = api;

    public async Task<OperationResult<RegistrarRefusalReason>> AddEmailForwardingRuleAsync(
        RegistrarEmailForwardingRuleContext context,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsForwards> loaded = await LoadAsync(context.Connection, context.Domain, ct);

        if (loaded.Failure is { } failure)
            return InternetBsOutcomes.ActionFailure(failure, RegistrarRefusalReason.OperationDisabled);

        (InternetBsTarget target, IReadOnlyList<RegistrarEmailForwardingRule> rules) = loaded.Value;

        // Addresses returns null when either address cannot be normalized. The positional pattern
        // then does not match and the rule is refused.
        if (Addresses(context.Rule, target.Name) is not var (source, destination))
            return Refused();

        // The lookup uses the normalized source, so a stored rule that differs only in case or
        // surrounding spaces is found.
        RegistrarEmailForwardingRule? existing = Find(rules, source);

        // An existing rule with the same destination means the add is already done. One pointing
        // elsewhere is refused rather than overwritten.
        if (existing is not null)
            return SameAddress(existing.Destination, destination)
                ? OperationResult<RegistrarRefusalReason>.AlreadyDone()
                : Refused();

        InternetBsReply adding = await _api.AddForwardAsync(target.Connection, source, destination, ct);

        return InternetBsOutcomes.Changed(adding.Failure, RegistrarRefusalReason.OperationDisabled);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> UpdateEmailForwardingRuleAsync(
        RegistrarEmailForwardingRuleContext context,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsForwards> loaded = await LoadAsync(context.Connection, context.Domain, ct);

        if (loaded.Failure is { } failure)
            return InternetBsOutcomes.ActionFailure(failure, RegistrarRefusalReason.OperationDisabled);

        (InternetBsTarget target, IReadOnlyList<RegistrarEmailForwardingRule> rules) = loaded.Value;

        if (Addresses(context.Rule, target.Name) is not var (source, destination))
            return Refused();

        RegistrarEmailForwardingRule? existing = Find(rules, source);

        // Unlike add and delete, an update for a source with no rule reports NotFound instead of
        // creating the rule.
        if (existing is null)
            return OperationResult<RegistrarRefusalReason>.NotFound();

        if (SameAddress(existing.Destination, destination))
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();

        InternetBsReply updating = await _api.UpdateForwardAsync(
            target.Connection,
            source,
            destination,
            ct);

        return InternetBsOutcomes.Changed(updating.Failure, RegistrarRefusalReason.OperationDisabled);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> DeleteEmailForwardingRuleAsync(
        RegistrarEmailForwardingRemovalContext context,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsForwards> loaded = await LoadAsync(context.Connection, context.Domain, ct);

        if (loaded.Failure is { } failure)
            return InternetBsOutcomes.ActionFailure(failure, RegistrarRefusalReason.OperationDisabled);

        (InternetBsTarget target, IReadOnlyList<RegistrarEmailForwardingRule> rules) = loaded.Value;
        // Only the source is normalized here, since removal takes no destination.
        string? source = InternetBsForwardingAddress.Source(context.Source, target.Name);

        if (source is null)
            return Refused();

        // A source with no matching rule counts as already removed, and no API call is made.
        if (Find(rules, source) is null)
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();

        InternetBsReply removing = await _api.RemoveForwardAsync(target.Connection, source, ct);

        // A Missing reply from the remove call is treated as already removed as well.
        return removing.Failure == InternetBsFailure.Missing
            ? OperationResult<RegistrarRefusalReason>.AlreadyDone()
            : InternetBsOutcomes.Changed(removing.Failure, RegistrarRefusalReason.OperationDisabled);
    }

    /// <summary>
    /// Normalizes both addresses of a rule, resolving the source against the target domain. A null
    /// from either side makes the whole result null.
    /// </summary>
    private static (string Source, string Destination)? Addresses(
        RegistrarEmailForwardingRule rule,
        InternetBsDomainName domain)
    {
        string? source = InternetBsForwardingAddress.Source(rule.Source, domain);
        string? destination = InternetBsForwardingAddress.Destination(rule.Destination);

        return source is not null && destination is not null
            ? (source, destination)
            : null;
    }

    /// <summary>
    /// Returns the first rule whose source matches, or null when none does, including when the list
    /// is empty.
    /// </summary>
    private static RegistrarEmailForwardingRule? Find(
        IReadOnlyList<RegistrarEmailForwardingRule> rules,
        string source)
        => rules.FirstOrDefault(rule => SameAddress(rule.Source, source));

    private static bool SameAddress(string left, string right)
        => string.Equals(left.Trim(), right.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A failed local resolve returns its failure without calling GetForwardsAsync. Otherwise the
    /// target and the fetched rules are paired into InternetBsForwards.
    /// </summary>
    private async Task<InternetBsReply<InternetBsForwards>> LoadAsync(
        RegistrarConnection connection,
        RegistrarDomain domain,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsTarget> target = InternetBsTarget.Resolve(connection, domain);

        if (target.Failure is { } scope)
            return InternetBsReply<InternetBsForwards>.Refused(scope);

        InternetBsReply<IReadOnlyList<RegistrarEmailForwardingRule>> rules =
            await _api.GetForwardsAsync(target.Value.Connection, target.Value.Name, ct);

        return rules.Failure is { } failure
            ? InternetBsReply<InternetBsForwards>.Refused(failure)
            : InternetBsReply<InternetBsForwards>.Answered(new InternetBsForwards(target.Value, rules.Value));
    }

    /// <summary>
    /// Shared refusal for addresses that cannot be normalized and for an add that conflicts with an
    /// existing rule's destination.
    /// </summary>
    private static OperationResult<RegistrarRefusalReason> Refused()
        => OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.OperationDisabled);
}
