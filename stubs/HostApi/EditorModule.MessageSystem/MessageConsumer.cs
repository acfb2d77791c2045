// Stand-in for the host editor's message system: the base class through which a plug-in receives commands.
using UniformResourceName;

namespace EditorModule.MessageSystem;

/// <summary>
/// A plug-in registers one handler per command type; the host delivers commands through
/// <see cref="Consume"/>. A command goes to the handler of its own type or, failing that, of its
/// nearest registered base type. Exceptions from a handler go to the error handler.
/// </summary>
public abstract class MessageConsumer
{
    private readonly Func<Exception, Task> _errorHandler;
    private readonly Dictionary<Type, Func<Command, Task>> _handlers = new();

    protected MessageConsumer(Func<Exception, Task> errorHandler) =>
        _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));

    /// <summary>Address of the plug-in; the host routes commands addressed to it here.</summary>
    public abstract Urn PluginUrn { get; }

    protected void RegisterCommandHandler<TCommand>(Func<TCommand, Task> handler) where TCommand : Command
    {
        ArgumentNullException.ThrowIfNull(handler);
        lock (_handlers)
        {
            if (!_handlers.TryAdd(typeof(TCommand), command => handler((TCommand)command)))
                throw new InvalidOperationException($"A handler for {typeof(TCommand).Name} is already registered.");
        }
    }

    /// <summary>
    /// Runs the handler for the command and completes when it has. A command with no handler is
    /// the host's mistake and faults the returned task with InvalidOperationException.
    /// </summary>
    public async Task Consume(Command command)
    {
        ArgumentNullException.ThrowIfNull(command);
        var handler = FindHandler(command.GetType())
            ?? throw new InvalidOperationException($"{GetType().Name} has no handler for {command.GetType().Name}.");

        try
        {
            await handler(command);
        }
        catch (Exception ex)
        {
            await _errorHandler(ex);
        }
    }

    private Func<Command, Task>? FindHandler(Type? type)
    {
        lock (_handlers)
        {
            for (; type is not null; type = type.BaseType)
                if (_handlers.TryGetValue(type, out var handler))
                    return handler;
            return null;
        }
    }
}
