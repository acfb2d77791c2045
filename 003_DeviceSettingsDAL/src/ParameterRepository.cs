/*
 * Holds the latest snapshot of each parameter, keyed by its unique id, and rebuilds live parameter
 * objects from those snapshots whenever a message asks for them. Seeding creates one event stream
 * per parameter, named after its id, and appends the starting snapshot; resetting clears memory
 * and removes those streams. Updates pass rebuilt parameters to the message's update callback,
 * then store fresh snapshots so later reads see the new values. Queries filter snapshots by a
 * location specification, and single-value reads also search bits inside bit-mask snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;

namespace DeviceSettings.DAL;

internal sealed class ParameterRepository
    : RepositoryAgent<BaseParameter, Guid>
{
    private readonly IEventStore _eventStore;

    /// <summary>
    /// The repository's only in-memory state; parameters handed out are rebuilt copies, so changes
    /// reach here only when a handler writes a new snapshot back.
    /// </summary>
    private readonly Dictionary<Guid, BaseParameterSnapshot> _parameters
        = new Dictionary<Guid, BaseParameterSnapshot>();

    public ParameterRepository(IAgent<Exception> errorHandler,
        IEventStore eventStore,
        IAgent<LogMessage>? logAgent = null)
        : base(errorHandler, logAgent)
    {
        _eventStore = eventStore;
        RegisterHandler<Initialize>(Handle);
        RegisterHandler<ResetRepository>(Handle);
        RegisterHandler<LoadParametersBySpecification>(Handle);
        // LoadParametersBySpecification works both as a tell, which answers through OnSuccess, and
        // as an ask, which returns the list directly.
        RegisterAskHandler<LoadParametersBySpecification,
            FList<BaseParameter>>(HandleAsk);
        RegisterHandler<UpdateParameterByUId>(Handle);
        RegisterHandler<LoadParameterValueByParameterUId>(Handle);
        RegisterAskHandler<HasParametersErrorsBySpecification, bool>(HandleAsk);
        RegisterHandler<UpdateParametersBySpecification>(Handle);
    }

    private async Task Handle(Initialize command)
    {
        // Each device seeds its own parameters; seeding a parameter the repository already holds
        // throws.
        if (command.Parameters.Any(parameter => _parameters.ContainsKey(parameter.UniqueId)))
            throw new InvalidOperationException();

        foreach (var parameter in command.Parameters)
        {
            // If the input repeats an id, the later parameter's snapshot overwrites the earlier
            // one.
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

        // OnReset is optional; when it is present it runs after every stream has been removed.
        await c.OnReset.Tap(func => func()).Ignore();
    }

    private Task Handle(UpdateParameterByUId c)
    {
        // A missing id gives null, which Bind turns into None, so c.Update receives an empty
        // option and the flow ends in OnFailure instead of throwing.
        return Prelude.Some(_parameters.Values.SingleOrDefault(snapshot => snapshot.UniqueId == c.ParameterUId))
            .Bind<BaseParameter>(snapshot => snapshot is null
                ? Prelude.None
                : CreateParameterBy(snapshot))
            .AsTask()
            .Then(parameterOption =>
                c.Update(parameterOption)
                    .Then(() => parameterOption.Match(parameter =>
                            (_parameters[parameter.UniqueId] = parameter.CreateSnapshot())
                                .AsOption()
                                .Map(p => c.Handler)
                                .Tap(handler => handler.SendAllRecordedEvents(parameter))
                                .Then(() => c.OnSuccess(Unit.Default)),
                        () => c.OnFailure())));
    }

    private Task Handle(UpdateParametersBySpecification command)
    {
        // Uses the same filter as FindParametersBySpecification and updates all matches as one
        // batch; OnSuccess still runs when nothing matches.
        return _parameters.Values.Aggregate(
                FList<BaseParameter>.Empty, (acc, current) =>
                    command.Specification.IsSatisfied(current.Location)
                        ? acc.AddLast(CreateParameterBy(current))
                        : acc).Some()
            .Tap(parameters => command.Update(parameters))
            .Tap(parameters =>
            {
                // Writing back by id leaves parameters that did not match untouched.
                parameters.ForEach(parameter => { _parameters[parameter.UniqueId] = parameter.CreateSnapshot(); });
            })
            .Tap(_ => command.OnSuccess(Unit.Default))
            .Ignore();
    }

    private Task Handle(LoadParametersBySpecification c)
    {
        return c.OnSuccess(FindParametersBySpecification(c.Specification));
    }

    private FList<BaseParameter> HandleAsk(LoadParametersBySpecification c)
    {
        return FindParametersBySpecification(c.Specification);
    }

    private bool HandleAsk(HasParametersErrorsBySpecification c)
    {
        // Returns true if any matching parameter reports a ParameterError; with no matches it
        // returns false.
        return FindParametersBySpecification(c.Specification)
            .Any(parameter => parameter.HasErrors<ParameterError>());
    }

    private Task Handle(LoadParameterValueByParameterUId c)
    {
        // Searches top-level parameters first and searches the bits of each bit mask only on a
        // miss; SingleOrDefault throws if either search finds the id more than once.
        return
            _parameters.Values.SingleOrDefault(snapshot => snapshot.UniqueId == c.ParameterUId)
                .AsOption()
                .Match(parameter => c.OnSuccess(parameter.Value),
                    () => _parameters.Values.OfType<BitMaskParameterSnapshot>()
                        .SelectMany(bitMask => bitMask.BitParameters)
                        .SingleOrDefault(bit => bit.UniqueId == c.ParameterUId)
                        .AsOption()
                        .Match(bit => c.OnSuccess(bit.Value),
                            () => c.OnFailure()));
    }

    private static string StreamNameFrom(Guid id)
    {
        return id.ToString();
    }

    private FList<BaseParameter> FindParametersBySpecification(ISpecification<ParameterLocation> specification)
    {
        return _parameters.Values.Aggregate(
            FList<BaseParameter>.Empty, (acc, current) =>
                specification.IsSatisfied(current.Location)
                    ? acc.AddLast(CreateParameterBy(current))
                    : acc);
    }

    private static BaseParameter CreateParameterBy(BaseParameterSnapshot snapshot)
    {
        // Only these two snapshot kinds can be rebuilt; any other kind throws, and the error
        // reaches every lookup or update that meets it.
        return snapshot switch
        {
            ParameterSnapshot ps => new Parameter(ps),
            BitMaskParameterSnapshot ps => new BitMaskParameter(ps),
            _ => throw new NotSupportedException()
        };
    }
}
