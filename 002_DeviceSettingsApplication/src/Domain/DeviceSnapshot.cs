/*
 * Immutable copy of a device's state: identity, component and file names, configuration groups
 * with a current configuration per key, and modes with a current mode per ModeLocation. The
 * constructor only assigns and checks nothing.
 */
using System.Collections.Frozen;
using DeviceSettings.Application.ApplicationLayer;
using FunctionalProgramming;
using TargetParser;

namespace DeviceSettings.Application.Domain;

internal sealed class DeviceSnapshot
{
	/// <summary>
	/// Arguments are positional, and the two Guids sit apart: uniqueId comes first and
	/// projectComponentUId fourth, so swapping them still compiles.
	/// </summary>
	internal DeviceSnapshot(Guid uniqueId, string componentName, string fileName, Guid projectComponentUId, FList<ConfigurationGroup> configurationGroups, FrozenDictionary<string, string> currentConfigurations, FList<InputOutputMode> modes, FrozenDictionary<ModeLocation, string> currentModes, string name)
	{
		ComponentName = componentName;
		FileName = fileName;
		UniqueId = uniqueId;
		ProjectComponentUId = projectComponentUId;
		ConfigurationGroups = configurationGroups;
		CurrentConfigurations = currentConfigurations;
		Modes = modes;
		CurrentModes = currentModes;
		Name = name;
	}

	internal Guid UniqueId { get; }
	internal string ComponentName { get; }
	internal string FileName { get; }
	internal Guid ProjectComponentUId { get; }
	internal FList<ConfigurationGroup> ConfigurationGroups { get; }
	internal FrozenDictionary<string, string> CurrentConfigurations { get; }
	internal FList<InputOutputMode> Modes { get; }
	internal FrozenDictionary<ModeLocation, string> CurrentModes { get; }
	internal string Name { get; }
}
