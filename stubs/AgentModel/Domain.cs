// Part of the stand-in for the maker's agent (actor) library: domain-model building blocks.

namespace AgentModel;

public abstract class Entity<TKey>
{
    public abstract TKey UniqueId { get; }
}

/// <summary>A command executed by an aggregate.</summary>
public abstract class AggregateCommand
{
}

/// <summary>An event recorded by an aggregate while it handles a command.</summary>
public abstract class DomainEvent
{
}

/// <summary>
/// An aggregate routes commands, by runtime type, to handlers its constructors register, and
/// collects the events those handlers record until a <see cref="DomainEventHandler"/> takes them.
/// </summary>
public abstract class AggregateRoot<TKey> : Entity<TKey>
{
    private readonly Dictionary<Type, Action<AggregateCommand>> _handlers = new();
    private readonly List<DomainEvent> _recordedEvents = new();

    protected void RegisterHandler<TCommand>(Action<TCommand> handler) where TCommand : AggregateCommand
    {
        ArgumentNullException.ThrowIfNull(handler);
        _handlers[typeof(TCommand)] = command => handler((TCommand)command);
    }

    protected void RecordEvent(DomainEvent @event)
    {
        ArgumentNullException.ThrowIfNull(@event);
        _recordedEvents.Add(@event);
    }

    /// <summary>Runs the handler registered for the command's type; an unknown command throws InvalidOperationException.</summary>
    public void Execute(AggregateCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);
        if (!_handlers.TryGetValue(command.GetType(), out var handler))
            throw new InvalidOperationException($"{GetType().Name} has no handler for {command.GetType().Name}.");
        handler(command);
    }

    /// <summary>Returns the recorded events in order and forgets them.</summary>
    internal IReadOnlyList<DomainEvent> TakeRecordedEvents()
    {
        var events = _recordedEvents.ToArray();
        _recordedEvents.Clear();
        return events;
    }
}

/// <summary>
/// Equal when of the same runtime type and the equality attributes are equal in order (nulls
/// allowed).
/// </summary>
public abstract class ValueObject<T> : IEquatable<T> where T : ValueObject<T>
{
    protected abstract IEnumerable<object?> GetEqualityAttributes();

    public bool Equals(T? other) =>
        other is not null
        && (ReferenceEquals(this, other)
            || (other.GetType() == GetType() && GetEqualityAttributes().SequenceEqual(other.GetEqualityAttributes())));

    public override bool Equals(object? obj) => obj is T other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(GetType());
        foreach (var attribute in GetEqualityAttributes())
            hash.Add(attribute);
        return hash.ToHashCode();
    }

    public static bool operator ==(ValueObject<T>? left, ValueObject<T>? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(ValueObject<T>? left, ValueObject<T>? right) => !(left == right);
}

public interface ISpecification<in T>
{
    bool IsSatisfied(T candidate);
}

/// <summary>Delivers an aggregate's recorded events of one type to one handler.</summary>
public sealed class DomainEventHandler
{
    private readonly Type _eventType;
    private readonly Func<DomainEvent, Task> _handler;

    internal DomainEventHandler(Type eventType, Func<DomainEvent, Task> handler)
    {
        _eventType = eventType;
        _handler = handler;
    }

    /// <summary>
    /// Takes every event the aggregate recorded, in order, and awaits the handler for each one of
    /// the handled type; events of other types are dropped.
    /// </summary>
    public async Task SendAllRecordedEvents<TKey>(AggregateRoot<TKey> aggregate)
    {
        ArgumentNullException.ThrowIfNull(aggregate);
        foreach (var @event in aggregate.TakeRecordedEvents())
        {
            if (_eventType.IsInstanceOfType(@event))
                await _handler(@event);
        }
    }
}

/// <summary>Makes domain-event handlers to pass along with repository updates.</summary>
public interface IDomainHandlers
{
    /// <summary>
    /// A handler that the repository runs for the events of one update, after the updated
    /// aggregate has been stored.
    /// </summary>
    DomainEventHandler RegisterTransactionalHandler<TEvent>(Func<TEvent, Task> handler) where TEvent : DomainEvent;
}

/// <summary>The <see cref="IDomainHandlers"/> the host binds (one instance is enough).</summary>
public sealed class DomainHandlers : IDomainHandlers
{
    public DomainEventHandler RegisterTransactionalHandler<TEvent>(Func<TEvent, Task> handler) where TEvent : DomainEvent
    {
        ArgumentNullException.ThrowIfNull(handler);
        return new DomainEventHandler(typeof(TEvent), @event => handler((TEvent)@event));
    }
}
