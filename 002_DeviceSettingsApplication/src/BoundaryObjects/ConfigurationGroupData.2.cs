/*
 * Carrier for a configuration group: its names, id, configurations and the id of the current
 * configuration, all fixed at construction.
 */
using System.Collections.Immutable;

namespace DeviceSettings.Application.BoundaryObjects;

public sealed class ConfigurationGroupData(string displayName,
                                           IImmutableList<ConfigurationData> configurations,
                                           string currentConfigurationId,
                                           string configurationGroupId,
                                           string name)
{
	public string DisplayName { get; } = displayName;

	public IImmutableList<ConfigurationData> Configurations { get; } = configurations;

	/// <summary>
	/// Stored as given; nothing checks that it matches an entry in Configurations.
	/// </summary>
	public string CurrentConfigurationId { get; } = currentConfigurationId;

	public string ConfigurationGroupId { get; } = configurationGroupId;

	public string Name { get; } = name;
}
