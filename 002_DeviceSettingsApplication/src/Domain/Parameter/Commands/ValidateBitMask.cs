/*
 * Command with no data; only its type tells a handler what to do.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter.Commands;

internal sealed class ValidateBitMask : AggregateCommand
{
}
