/*
 * Callback-free notification of a parameter's new text, which may be null; since it is not a
 * Command, no reply is attached.
 */
using DeviceSettings.Application.Domain.Parameter;
using System;

namespace DeviceSettings.Application.Messages;

public sealed class ParameterValueChanged(Guid parameterUId, string? newValue) : ILanguageServerGatewayAdapterMessage
{
    public Guid ParameterUId { get; } = parameterUId;
    public string? NewValue { get; } = newValue;
}
