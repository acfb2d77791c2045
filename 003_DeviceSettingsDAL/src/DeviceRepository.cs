/*
 * Holds device snapshots in a dictionary keyed by unique id and answers the messages it registers
 * with its agent base. Creating a device stores its snapshot and opens an event stream for it.
 * Lookups and updates find a snapshot by component id and rebuild a Device from it. Recorded
 * events are published only after the snapshot has been stored.
 */
using System.Threading.Tasks;

using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;

using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Messages.Repositories;
using DeviceSettings.Application.Messages.Serializer;

using FunctionalProgramming;
using static FunctionalProgramming.Prelude;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.ResultExtensions;
using static FunctionalProgramming.FListExtensions;
using static DeviceSettings.Application.Domain.Device.Device;

using static FunctionalProgramming.TaskEx;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceSettings.DAL;

internal sealed class DeviceRepository : RepositoryAgent<Device, Guid>
{
	private readonly IAgent<ISerializerMessage> _serializer;
	private readonly IEventStore _eventStore;
	private readonly IAgent<Exception> _errorHandler;

	/// <summary>
	/// Keyed by UniqueId, but lookups scan every value for a matching ProjectComponentUId.
	/// </summary>
	private readonly Dictionary<Guid, DeviceSnapshot> _devices = new();

	public DeviceRepository(
		IAgent<Exception> errorHandler,
		IAgent<LogMessage> logAgent,
		IAgent<ISerializerMessage> serializer,
		IEventStore eventStore)
		: base(errorHandler, logAgent)
	{
		_errorHandler = errorHandler;
		_serializer = serializer;
		_eventStore = eventStore;

		RegisterAskHandler<LoadDeviceByComponentUId, Device?>(Handle);
		RegisterAskHandler<LoadDeviceComponentUIds, FList<Guid>>(Handle);
		RegisterHandler<UpdateDeviceByComponentUId>(Handle);
		RegisterHandler<CreateDevice>(Handle);
		RegisterHandler<ResetRepository>(Handle);
	}

	private async Task Handle(CreateDevice c)
	{
		// Creating a second device with the same unique id throws before anything is stored or
		// sent.
		if (_devices.ContainsKey(c.Aggregate.UniqueId))
			throw new InvalidOperationException();
		_devices[c.Aggregate.UniqueId] = c.Aggregate.CreateSnapshot();
		// The stream is created before the snapshot is appended to it.
		await _eventStore.Send(new CreateEventStream(StreamNameFrom(c.Aggregate.UniqueId)));
		await _eventStore.Send(new AppendSnapshotToStream(StreamNameFrom(c.Aggregate.UniqueId), c.Aggregate.CreateSnapshot()));

		// Process events after the entity is saved
		if (c.Handler is not null)
			await c.Handler.SendAllRecordedEvents(c.Aggregate);
	}

	/// <summary>
	/// c.Update runs inside TryCatch and is called with null when no device matches. On success,
	/// the new snapshot replaces the stored one, recorded events go to the handler, and OnSuccess
	/// runs. On failure, OnFailure gets the exception, or the error handler gets it when there is
	/// no OnFailure.
	/// </summary>
	private Task Handle(UpdateDeviceByComponentUId c) =>
		Task.CompletedTask
		.Then(() => _devices.Values.SingleOrDefault(snapshot => snapshot.ProjectComponentUId == c.ComponentUId))
		.Then(snapshot =>
		{
			if (snapshot is null)
				return null;

			return new Device(snapshot);
		})
		.Then(async deviceAggregate => await TryCatch(() => c.Update(deviceAggregate))
			.Tap(_ => deviceAggregate
				.AsOption()
				.Tap(device => _devices[device.UniqueId] = device.CreateSnapshot())
				.Tap(async device => await c.Handler.AsOption().Tap(async handler
					=> await handler.SendAllRecordedEvents(device))))
			.Tap(async _ => await c.OnSuccess.AsOption().Tap(async func => await func()))
			.OnFailure(async ex => await c.OnFailure.AsOption()
									.IfNone(() => _errorHandler.Send(ex))
									.Tap(async func => await func(ex))));

	private Device? Handle(LoadDeviceByComponentUId c)
	{
		// SingleOrDefault throws when two snapshots share a component id.
		var snapshot = _devices.Values.SingleOrDefault(item => item.ProjectComponentUId == c.ComponentUId);
		if (snapshot == null)
			return null;
		return new Device(snapshot);
	}

	private async Task Handle(ResetRepository c)
	{
		// Each record's stream is removed with it, before the serializer is reset and OnReset
		// runs.
		foreach(var deviceId in _devices.Keys)
		{
			_devices.Remove(deviceId);
			await _eventStore.Send(new RemoveEventStream(StreamNameFrom(deviceId)));
		}

		await _serializer.Send(new ResetSerializer());
		
		await c.OnReset
			.Tap(async func => await func())
			.Ignore();
	}

	/// <summary>
	/// Ids come in dictionary order, and duplicates are kept.
	/// </summary>
	private FList<Guid> Handle(LoadDeviceComponentUIds c) =>
		_devices.Values
		.Select(device => device.ProjectComponentUId)
		.ToFList();

	/// <summary>
	/// Uses the default Guid format, for example "3f2504e0-4f89-11d3-9a0c-0305e82c3301", so each
	/// device's stream is named by its id.
	/// </summary>
	private static string StreamNameFrom(Guid id) => id.ToString();
}
