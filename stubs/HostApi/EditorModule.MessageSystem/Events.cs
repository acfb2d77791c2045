// Stand-in for the host editor's message system: the channel through which a plug-in publishes events.
using EditorModule.Messages.Events;

namespace EditorModule.MessageSystem;

public interface IEventHandler
{
    Task Send(Event @event);
}

/// <summary>Host-side event handler that hands every published event to a delegate of the host.</summary>
public sealed class EventPublisher(Func<Event, Task> deliver) : IEventHandler
{
    private readonly Func<Event, Task> _deliver = deliver ?? throw new ArgumentNullException(nameof(deliver));

    public Task Send(Event @event)
    {
        ArgumentNullException.ThrowIfNull(@event);
        return _deliver(@event);
    }
}
