/*
 * Domain events recorded by aggregates: a configuration change with the modes it brings, a mode
 * change, and a payload-free parameter change that Parameter records when its value or description
 * really changes.
 */
using AgentModel;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Events;

internal sealed class ConfigurationChanged : DomainEvent
{
	internal ConfigurationChanged(FList<InputOutputMode> configurationModes, FList<InputOutputMode> currentConfigurationModes, Configuration newConfiguration, Guid deviceUId)
	{
		// Every current mode must be among the configuration's modes, checked with Contains. An
		// empty current list passes, and a single outside mode throws.
		if(currentConfigurationModes.Any(currentMode => !configurationModes.Contains(currentMode)))
		{
			throw new InvalidOperationException();
		}

		ConfigurationModes = configurationModes;
		CurrentConfigurationModes = currentConfigurationModes;
		NewConfiguration = newConfiguration;
		DeviceUId = deviceUId;
	}

	internal Configuration NewConfiguration { get; }

	internal FList<InputOutputMode> ConfigurationModes { get; }

	internal FList<InputOutputMode> CurrentConfigurationModes { get; }

	internal Guid DeviceUId { get; }
}

internal class ModeChanged : DomainEvent
{
	internal ModeChanged(InputOutputMode newMode, Guid deviceUId)
	{
		NewMode = newMode;
		DeviceUId = deviceUId;
	}

	internal InputOutputMode NewMode { get; }

	internal Guid DeviceUId { get; }
}

internal class ParameterChanged : DomainEvent;
