// Stand-in for the host editor's message system: one-shot reply channels back to a command's sender.
namespace EditorModule.MessageSystem;

/// <summary>Reply channel of a command; every channel accepts an error result.</summary>
public interface IMessageChannel
{
    ValueTask Send(ErrorResult error);
}

/// <summary>Reply channel that also accepts the command's success result.</summary>
public interface IMessageChannel<in TResult> : IMessageChannel where TResult : SuccessfulResult
{
    ValueTask Send(TResult result);
}

/// <summary>
/// Channel the host hands out with a command: it takes exactly one result, success or error,
/// and completes <see cref="Reply"/> with it. A second send throws InvalidOperationException.
/// </summary>
public sealed class ReplyChannel<TResult> : IMessageChannel<TResult> where TResult : SuccessfulResult
{
    private readonly TaskCompletionSource<CommandResult> _reply = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<CommandResult> Reply => _reply.Task;

    public ValueTask Send(TResult result) => Complete(result);

    public ValueTask Send(ErrorResult error) => Complete(error);

    private ValueTask Complete(CommandResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        if (!_reply.TrySetResult(result))
            throw new InvalidOperationException($"The channel already holds a reply ({_reply.Task.Result.GetType().Name}).");
        return ValueTask.CompletedTask;
    }
}
