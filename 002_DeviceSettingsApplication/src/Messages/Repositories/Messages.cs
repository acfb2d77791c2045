/*
 * Requests to a repository of devices and parameters: create a device, seed parameters, load by
 * component id or by a location specification, reset, and update one device or parameter. The
 * create and update requests can carry an optional domain event handler. Both update requests
 * store their callback as a function returning a Task, so a receiver needs only one form whichever
 * overload the caller used.
 */
using AgentModel;
using DeviceSettings.Application.Domain;
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.Repositories;

internal class CreateDevice(
    Device aggregate,
    DomainEventHandler? handler = null)
{
    internal Device Aggregate { get; } = aggregate;
    internal DomainEventHandler? Handler { get; } = handler;
}

internal sealed class Initialize
{
    internal FList<Parameter> Parameters { get;}

    internal Initialize(FList<Parameter> parameters)
    {
        // An empty parameter list is rejected with ArgumentException.
        if (parameters.IsEmpty)
            throw new ArgumentException(null, nameof(parameters));
        Parameters = parameters;
    }
}

internal sealed class LoadDeviceByComponentUId(
    Guid componentUId)
{
    public Guid ComponentUId { get; } = componentUId;
}

internal sealed class LoadParametersBySpecification(
    ISpecification<ParameterLocation> specification)
{
    internal ISpecification<ParameterLocation> Specification { get; } =
        specification;
}

internal sealed class ResetRepository
{

    internal ResetRepository(Func<Task>? onReset = null)
    {
        // The optional callback is wrapped in an Option through an explicit conversion.
        OnReset = (Option<Func<Task>>)onReset;
    }

    internal Option<Func<Task>> OnReset { get; }
}

internal sealed class UpdateDeviceByComponentUId
{
    internal Guid ComponentUId { get; }
    /// <summary>
    /// The callback receives an Option, so it has to deal with the case where there is no device.
    /// </summary>
    internal Func<Option<Device>, Task> Update { get; }
    internal DomainEventHandler? Handler { get; }

    // synchronous overload
    internal UpdateDeviceByComponentUId(
        Guid componentUId,
        Action<Option<Device>> update,
        DomainEventHandler? handler = null)
    {
        ComponentUId = componentUId;
        // The action runs as soon as Update is invoked and the returned task is already complete,
        // so an exception from the action surfaces synchronously.
        Update = device =>
        {
            update(device);
            return Task.CompletedTask;
        };
        Handler = handler;
    }

    internal UpdateDeviceByComponentUId(
        Guid componentUId,
        Func<Option<Device>, Task> update,
        DomainEventHandler? handler = null)
    {
        ComponentUId = componentUId;
        Update = update;
        Handler = handler;
    }
}

internal sealed class UpdateParameterByUId
{
    internal Guid ParameterUId { get; }
    internal Func<Option<Parameter>, Task> Update { get; }
    internal DomainEventHandler? Handler { get; }

    // synchronous overload
    internal UpdateParameterByUId(
        Guid parameterUId,
        Action<Option<Parameter>> update,
        DomainEventHandler? handler = null)
    {
        // Both overloads reject an empty parameter id with ArgumentException.
        if (parameterUId == Guid.Empty)
            throw new ArgumentException(null, nameof(parameterUId));
        ParameterUId = parameterUId;
        Update = parameter =>
        {
            update(parameter);
            return Task.CompletedTask;
        };
        Handler = handler;
    }

    internal UpdateParameterByUId(
        Guid parameterUId,
        Func<Option<Parameter>, Task> update,
        DomainEventHandler? handler = null)
    {
        if (parameterUId == Guid.Empty)
            throw new ArgumentException(null, nameof(parameterUId));
        ParameterUId = parameterUId;
        Update = update;
        Handler = handler;
    }
}
