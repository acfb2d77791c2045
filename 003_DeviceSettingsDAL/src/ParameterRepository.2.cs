/*
 * Holds parameter snapshots in memory keyed by unique id, mirrors each one in its own event
 * stream, and answers messages to initialize, query, update and reset them. Initialize must run on
 * an empty store. Load filters the snapshots with a specification applied to their location.
 * Update rebuilds a Parameter, lets the caller change it, and writes the new snapshot back. Reset
 * removes every entry together with its stream, so Initialize can run again afterwards.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;

namespace DeviceSettings.DAL;

internal sealed class ParameterRepository : RepositoryAgent<Parameter, Guid>
{
    private readonly Dictionary<Guid, ParameterSnapshot> _parameters = new();
    private readonly IEventStore _eventStore;

    public ParameterRepository(
        IAgent<Exception> errorHandler,
        IEventStore eventStore,
        IAgent<LogMessage>? logAgent = null) : base(errorHandler, logAgent)
    {
        _eventStore = eventStore;
        RegisterHandler<Initialize>(Handle);
        RegisterHandler<ResetRepository>(Handle);
        RegisterAskHandler<LoadParametersBySpecification, FList<Parameter>>(Handle);
        RegisterHandler<UpdateParameterByUId>(Handle);
    }

    private async Task Handle(Initialize command)
    {
        // Initialize is allowed only while the store is empty; calling it twice without a reset in
        // between throws.
        if (_parameters.Count > 0)
        {
            throw new InvalidOperationException();
        }

        foreach (var parameter in command.Parameters)
        {
            // The snapshot is cached first, and then a stream named after the parameter id is
            // created and seeded with a separate snapshot.
            _parameters[parameter.UniqueId] = parameter.CreateSnapshot();
            await _eventStore.Send(new CreateEventStream(StreamNameFrom(parameter.UniqueId)));
            await _eventStore.Send(new AppendSnapshotToStream(StreamNameFrom(parameter.UniqueId), parameter.CreateSnapshot()));
        }
    }

    private async Task Handle(ResetRepository c)
    {
        foreach (var parameterUId in _parameters.Keys)
        {
            _parameters.Remove(parameterUId);
            await _eventStore.Send(new RemoveEventStream(StreamNameFrom(parameterUId)));
        }

        await c.OnReset
               .Tap(func => func())
               .Ignore();
    }

    private async Task Handle(UpdateParameterByUId c)
    {
        var maybeSnapshot = _parameters.Values.SingleOrDefault(snapshot => snapshot.UniqueId == c.ParameterUId);
        var maybeParameter = maybeSnapshot is null ? null : new Parameter(maybeSnapshot);
        // When no snapshot has the requested UId, the callback still runs with null and nothing is
        // stored.
        await c.Update(maybeParameter);

        if (maybeParameter is null)
        {
            return;
        }

        var maybeChangedSnapshot = maybeParameter.CreateSnapshot();
        _parameters[maybeParameter.UniqueId] = maybeChangedSnapshot;

        if (c.Handler is not null)
        {
            await c.Handler.SendAllRecordedEvents<Guid>(maybeParameter);
        }
    }

    /// <summary>
    /// AddFirst prepends, so matches come out in the reverse of the dictionary's enumeration order:
    /// snapshots A then B, both satisfying the specification, give the list B, A.
    /// </summary>
    private FList<Parameter> Handle(LoadParametersBySpecification c) =>
        _parameters.Values.Aggregate(FList<Parameter>.Empty, (list, snapshot) =>
                                         c.Specification.IsSatisfied(snapshot.Location)
                                             ? list.AddFirst(new Parameter(snapshot))
                                             : list);

    private static string StreamNameFrom(Guid id) => id.ToString();
}
