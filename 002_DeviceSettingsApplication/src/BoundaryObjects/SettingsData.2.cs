/*
 * Read-side data for a device's settings: the group and configuration ids, catalog display name,
 * available modes, current mode and a ParameterData row per parameter. Nothing here validates; the
 * objects only carry values.
 */
using FunctionalProgramming;

namespace DeviceSettings.Application.BoundaryObjects;

public sealed class SettingsData(FList<ModeData> modes,
                                 FList<ParameterData> parameters,
                                 string configurationGroupId,
                                 string configurationId,
                                 string catalogDisplayName,
                                 ModeData currentMode)
{
	public string ConfigurationGroupId { get; } = configurationGroupId;

	public string ConfigurationId { get; } = configurationId;

	public string CatalogDisplayName { get; } = catalogDisplayName;

	public ModeData CurrentMode { get; } = currentMode;

	public FList<ModeData> Modes { get; } = modes;

	public FList<ParameterData> Parameters { get; } = parameters;
}

/// <summary>
/// Every property is required, so an object initializer must set each one. Value alone is an
/// Option&lt;string&gt;, while the default, minimum and maximum stay plain strings.
/// </summary>
public sealed class ParameterData
{
	public required Guid ParameterUId { get; init; }

	public required string Name { get; init; }

	public required string Mode { get; init; }

	public required string DataType { get; init; }

	public required Option<string> Value{ get; init; }

	public required string Description { get; init; }

	public required string DefaultValue { get; init; }

	public required string MinValue { get; init; }

	public required string MaxValue { get; init; }

	public required int ChannelId { get; init; }
}
