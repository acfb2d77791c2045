/*
 * Command carrying replacement description text for the parameter it targets.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class ChangeParameterDescription(string description) : AggregateCommand
{
    internal string Description { get; } = description;
}
