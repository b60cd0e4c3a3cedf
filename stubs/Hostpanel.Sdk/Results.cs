// Stands in for the panel SDK (Hostpanel.Sdk), which cannot be had here: only what the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>How a plug-in call ended.</summary>
public enum ResultOutcome
{
    Done = 1,
    AlreadyDone,
    Refused,
    NotFound,
    NotSupported,
}

/// <summary>The end of a call that answers a value.</summary>
public sealed record ValueResult<T, R>(ResultOutcome Outcome, T? Value, R? Reason)
    where R : struct, Enum
{
    public static ValueResult<T, R> Done(T value) => new(ResultOutcome.Done, value, null);

    public static ValueResult<T, R> AlreadyDone(T value) => new(ResultOutcome.AlreadyDone, value, null);

    public static ValueResult<T, R> Refused(R reason) => new(ResultOutcome.Refused, default, reason);

    public static ValueResult<T, R> NotFound() => new(ResultOutcome.NotFound, default, null);
}

/// <summary>The end of a call that changes something and answers no value.</summary>
public sealed record OperationResult<R>(ResultOutcome Outcome, R? Reason)
    where R : struct, Enum
{
    public static OperationResult<R> Done() => new(ResultOutcome.Done, null);

    public static OperationResult<R> AlreadyDone() => new(ResultOutcome.AlreadyDone, null);

    public static OperationResult<R> Refused(R reason) => new(ResultOutcome.Refused, reason);

    public static OperationResult<R> NotFound() => new(ResultOutcome.NotFound, null);

    public static OperationResult<R> NotSupported() => new(ResultOutcome.NotSupported, null);
}
