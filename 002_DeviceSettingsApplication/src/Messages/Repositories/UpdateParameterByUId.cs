/*
 * Repository command pairing a parameter id with an update delegate that receives the parameter as
 * an Option, plus an optional DomainEventHandler; both the success and failure callbacks are
 * optional.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages.Repositories;

/// <summary>
/// Missing callbacks are replaced by no-op lambdas returning Task.CompletedTask, so the base
/// Command always receives non-null delegates.
/// </summary>
internal sealed class UpdateParameterByUId(
    Guid parameterUId,
    Func<Option<BaseParameter>, Task> update,
    DomainEventHandler? handler = null,
    Func<Unit, Task>? onSuccess = null,
    Func<Task>? onFailure = null) :    
    Command<Unit>(
    onSuccess: onSuccess is null ? (_) => Task.CompletedTask : onSuccess,
    onFailure: onFailure is null ? () => Task.CompletedTask : onFailure)
{
    internal Guid ParameterUId { get; } = parameterUId;
    internal Func<Option<BaseParameter>, Task> Update { get; } = update;
    internal DomainEventHandler? Handler { get; } = handler;

    /// <summary>
    /// Adapts a synchronous action by chaining to the primary constructor with a lambda that runs
    /// it and returns a completed Task.
    /// </summary>
    internal UpdateParameterByUId(
        Guid parameterUId,
        Action<Option<BaseParameter>> update,
        DomainEventHandler? handler = null,
        Func<Unit, Task>? onSuccess = null,
        Func<Task>? onFailure = null) :
        this(parameterUId,
        (Option<BaseParameter> parameter) =>
        {
            update(parameter);
            return Task.CompletedTask;
        },
        handler,
        onSuccess,
        onFailure)
    { }
}
