// Part of the stand-in for the maker's agent (actor) library: the agent contracts.

namespace AgentModel.Contract;

/// <summary>An untyped agent: a mailbox that handles one message at a time.</summary>
public interface IAgent
{
    /// <summary>Queues the message; the task completes when it is queued, not when it is handled.</summary>
    Task Send(object message);
    StopWaiting Stop();
    string Name { get; }
}

/// <summary>An agent that accepts messages of type <typeparamref name="T"/>.</summary>
public interface IAgent<in T>
{
    /// <summary>Queues the message; the task completes when it is queued, not when it is handled.</summary>
    Task Send(T message);
    StopWaiting Stop();
    string Name { get; }
}

/// <summary>An untyped agent that also answers requests.</summary>
public interface IReplyAgent : IAgent
{
    /// <summary>Queues the request; the task completes with the ask handler's answer cast to <typeparamref name="TReply"/>.</summary>
    Task<TReply> Ask<TReply>(object message);
}

/// <summary>A typed agent that also answers requests.</summary>
public interface IReplyAgent<in T> : IAgent<T>
{
    Task<TReply> Ask<TReply>(T message);
}

/// <summary>An agent that can be fed from synchronous code.</summary>
public interface ISyncAgent
{
    /// <summary>Queues the message and returns at once.</summary>
    void Post(object message);
}

/// <summary>Returned by Stop: completes when the agent has handled every queued message and ended.</summary>
public sealed class StopWaiting
{
    internal StopWaiting(Task completion) => Completion = completion;

    public Task Completion { get; }
}

/// <summary>A diagnostic line sent to a log agent.</summary>
public sealed class LogMessage
{
    public LogMessage(string source, string text)
    {
        Source = source;
        Text = text;
    }

    public string Source { get; }
    public string Text { get; }
}
