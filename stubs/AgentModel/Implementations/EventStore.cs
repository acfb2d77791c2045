// Part of the stand-in for the maker's agent (actor) library: the event store contract and an
// in-memory implementation.
using AgentModel.Contract;
using AgentModel.Messages.EventStore;

namespace AgentModel.Implementations;

/// <summary>
/// Named streams of snapshots. Tell: <see cref="CreateEventStream"/>, <see cref="AppendSnapshotToStream"/>,
/// <see cref="RemoveEventStream"/>. Ask: <see cref="GetLatestSnapshot"/> answers the last snapshot
/// appended to the stream, or null.
/// </summary>
public interface IEventStore : IReplyAgent
{
}

/// <summary>
/// In-memory <see cref="IEventStore"/>, keyed by stream name (ordinal). Creating an existing
/// stream keeps it, appending to a missing stream creates it, removing a missing stream does
/// nothing, and asking a missing or empty stream answers null. Bind it as a singleton.
/// </summary>
public sealed class InMemoryEventStore : BaseReplyAgent, IEventStore
{
    private readonly Dictionary<string, List<object>> _streams = new(StringComparer.Ordinal);

    public InMemoryEventStore(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null)
        : base(errorHandler, logAgent)
    {
        RegisterHandler<CreateEventStream>(Handle);
        RegisterHandler<AppendSnapshotToStream>(Handle);
        RegisterHandler<RemoveEventStream>(Handle);
        RegisterAskHandler<GetLatestSnapshot, object?>(Handle);
    }

    private void Handle(CreateEventStream c)
    {
        if (!_streams.ContainsKey(c.StreamName))
            _streams[c.StreamName] = new List<object>();
    }

    private void Handle(AppendSnapshotToStream c)
    {
        if (!_streams.TryGetValue(c.StreamName, out var stream))
            _streams[c.StreamName] = stream = new List<object>();
        stream.Add(c.Snapshot);
    }

    private void Handle(RemoveEventStream c) => _streams.Remove(c.StreamName);

    private object? Handle(GetLatestSnapshot c) =>
        _streams.TryGetValue(c.StreamName, out var stream) && stream.Count > 0 ? stream[^1] : null;
}
