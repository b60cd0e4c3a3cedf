using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Application;

/// <summary>
///     The error taxonomy mapped onto the port result contract -- the single authority for
///     what a 4xx means per operation family. Each operation supplies only the refusal its "parameters were not
///     understood" failure names; every other outcome is judged here, so an operation body owns no outcome logic of
///     its own.
/// </summary>
internal static class InternetBsOutcomes
{
    /// <summary>
    ///     The refusal a named API failure means in every operation; the invalid-request family maps to the refusal the
    ///     caller supplies.
    /// </summary>
    public static RegistrarRefusalReason ReasonOf(InternetBsFailure failure, RegistrarRefusalReason whenInvalid)
    {
        // A failure kind with no arm here throws ArgumentOutOfRangeException, so every new
        // InternetBsFailure member needs a mapping. The NotHeld arm is reached only by direct
        // callers, because the result helpers below intercept it first.
        return failure switch
        {
            InternetBsFailure.AccessDenied => RegistrarRefusalReason.Unauthorised,
            InternetBsFailure.DomainUnavailable => RegistrarRefusalReason.DomainUnavailable,
            InternetBsFailure.ContactInvalid => RegistrarRefusalReason.ContactRejected,
            InternetBsFailure.TransferNotAllowed => RegistrarRefusalReason.TransferRefused,

            // "parameters were not understood", plus the three shape-level failures
            InternetBsFailure.InvalidRequest or InternetBsFailure.AlreadyExists or InternetBsFailure.Missing or
                InternetBsFailure.Conflict => whenInvalid,
            InternetBsFailure.NotHeld => RegistrarRefusalReason.NotFound,
            _ => throw new ArgumentOutOfRangeException(nameof(failure), failure, "Not an Internet.bs failure.")
        };
    }

    /// <summary>
    ///     A failed READ's value result: not-found is announced only when the failure IS a not-held domain --
    ///     every other failure a refusal mapped by <see cref="ReasonOf" />, never "empty".
    /// </summary>
    public static ValueResult<T, RegistrarRefusalReason> ValueFailure<T>(InternetBsFailure failure,
        RegistrarRefusalReason whenInvalid) where T : class
    {
        // NotHeld is tested before ReasonOf, so a read of an unheld domain yields a NotFound
        // result rather than a Refused result carrying NotFound.
        return failure == InternetBsFailure.NotHeld
            ? ValueResult<T, RegistrarRefusalReason>.NotFound()
            : ValueResult<T, RegistrarRefusalReason>.Refused(ReasonOf(failure, whenInvalid));
    }

    /// <summary>
    ///     A failed WRITE's port result: a not-held domain is "not found", every other failure a refusal mapped by
    ///     <see cref="ReasonOf" />.
    /// </summary>
    public static OperationResult<RegistrarRefusalReason> ActionFailure(InternetBsFailure failure,
        RegistrarRefusalReason whenInvalid)
    {
        // Writes use the same ordering as reads: an unheld domain becomes a NotFound result, not a
        // refusal.
        return failure == InternetBsFailure.NotHeld
            ? OperationResult<RegistrarRefusalReason>.NotFound()
            : OperationResult<RegistrarRefusalReason>.Refused(ReasonOf(failure, whenInvalid));
    }

    /// <summary>
    ///     A write's port result: no failure means done; any failure is judged by <see cref="ActionFailure" />.
    /// </summary>
    public static OperationResult<RegistrarRefusalReason> Changed(InternetBsFailure? failure,
        RegistrarRefusalReason whenInvalid)
    {
        // A null failure means the call succeeded. The pattern unwraps the nullable, so
        // ActionFailure receives a plain value.
        return failure is { } actual
            ? ActionFailure(actual, whenInvalid)
            : OperationResult<RegistrarRefusalReason>.Done();
    }
}
