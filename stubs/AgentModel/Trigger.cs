// Part of the stand-in for the maker's agent (actor) library: a thread-safe count-down latch.
namespace AgentModel;

/// <summary>
/// Runs <c>onCompleted</c> once, when the <c>count</c>-th <see cref="Signal"/> arrives, or
/// <c>onError</c> once on the first <see cref="SignalError"/>; whichever comes first ends the
/// trigger and later signals do nothing. A trigger created with count 0 completes at once.
/// </summary>
public sealed class Trigger
{
    private readonly Func<Task> _onCompleted;
    private readonly Func<Task>? _onError;
    private int _remaining;
    private int _finished;

    private Trigger(int count, Func<Task> onCompleted, Func<Task>? onError)
    {
        _remaining = count;
        _onCompleted = onCompleted;
        _onError = onError;
    }

    public static Trigger CreateByCount(int count, Func<Task> onCompleted, Func<Task>? onError = null)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        ArgumentNullException.ThrowIfNull(onCompleted);
        var trigger = new Trigger(count, onCompleted, onError);
        if (count == 0 && trigger.TryFinish())
            Mailbox.Forget(onCompleted);
        return trigger;
    }

    public Task Signal()
    {
        if (Volatile.Read(ref _finished) != 0)
            return Task.CompletedTask;
        return Interlocked.Decrement(ref _remaining) == 0 && TryFinish()
            ? _onCompleted()
            : Task.CompletedTask;
    }

    public Task SignalError() =>
        TryFinish() && _onError is not null ? _onError() : Task.CompletedTask;

    private bool TryFinish() => Interlocked.CompareExchange(ref _finished, 1, 0) == 0;
}
