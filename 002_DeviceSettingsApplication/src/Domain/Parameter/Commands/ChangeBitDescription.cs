/*
 * Command carrying new description text for the bit parameter identified by BitParameterUId.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class ChangeBitDescription(string description, Guid bitParameterUId) : AggregateCommand
{
    internal string Description { get; } = description;

    internal Guid BitParameterUId { get; } = bitParameterUId;
}
