/*
 * Chainable internal steps add configurations and modes, and each returns the builder; GetResult
 * then returns the Device.
 */
using DeviceSettings.Application.Domain;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IDeviceBuilder
{
    internal IDeviceBuilder AddConfigurations();

    internal IDeviceBuilder AddModes();

    internal Device GetResult();
}
