/*
 * Asks the gateway adapter to drop a parameter by id; success yields Unit, and the failure
 * callback may be omitted.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages;

public sealed class UnregisterParameter(
    Guid parameterUId,
    Func<Unit, Task> onSuccess,
    Func<Task>? onFailure = null) : Command<Unit>(onSuccess, onFailure), ILanguageServerGatewayAdapterMessage
{
    public Guid ParameterUId { get; } = parameterUId;
}
