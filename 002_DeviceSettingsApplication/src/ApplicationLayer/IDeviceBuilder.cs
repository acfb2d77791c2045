/*
 * Fluent builder in which each Add call returns the builder for chaining and GetResult returns the
 * Device. Its members are internal, so only this assembly can call them.
 */
using DeviceSettings.Application.Domain.Device;

namespace DeviceSettings.Application.ApplicationLayer
{
    public interface IDeviceBuilder
    {
        internal IDeviceBuilder AddConfigurations();
        internal IDeviceBuilder AddModes();
        internal Device GetResult();
    }
}
