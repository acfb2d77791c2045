/*
 * Command carrying an optional new value for the bit parameter identified by BitParameterUId.
 */
using AgentModel;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class ChangeBitParameterValue(Option<string> value, Guid bitParameterUId) : AggregateCommand
{
    internal Option<string> Value { get; } = value;

    internal Guid BitParameterUId { get; } = bitParameterUId;
}
