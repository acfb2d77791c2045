// Part of the stand-in for the maker's agent (actor) library: the mailbox loop and handler tables
// shared by every agent kind.
using System.Threading.Channels;
using AgentModel.Contract;

namespace AgentModel;

/// <summary>
/// A FIFO queue of work items consumed by one loop, one item at a time; the loop awaits each item
/// before taking the next. Posting never runs an item on the caller's thread. Exceptions thrown by
/// an item go to the error callback and the loop goes on.
/// </summary>
internal sealed class Mailbox
{
    private readonly Channel<Func<Task>> _queue =
        Channel.CreateUnbounded<Func<Task>>(new UnboundedChannelOptions { SingleReader = true });
    private readonly TaskCompletionSource _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly Func<Exception, Task> _onError;

    public Mailbox(string name, Func<Exception, Task> onError, TaskScheduler? scheduler)
    {
        Name = name;
        _onError = onError;
        // On a UI scheduler the loop, and the continuations of the handlers it awaits, stay on the
        // UI thread.
        Task.Factory.StartNew(RunAsync, CancellationToken.None, TaskCreationOptions.DenyChildAttach,
            scheduler ?? TaskScheduler.Default).Unwrap();
    }

    public string Name { get; }

    public bool TryPost(Func<Task> work) => _queue.Writer.TryWrite(work);

    public Task Post(Func<Task> work) =>
        TryPost(work)
            ? Task.CompletedTask
            : Task.FromException(new InvalidOperationException($"Agent '{Name}' has been stopped."));

    public StopWaiting Stop()
    {
        _queue.Writer.TryComplete();
        return new StopWaiting(_ended.Task);
    }

    public Task ReportAsync(Exception exception) => Safe(() => _onError(exception));

    private async Task RunAsync()
    {
        var reader = _queue.Reader;
        while (await reader.WaitToReadAsync())
        {
            while (reader.TryRead(out var work))
            {
                try
                {
                    await work();
                }
                catch (Exception ex)
                {
                    await ReportAsync(ex);
                }
            }
        }
        _ended.TrySetResult();
    }

    /// <summary>Runs a callback whose own failure has nowhere else to go.</summary>
    internal static async Task Safe(Func<Task> action)
    {
        try { await action(); }
        catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex); }
    }

    /// <summary>Starts a task and forgets it, observing any failure.</summary>
    internal static void Forget(Func<Task>? action)
    {
        if (action is not null)
            _ = Safe(action);
    }
}

/// <summary>
/// Message type to handler. A message goes to the handler registered for its exact runtime type,
/// otherwise to the first registered type it can be assigned to.
/// </summary>
internal sealed class HandlerTable<TResult>
{
    private readonly object _gate = new();
    private readonly Dictionary<Type, Func<object, TResult>> _handlers = new();
    private readonly List<Type> _order = new();

    public void Add(Type type, Func<object, TResult> handler)
    {
        lock (_gate)
        {
            if (!_handlers.ContainsKey(type))
                _order.Add(type);
            _handlers[type] = handler;
        }
    }

    public bool TryFind(object message, out Func<object, TResult> handler)
    {
        lock (_gate)
        {
            if (_handlers.TryGetValue(message.GetType(), out handler!))
                return true;
            foreach (var type in _order)
            {
                if (type.IsInstanceOfType(message))
                {
                    handler = _handlers[type];
                    return true;
                }
            }
        }
        handler = null!;
        return false;
    }
}

/// <summary>The engine behind the agent base classes: one mailbox with a tell table and an ask table.</summary>
internal sealed class AgentCore
{
    private readonly Mailbox _mailbox;
    private readonly HandlerTable<Task> _tells = new();
    private readonly HandlerTable<Task<object?>> _asks = new();

    public AgentCore(string name, IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent, TaskScheduler? scheduler)
    {
        ArgumentNullException.ThrowIfNull(errorHandler);
        LogAgent = logAgent;
        _mailbox = new Mailbox(name, errorHandler.Send, scheduler);
    }

    public string Name => _mailbox.Name;
    public IAgent<LogMessage>? LogAgent { get; }

    public void AddTell<T>(Func<T, Task> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _tells.Add(typeof(T), m => handler((T)m));
    }

    public void AddTell<T>(Action<T> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _tells.Add(typeof(T), m => { handler((T)m); return Task.CompletedTask; });
    }

    public void AddAsk<TMessage, TReply>(Func<TMessage, TReply> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _asks.Add(typeof(TMessage), m => Task.FromResult<object?>(handler((TMessage)m)));
    }

    public void AddAsk<TMessage, TReply>(Func<TMessage, Task<TReply>> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _asks.Add(typeof(TMessage), async m => await handler((TMessage)m));
    }

    public Task Send(object message)
    {
        if (message is null)
            return Task.FromException(new ArgumentNullException(nameof(message)));
        return _mailbox.Post(() => _tells.TryFind(message, out var handler)
            ? handler(message)
            : throw new InvalidOperationException($"Agent '{Name}' has no handler for {message.GetType().FullName}."));
    }

    /// <summary>
    /// The answer is cast to the caller's type (null stays null). A failing ask handler, a missing
    /// one or a failed cast faults the returned task instead of going to the error handler.
    /// </summary>
    public Task<TReply> Ask<TReply>(object message)
    {
        if (message is null)
            return Task.FromException<TReply>(new ArgumentNullException(nameof(message)));
        var reply = new TaskCompletionSource<TReply>(TaskCreationOptions.RunContinuationsAsynchronously);
        var posted = _mailbox.TryPost(async () =>
        {
            try
            {
                if (!_asks.TryFind(message, out var handler))
                    throw new InvalidOperationException($"Agent '{Name}' has no ask handler for {message.GetType().FullName}.");
                var answer = await handler(message);
                reply.SetResult(answer is null ? default! : (TReply)answer);
            }
            catch (Exception ex)
            {
                reply.SetException(ex);
            }
        });
        if (!posted)
            reply.SetException(new InvalidOperationException($"Agent '{Name}' has been stopped."));
        return reply.Task;
    }

    /// <summary>Queues internal work (saga control) behind the messages already queued.</summary>
    public Task Post(Func<Task> work) => _mailbox.Post(work);

    public bool TryPost(Func<Task> work) => _mailbox.TryPost(work);

    public Task ReportAsync(Exception exception) => _mailbox.ReportAsync(exception);

    public void Log(string text)
    {
        var logAgent = LogAgent;
        if (logAgent is not null)
            Mailbox.Forget(() => logAgent.Send(new LogMessage(Name, text)));
    }

    public StopWaiting Stop() => _mailbox.Stop();
}
