/*
 * Domain event announcing a device's new configuration, identified by DeviceUId, together with
 * every mode that configuration offers and the modes currently selected. The constructor rejects
 * inconsistent mode lists before storing anything.
 */
using FunctionalProgramming;
using AgentModel;

namespace DeviceSettings.Application.Domain.Device.Events;

internal sealed class ConfigurationChanged : DomainEvent
{
    internal Configuration NewConfiguration { get; }
    internal FList<InputOutputMode> ConfigurationModes { get; }
    internal FList<InputOutputMode> CurrentConfigurationModes { get; }
    internal Guid DeviceUId { get; }

    internal ConfigurationChanged(FList<InputOutputMode> configurationModes,
        FList<InputOutputMode> currentConfigurationModes,
        Configuration newConfiguration,
        Guid deviceUId)
    {
        // Every current mode must appear in the configuration's mode list, otherwise construction
        // throws; an empty current list always passes this check.
        if (currentConfigurationModes.Any(
            currentMode =>
                !configurationModes.Contains(currentMode)
            ))
            throw new InvalidOperationException();

        ConfigurationModes = configurationModes;
        CurrentConfigurationModes = currentConfigurationModes;
        NewConfiguration = newConfiguration;
        DeviceUId = deviceUId;
    }

}
