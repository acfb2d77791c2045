/*
 * Repository message keyed by a component id whose update delegate receives the device as an
 * Option, which may be empty. It does not derive from Command, so the handler, the success
 * callback and the failure callback (which receives the Exception) are all nullable and may be
 * left unset.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages.Repositories;

internal sealed class UpdateDeviceByComponentUId
{
    internal Guid ComponentUId { get; }
    /// <summary>
    /// Both constructors store a Task-returning delegate here, so consumers need only one calling
    /// path whether the caller passed a synchronous or an asynchronous update.
    /// </summary>
    internal Func<Option<Device>, Task> Update { get; }
    internal DomainEventHandler? Handler { get; }
    public Func<Task>? OnSuccess { get; }
    public Func<Exception, Task>? OnFailure { get; }

    internal UpdateDeviceByComponentUId(
        Guid componentUId,
        Func<Option<Device>, Task> update,
        DomainEventHandler? handler = null,
        Func<Task>? onSuccess = null,
        Func<Exception, Task>? onFailure = null)
    {
        ComponentUId = componentUId;
        Update = update;
        Handler = handler;
        OnSuccess = onSuccess;
        OnFailure = onFailure;
    }

    internal UpdateDeviceByComponentUId(
        Guid componentUId,
        Action<Option<Device>> update,
        DomainEventHandler? handler = null,
        Func<Task>? onSuccess = null,
        Func<Exception, Task>? onFailure = null)
    {
        ComponentUId = componentUId;
        // Wraps the synchronous action so that it runs to completion and then returns an already
        // finished Task.
        Update = (Option<Device> device) =>
        {
            update(device);
            return Task.CompletedTask;
        };
        Handler = handler;
        OnSuccess = onSuccess;
        OnFailure = onFailure;
    }
}
