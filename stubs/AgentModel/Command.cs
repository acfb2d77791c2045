// Part of the stand-in for the maker's agent (actor) library: request messages with reply callbacks.
namespace AgentModel;

/// <summary>
/// Base of messages that answer through callbacks. A missing callback becomes a no-op, so a
/// handler may always call <see cref="OnSuccess"/> and <see cref="OnFailure"/>.
/// </summary>
public class Command<TResult>
{
    protected Command(Func<TResult, Task> onSuccess, Func<Task>? onFailure = null)
    {
        OnSuccess = onSuccess ?? (_ => Task.CompletedTask);
        OnFailure = onFailure ?? (() => Task.CompletedTask);
    }

    public Func<TResult, Task> OnSuccess { get; }

    public Func<Task> OnFailure { get; }
}
