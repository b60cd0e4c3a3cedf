namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;

using Renrelia.Hostpanel.Plugins.InternetBs.Domain.Enums;

/// <summary>
/// What Internet.bs had to say about a call that changes nothing but a value it returns.
/// </summary>
/// <param name="Failure">Why the call was refused, or `null` when it was accepted.</param>
internal sealed record InternetBsReply(InternetBsFailure? Failure)
{
    /// <summary>
    /// A call that was accepted, for the reads that carried nothing back.
    /// </summary>
    public static InternetBsReply Accepted { get; } = new((InternetBsFailure?)null);

    /// <summary>
    /// A refused call.
    /// </summary>
    /// <param name="failure">Why Internet.bs refused it.</param>
    /// <returns>The reply.</returns>
    public static InternetBsReply Refused(InternetBsFailure failure) => new(failure);
}

/// <summary>
/// What Internet.bs had to say about an enquiry, which is either an answer or a refusal rather than
/// anything half-read in between.
/// </summary>
/// <typeparam name="T">What an accepted enquiry answers with.</typeparam>
internal sealed class InternetBsReply<T>
    where T : class
{
    /// <summary>
    /// A value is stored only through Answered and a failure only through Refused. Value throws
    /// exactly when nothing was stored.
    /// </summary>
    private readonly T? _value;

    /// <summary>
    /// This constructor is private, so Answered and Refused are the only ways to build a reply.
    /// That keeps a reply from being both answered and refused.
    /// </summary>
    private InternetBsReply(T? value, InternetBsFailure? failure)
    {
        _value = value;
        Failure = failure;
    }

    /// <summary>
    /// Why the call was refused, or `null` when <see cref="Value"/> is there.
    /// </summary>
    public InternetBsFailure? Failure { get; }

    /// <summary>
    /// The answer.
    /// </summary>
    /// <exception cref="InvalidOperationException">The call was refused.</exception>
    public T Value => _value ?? throw new InvalidOperationException("The call was refused, so there is no value.");

    /// <summary>
    /// An accepted enquiry.
    /// </summary>
    /// <param name="value">The answer.</param>
    /// <returns>The reply.</returns>
    public static InternetBsReply<T> Answered(T value) => new(value, null);

    /// <summary>
    /// A refused enquiry.
    /// </summary>
    /// <param name="failure">Why Internet.bs refused it.</param>
    /// <returns>The reply.</returns>
    public static InternetBsReply<T> Refused(InternetBsFailure failure) => new(null, failure);
}
