// Part of the stand-in for the maker's agent (actor) library: the event store's messages.
namespace AgentModel.Messages.EventStore;

public sealed class CreateEventStream
{
    public CreateEventStream(string streamName)
    {
        ArgumentException.ThrowIfNullOrEmpty(streamName);
        StreamName = streamName;
    }

    public string StreamName { get; }
}

public sealed class AppendSnapshotToStream
{
    public AppendSnapshotToStream(string streamName, object snapshot)
    {
        ArgumentException.ThrowIfNullOrEmpty(streamName);
        ArgumentNullException.ThrowIfNull(snapshot);
        StreamName = streamName;
        Snapshot = snapshot;
    }

    public string StreamName { get; }
    public object Snapshot { get; }
}

public sealed class RemoveEventStream
{
    public RemoveEventStream(string streamName)
    {
        ArgumentException.ThrowIfNullOrEmpty(streamName);
        StreamName = streamName;
    }

    public string StreamName { get; }
}

/// <summary>Ask: answers the last snapshot appended to the stream, or null.</summary>
public sealed class GetLatestSnapshot
{
    public GetLatestSnapshot(string streamName)
    {
        ArgumentException.ThrowIfNullOrEmpty(streamName);
        StreamName = streamName;
    }

    public string StreamName { get; }
}
