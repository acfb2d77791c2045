/*
 * Domain event with no data, recorded to mark a parameter change.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter.Events;

internal class ParameterChanged : DomainEvent
{
}
