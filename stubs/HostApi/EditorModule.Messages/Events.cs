// Stand-in for the host editor's message data: events a plug-in publishes to the host.
using UniformResourceName;

namespace EditorModule.Messages.Events;

public abstract class Event
{
    /// <summary>The publishing plug-in; settable after construction.</summary>
    public Urn? SenderPluginUrn { get; set; }
}

/// <summary>The component now has user errors.</summary>
public sealed class ComponentErrorDetectedEvent : Event
{
    public required Guid ComponentUId { get; init; }
}

/// <summary>The component no longer has user errors.</summary>
public sealed class ComponentErrorFixedEvent : Event
{
    public required Guid ComponentUId { get; init; }
}
