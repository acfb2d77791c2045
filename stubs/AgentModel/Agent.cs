// Part of the stand-in for the maker's agent (actor) library: agents built from delegates.
using AgentModel.Contract;

namespace AgentModel;

/// <summary>Starts agents whose handler is a delegate (typically <see cref="MessageRegistrator.Handle"/>).</summary>
public static class Agent
{
    public static string NameFromType<T>() => NameFromTypeOf(typeof(T));

    internal static string NameFromTypeOf(Type type) => type.FullName ?? type.Name;

    public static string NameAsChild<T>(string childName) => $"{NameFromType<T>()}/{childName}";

    /// <summary>
    /// Starts a typed agent. Handler failures go to <paramref name="errorHandler"/>. With
    /// <paramref name="traceMessages"/> every message is announced to <paramref name="messageSink"/>
    /// before it is handled. With a <paramref name="scheduler"/> the loop runs on it (e.g. the UI thread).
    /// </summary>
    public static IAgent<T> Start<T>(string name, Func<T, Task> handler, Func<Exception, Task> errorHandler,
        Func<LogMessage, Task>? messageSink = null, TaskScheduler? scheduler = null, bool traceMessages = false)
        => new DelegateAgent<T>(name, handler, errorHandler, messageSink, scheduler, traceMessages);

    /// <summary>Starts an untyped agent; see <see cref="Start{T}"/>.</summary>
    public static IAgent Start(string name, Func<object, Task> handler, Func<Exception, Task> errorHandler,
        Func<LogMessage, Task>? messageSink = null, TaskScheduler? scheduler = null)
        => new DelegateAgent<object>(name, handler, errorHandler, messageSink, scheduler, false);

    /// <summary>Starts an agent fed by the synchronous <see cref="ISyncAgent.Post"/>.</summary>
    public static ISyncAgent StartSync(string name, Func<object, Task> handler, Func<Exception, Task> errorHandler)
        => new SyncAgent(name, handler, errorHandler);

    private sealed class DelegateAgent<T> : IAgent<T>, IAgent
    {
        private readonly Mailbox _mailbox;
        private readonly Func<T, Task> _handler;
        private readonly Func<LogMessage, Task>? _messageSink;
        private readonly bool _trace;

        public DelegateAgent(string name, Func<T, Task> handler, Func<Exception, Task> errorHandler,
            Func<LogMessage, Task>? messageSink, TaskScheduler? scheduler, bool trace)
        {
            ArgumentNullException.ThrowIfNull(handler);
            ArgumentNullException.ThrowIfNull(errorHandler);
            _handler = handler;
            _messageSink = messageSink;
            _trace = trace && messageSink is not null;
            _mailbox = new Mailbox(name, errorHandler, scheduler);
        }

        public string Name => _mailbox.Name;

        public Task Send(T message)
        {
            if (message is null)
                return Task.FromException(new ArgumentNullException(nameof(message)));
            return _mailbox.Post(() =>
            {
                if (_trace)
                    Mailbox.Forget(() => _messageSink!(new LogMessage(Name, $"handling {message.GetType().Name}")));
                return _handler(message);
            });
        }

        Task IAgent.Send(object message) => message is T typed
            ? Send(typed)
            : Task.FromException(new ArgumentException($"Agent '{Name}' accepts only {typeof(T).Name}.", nameof(message)));

        public StopWaiting Stop() => _mailbox.Stop();
    }

    private sealed class SyncAgent(string name, Func<object, Task> handler, Func<Exception, Task> errorHandler) : ISyncAgent
    {
        private readonly Mailbox _mailbox = new(name, errorHandler, null);

        public void Post(object message)
        {
            ArgumentNullException.ThrowIfNull(message);
            _mailbox.TryPost(() => handler(message));
        }
    }
}

/// <summary>A message-type to handler table whose <see cref="Handle"/> serves as an agent's handler.</summary>
public sealed class MessageRegistrator
{
    private readonly HandlerTable<Task> _handlers = new();

    public MessageRegistrator(string name) => Name = name;

    public string Name { get; }

    public void RegisterHandler<T>(Action<T> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _handlers.Add(typeof(T), m => { handler((T)m); return Task.CompletedTask; });
    }

    public void RegisterHandler<T>(Func<T, Task> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _handlers.Add(typeof(T), m => handler((T)m));
    }

    /// <summary>Dispatches by the message's runtime type; an unregistered type throws InvalidOperationException.</summary>
    public Task Handle(object message)
    {
        ArgumentNullException.ThrowIfNull(message);
        return _handlers.TryFind(message, out var handler)
            ? handler(message)
            : throw new InvalidOperationException($"'{Name}' has no handler for {message.GetType().FullName}.");
    }
}
