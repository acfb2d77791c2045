/*
 * Command carrying an optional new value for the parameter it targets.
 */
using AgentModel;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class ChangeParameterValue(Option<string> value) : AggregateCommand
{
    internal Option<string> Value { get; } = value;
}
