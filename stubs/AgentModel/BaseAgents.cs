// Part of the stand-in for the maker's agent (actor) library: agent base classes for services.
using AgentModel.Contract;

namespace AgentModel;

/// <summary>An agent whose subclass registers tell handlers; messages are handled one at a time.</summary>
public abstract class BaseAgent : IAgent
{
    private protected readonly AgentCore Core;

    protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent, TaskScheduler? scheduler = null)
    {
        Core = new AgentCore(Agent.NameFromTypeOf(GetType()), errorHandler, logAgent, scheduler);
    }

    /// <summary>This agent, for use as a reply address.</summary>
    protected IAgent Self => this;

    public string Name => Core.Name;

    protected void RegisterHandler<T>(Func<T, Task> handler) => Core.AddTell(handler);

    protected void RegisterHandler<T>(Action<T> handler) => Core.AddTell(handler);

    public Task Send(object message) => Core.Send(message);

    public StopWaiting Stop() => Core.Stop();
}

/// <summary>An untyped agent with tell and ask handlers (separate tables: one type may have both).</summary>
public abstract class BaseReplyAgent : BaseAgent, IReplyAgent
{
    protected BaseReplyAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent, TaskScheduler? scheduler = null)
        : base(errorHandler, logAgent, scheduler)
    {
    }

    protected void RegisterAskHandler<TMessage, TReply>(Func<TMessage, TReply> handler) => Core.AddAsk(handler);

    protected void RegisterAskHandler<TMessage, TReply>(Func<TMessage, Task<TReply>> handler) => Core.AddAsk(handler);

    public Task<TReply> Ask<TReply>(object message) => Core.Ask<TReply>(message);
}

/// <summary>A typed agent with tell and ask handlers.</summary>
public abstract class BaseReplyAgent<T> : IReplyAgent<T>
{
    private readonly AgentCore _core;

    protected BaseReplyAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent, TaskScheduler? scheduler = null)
    {
        _core = new AgentCore(Agent.NameFromTypeOf(GetType()), errorHandler, logAgent, scheduler);
    }

    public string Name => _core.Name;

    protected void RegisterHandler<TMessage>(Func<TMessage, Task> handler) => _core.AddTell(handler);

    protected void RegisterHandler<TMessage>(Action<TMessage> handler) => _core.AddTell(handler);

    protected void RegisterAskHandler<TMessage, TReply>(Func<TMessage, TReply> handler) => _core.AddAsk(handler);

    protected void RegisterAskHandler<TMessage, TReply>(Func<TMessage, Task<TReply>> handler) => _core.AddAsk(handler);

    public Task Send(T message) => _core.Send(message!);

    public Task<TReply> Ask<TReply>(T message) => _core.Ask<TReply>(message!);

    public StopWaiting Stop() => _core.Stop();
}

/// <summary>A repository agent for one aggregate type; <typeparamref name="TAggregate"/> only tells bindings apart.</summary>
public interface IRepositoryAgent<TAggregate> : IReplyAgent
{
}
