/*
 * Carries a device's full state from Device.CreateSnapshot to the Device constructor that takes a
 * snapshot: identity fields, configuration groups, known modes, and frozen maps from group id to
 * current configuration id and from mode location to current mode id. The frozen maps keep the
 * captured selections fixed while the source device goes on changing.
 */
using System.Collections.Frozen;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Device;

internal sealed class DeviceSnapshot(
    Guid uniqueId,
    string componentName,
    string fileName,
    Guid projectComponentUId,
    FList<ConfigurationGroup> configurationGroups,
    FrozenDictionary<string, string> currentConfigurations,
    FList<InputOutputMode> modes,
    FrozenDictionary<ModeLocation, string> currentModes,
    string name)
{
    internal Guid UniqueId { get; } = uniqueId;

    internal string ComponentName { get; } = componentName;

    internal string Name { get; } = name;

    internal string FileName { get; } = fileName;

    internal Guid ProjectComponentUId { get; } = projectComponentUId;

    internal FList<ConfigurationGroup> ConfigurationGroups { get; } = configurationGroups;

    internal FrozenDictionary<string, string> CurrentConfigurations { get; } = currentConfigurations;

    internal FList<InputOutputMode> Modes { get; } = modes;

    internal FrozenDictionary<ModeLocation, string> CurrentModes { get; } = currentModes;
}
