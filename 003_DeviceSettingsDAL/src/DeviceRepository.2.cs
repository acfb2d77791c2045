/*
 * Keeps an in-memory store of device snapshots keyed by unique id and serves it through registered
 * message handlers that create a device, load or update one by project component UId, and reset
 * the store. Creating a device also opens an event stream named after its id and appends its first
 * snapshot. Updates only replace the cached snapshot and forward recorded events to an optional
 * handler. Reset removes every stream and then tells the serializer agent to drop its
 * saved-parameter cache.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;
using FunctionalProgramming;

namespace DeviceSettings.DAL;

internal sealed class DeviceRepository : RepositoryAgent<Device, Guid>
{
    private readonly IAgent<ISerializerMessage> _serializer;
    private readonly IEventStore _eventStore;
    /// <summary>
    /// Holds snapshots rather than live Device objects; each load or update builds a fresh Device
    /// from a snapshot, so changes reach the store only when a new snapshot is written back.
    /// </summary>
    private readonly Dictionary<Guid, DeviceSnapshot> _devices = new();

    public DeviceRepository(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IAgent<ISerializerMessage> serializer,
        IEventStore eventStore)
        : base(errorHandler, logAgent)
    {
        _serializer = serializer;
        _eventStore = eventStore;
        RegisterAskHandler<LoadDeviceByComponentUId, Device>(Handle);
        RegisterHandler<UpdateDeviceByComponentUId>(Handle);
        RegisterHandler<CreateDevice>(Handle);
        RegisterHandler<ResetRepository>(Handle);
    }

    private async Task Handle(CreateDevice c)
    {
        // A second CreateDevice with the same unique id throws instead of overwriting, and it does
        // so before any stream is created.
        if (_devices.ContainsKey(c.Aggregate.UniqueId))
        {
            throw new InvalidOperationException();
        }

        _devices[c.Aggregate.UniqueId] = c.Aggregate.CreateSnapshot();
        await _eventStore.Send(new CreateEventStream(StreamNameFrom(c.Aggregate.UniqueId)));
        await _eventStore.Send(new AppendSnapshotToStream(StreamNameFrom(c.Aggregate.UniqueId),
                                                          c.Aggregate.CreateSnapshot()));

        if (c.Handler is not null)
        {
            await c.Handler.SendAllRecordedEvents<Guid>(c.Aggregate);
        }
    }

    private async Task Handle(UpdateDeviceByComponentUId c)
    {
        // SingleOrDefault throws if two snapshots share the component UId, so each component UId
        // must belong to at most one device.
        var maybeSnapshot = _devices.Values.SingleOrDefault(snapshot => snapshot.ProjectComponentUId == c.ComponentUId);
        var maybeDevice = maybeSnapshot is null ? null : new Device(maybeSnapshot);
        // The update callback runs even when nothing matched, and then it receives null; only a
        // non-null device is written back.
        await c.Update(maybeDevice);

        if (maybeDevice is null)
        {
            return;
        }

        var maybeChangedSnapshot = maybeDevice.CreateSnapshot();
        _devices[maybeDevice.UniqueId] = maybeChangedSnapshot;

        if (c.Handler is not null)
        {
            await c.Handler.SendAllRecordedEvents<Guid>(maybeDevice);
        }
    }

    private Device? Handle(LoadDeviceByComponentUId c)
    {
        var maybeSnapshot = _devices.Values.SingleOrDefault(item => item.ProjectComponentUId == c.ComponentUId);

        if (maybeSnapshot is null)
        {
            return null;
        }

        return new Device(maybeSnapshot);
    }

    private async Task Handle(ResetRepository c)
    {
        foreach (var deviceUId in _devices.Keys)
        {
            _devices.Remove(deviceUId);
            await _eventStore.Send(new RemoveEventStream(StreamNameFrom(deviceUId)));
        }

        // This runs after every stream has been removed, so the serializer's saved-parameter cache
        // is emptied along with the devices.
        await _serializer.Send(new ResetSerializer());

        await c.OnReset
               .Tap(func => func())
               .Ignore();
    }

    private static string StreamNameFrom(Guid id) => id.ToString();
}
