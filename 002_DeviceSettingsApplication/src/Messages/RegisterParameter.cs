/*
 * Immutable command that hands a parameter's id, channel property and text value to the gateway
 * adapter; the base Command gets the success callback, which receives Unit, and an optional
 * failure callback.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using LanguageServerGateway.Contract;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages;

public sealed class RegisterParameter(
    Guid parameterUId,
    ChannelProperty channelProperty,
    string value,
    Func<Unit, Task> onSuccess,
    Func<Task>? onFailure = null) : Command<Unit>(onSuccess, onFailure), ILanguageServerGatewayAdapterMessage
{
    public Guid ParameterUId { get; } = parameterUId;
    public ChannelProperty ChannelProperty { get; } = channelProperty;
    public string Value { get; } = value;
}
