/*
 * Domain event recording that the device identified by DeviceUId switched to NewMode.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Device.Events;

internal class ModeChanged : DomainEvent
{
    internal InputOutputMode NewMode { get; }
    internal Guid DeviceUId { get; }

    internal ModeChanged(InputOutputMode newMode, Guid deviceUId)
    {
        NewMode = newMode;
        DeviceUId = deviceUId;
    }
}
