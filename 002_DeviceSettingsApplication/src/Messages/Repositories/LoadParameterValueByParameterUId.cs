/*
 * Repository command fetching one parameter's ParameterValue by id; the value goes to the success
 * callback, and the failure callback may be omitted.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages.Repositories;

public sealed class LoadParameterValueByParameterUId(
    Guid parameterUId,
    Func<ParameterValue, Task> onSuccess,
    Func<Task>? onFailure = null) : Command<ParameterValue>(onSuccess, onFailure)
{    
    public Guid ParameterUId { get; } = parameterUId;
}
