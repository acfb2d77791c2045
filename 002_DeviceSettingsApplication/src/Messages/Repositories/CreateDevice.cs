/*
 * Repository message carrying a new Device aggregate and an optional DomainEventHandler, which is
 * null when the caller supplies none.
 */
using AgentModel;
using DeviceSettings.Application.Domain.Device;

namespace DeviceSettings.Application.Messages.Repositories
{
    internal class CreateDevice(Device aggregate, DomainEventHandler? handler = null)
    {
        internal Device Aggregate { get; } = aggregate;
        internal DomainEventHandler? Handler { get; } = handler;
    }
}
