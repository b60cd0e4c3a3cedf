/*
 * Reads, adds, updates and deletes DNS records for one domain through IInternetBsApi. Every public
 * method first resolves the connection and domain into a target and fetches the current record
 * list through LoadAsync. It then checks that snapshot to decide whether any change call is
 * needed. A request the zone already satisfies comes back as AlreadyDone without sending a change,
 * and a record that is already gone counts as deleted. An update either changes a record in place
 * or, when the two records are not in the same set, adds the new one before removing the old.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.InternetBs.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

internal sealed class InternetBsDnsOperations
{
    private readonly IInternetBsApi _api;

    public InternetBsDnsOperations(IInternetBsApi api) => _api = api;

    public async Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(
        RegistrarDomainContext context,
        CancellationToken ct)
    {
        // On a load failure, ValueFailure is given OperationDisabled as the reason. On success the
        // fetched records are returned as they are, without filtering.
        InternetBsReply<InternetBsZone> loaded = await LoadAsync(context.Connection, context.Domain, ct);

        return loaded.Failure is { } failure
            ? InternetBsOutcomes.ValueFailure<IReadOnlyList<RegistrarDnsRecord>>(
                failure,
                RegistrarRefusalReason.OperationDisabled)
            : ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.Done(loaded.Value.Records);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(
        RegistrarDnsRecordContext context,
        CancellationToken ct)
    {
        // The record is validated before LoadAsync, so an unwritable record is refused without any
        // request to the API.
        if (!InternetBsDnsRecords.CanWrite(context.Record))
            return Invalid();

        InternetBsReply<InternetBsZone> loaded = await LoadAsync(context.Connection, context.Domain, ct);

        if (loaded.Failure is { } failure)
            return InternetBsOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidInput);

        (InternetBsTarget target, IReadOnlyList<RegistrarDnsRecord> records) = loaded.Value;

        // A host that cannot be turned into a full name under the target domain is refused as
        // invalid input.
        if (InternetBsDnsRecords.FullName(context.Record.Host, target.Name) is null)
            return Invalid();

        // Exact compares each held record with the requested one under the target name. A match
        // means the add has nothing to do, so repeated calls do not create duplicates.
        if (records.Any(held => InternetBsDnsRecords.Exact(held, context.Record, target.Name)))
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();

        InternetBsReply adding = await _api.AddRecordAsync(target.Connection, target.Name, context.Record, ct);

        return InternetBsOutcomes.Changed(adding.Failure, RegistrarRefusalReason.InvalidInput);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(
        RegistrarDnsRecordUpdateContext context,
        CancellationToken ct)
    {
        // Only the current record's type is checked for support, while the updated record must
        // pass the full write check.
        if (!InternetBsDnsRecords.IsSupported(context.Current.Type) || !InternetBsDnsRecords.CanWrite(context.Updated))
            return Invalid();

        InternetBsReply<InternetBsZone> loaded = await LoadAsync(context.Connection, context.Domain, ct);

        if (loaded.Failure is { } failure)
            return InternetBsOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidInput);

        (InternetBsTarget target, IReadOnlyList<RegistrarDnsRecord> records) = loaded.Value;

        if (InternetBsDnsRecords.FullName(context.Current.Host, target.Name) is null
            || InternetBsDnsRecords.FullName(context.Updated.Host, target.Name) is null)
            return Invalid();

        // This is the held record that Same matches to the caller's current record. It is null
        // when the snapshot no longer contains it.
        RegistrarDnsRecord? current = records.FirstOrDefault(
            held => InternetBsDnsRecords.Same(held, context.Current, target.Name));
        bool updatedThere = records.Any(held => InternetBsDnsRecords.Exact(held, context.Updated, target.Name));
        bool alreadyUpdated = InternetBsDnsRecords.Same(
            context.Current,
            context.Updated,
            target.Name);

        // Nothing is sent when the updated record already exists and either no held record matches
        // the current one or Same treats current and updated as the same record.
        if (updatedThere && (current is null || alreadyUpdated))
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();

        // When SameSet holds, the held record is changed in place with UpdateRecordAsync. With no
        // held current record there is nothing to update, so the request is refused as invalid.
        if (InternetBsDnsRecords.SameSet(context.Current, context.Updated, target.Name))
            return current is null
                ? Invalid()
                : InternetBsOutcomes.Changed(
                    (await _api.UpdateRecordAsync(target.Connection, target.Name, current, context.Updated, ct))
                    .Failure,
                    RegistrarRefusalReason.InvalidInput);

        // In every other case the change is made as an add followed by a remove.
        return await MoveAsync(target, current, context.Updated, updatedThere, ct);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(
        RegistrarDnsRecordRemovalContext context,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsZone> loaded = await LoadAsync(context.Connection, context.Domain, ct);

        if (loaded.Failure is { } failure)
            return InternetBsOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidInput);

        (InternetBsTarget target, IReadOnlyList<RegistrarDnsRecord> records) = loaded.Value;
        // Matching uses Same rather than Exact, and the held record found here is the one passed
        // to the remove call, not the caller's copy.
        RegistrarDnsRecord? current = records.FirstOrDefault(
            record => InternetBsDnsRecords.Same(record, context.Record, target.Name));

        // A record absent from the snapshot is treated as already deleted.
        if (current is null)
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();

        InternetBsReply removing = await _api.RemoveRecordAsync(target.Connection, target.Name, current, ct);

        // A Missing reply to the remove is also reported as AlreadyDone.
        return removing.Failure == InternetBsFailure.Missing
            ? OperationResult<RegistrarRefusalReason>.AlreadyDone()
            : InternetBsOutcomes.Changed(removing.Failure, RegistrarRefusalReason.InvalidInput);
    }

    /// <summary>
    /// Adds the updated record before removing the old one, so a failed add returns early and
    /// leaves the old record in place. The add is skipped when the updated record was already
    /// present. A Missing reply to the remove still returns Done, because the new record was added
    /// or already existed by then.
    /// </summary>
    private async Task<OperationResult<RegistrarRefusalReason>> MoveAsync(
        InternetBsTarget target,
        RegistrarDnsRecord? current,
        RegistrarDnsRecord updated,
        bool updatedThere,
        CancellationToken ct)
    {
        // This is checked before any call, so an add never happens without a held record to remove
        // afterwards.
        if (current is null)
            return Invalid();

        if (!updatedThere)
        {
            InternetBsFailure? adding =
                (await _api.AddRecordAsync(target.Connection, target.Name, updated, ct)).Failure;

            if (adding is not null)
                return InternetBsOutcomes.ActionFailure(adding.Value, RegistrarRefusalReason.InvalidInput);
        }

        InternetBsReply removing = await _api.RemoveRecordAsync(target.Connection, target.Name, current, ct);
        return removing.Failure == InternetBsFailure.Missing
            ? OperationResult<RegistrarRefusalReason>.Done()
            : InternetBsOutcomes.Changed(removing.Failure, RegistrarRefusalReason.InvalidInput);
    }

    /// <summary>
    /// Resolve runs locally before any request. A failure there becomes the zone failure and
    /// GetRecordsAsync is not called. On success, the target and its records are paired into one
    /// InternetBsZone.
    /// </summary>
    private async Task<InternetBsReply<InternetBsZone>> LoadAsync(
        RegistrarConnection connection,
        RegistrarDomain domain,
        CancellationToken ct)
    {
        InternetBsReply<InternetBsTarget> target = InternetBsTarget.Resolve(connection, domain);

        if (target.Failure is { } scope)
            return InternetBsReply<InternetBsZone>.Refused(scope);

        InternetBsReply<IReadOnlyList<RegistrarDnsRecord>> records =
            await _api.GetRecordsAsync(target.Value.Connection, target.Value.Name, ct);

        return records.Failure is { } failure
            ? InternetBsReply<InternetBsZone>.Refused(failure)
            : InternetBsReply<InternetBsZone>.Answered(new InternetBsZone(target.Value, records.Value));
    }

    /// <summary>
    /// Shared refusal for requests that fail local checks on the record or its host.
    /// </summary>
    private static OperationResult<RegistrarRefusalReason> Invalid() =>
        OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidInput);
}
