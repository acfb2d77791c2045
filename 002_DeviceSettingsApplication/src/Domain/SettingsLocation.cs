/*
 * Value objects that locate settings inside a device, plus a specification that selects the
 * parameters belonging to the device's current state. A ParameterLocation sits at one of three
 * levels, each made by its own factory: a configuration group, a configuration inside a group, or
 * a mode inside a configuration. InputOutputMode and ModeLocation describe modes at the same
 * coordinates. ParameterLocationSpecification compares a location's ids with the current groups,
 * configurations and modes, and AddNewDeviceService uses it to pick which parameters are
 * serialized.
 */
using AgentModel;
using FunctionalProgramming;

namespace DeviceSettings.Application.Domain;

/// <summary>
/// All three strings must be non-blank, or the property initializers throw at construction;
/// Location itself is not checked.
/// </summary>
internal sealed class InputOutputMode(string id, string name, string displayName, ModeLocation location) : ValueObject<InputOutputMode>
{
	internal string Id { get; } = string.IsNullOrWhiteSpace(id) ? throw new ArgumentException(null, nameof(id)) : id;

	internal string Name { get; } = string.IsNullOrWhiteSpace(name) ? throw new ArgumentException(null, nameof(name)) : name;

	internal string DisplayName { get; } = string.IsNullOrWhiteSpace(displayName) ? throw new ArgumentException(null, nameof(displayName)) : displayName;

	internal ModeLocation Location { get; } = location;

	/// <summary>
	/// Equality covers every property, including the nested ModeLocation, so the same mode id in
	/// two locations gives two different modes.
	/// </summary>
	protected override IEnumerable<object> GetEqualityAttributes()
	{
		yield return Id;
		yield return Name;
		yield return DisplayName;
		yield return Location;
	}
}

internal sealed class ModeLocation(string configurationGroupId, string configurationId, string catalogDisplayName) : ValueObject<ModeLocation>
{
	internal string ConfigurationGroupId { get; } = string.IsNullOrWhiteSpace(configurationGroupId) ? throw new ArgumentException(null, nameof(configurationGroupId)) : configurationGroupId;

	internal string ConfigurationId { get; } = string.IsNullOrWhiteSpace(configurationId) ? throw new ArgumentException(null, nameof(configurationId)) : configurationId;

	internal string CatalogDisplayName { get; } = string.IsNullOrWhiteSpace(catalogDisplayName) ? throw new ArgumentException(null, nameof(catalogDisplayName)) : catalogDisplayName;

	protected override IEnumerable<object> GetEqualityAttributes()
	{
		yield return ConfigurationGroupId;
		yield return ConfigurationId;
		yield return CatalogDisplayName;
	}
}

/// <summary>
/// Instances come only from the three factories below, because the constructor is private.
/// </summary>
public sealed class ParameterLocation : ValueObject<ParameterLocation>
{
	public string? ModeId { get; }

	public string? ConfigurationId { get; }

	public string ConfigurationGroupId { get; }

	public string CatalogDisplayName { get; }

	public Guid DeviceUId { get; }

	private ParameterLocation(Guid deviceUId, string configurationGroupId, string catalogDisplayName, string? configurationId, string? modeId)
	{
		if (string.IsNullOrWhiteSpace(configurationGroupId))
		{
			throw new ArgumentException(null, nameof(configurationGroupId));
		}

		if (string.IsNullOrWhiteSpace(catalogDisplayName))
		{
			throw new ArgumentException(null, nameof(catalogDisplayName));
		}

		// A null configuration or mode id marks a higher level. An id that is present must still
		// be non-blank, so "" or " " throws.
		if (configurationId is not null && string.IsNullOrWhiteSpace(configurationId))
		{
			throw new ArgumentException(null, nameof(configurationId));
		}

		if (modeId is not null && string.IsNullOrWhiteSpace(modeId))
		{
			throw new ArgumentException(null, nameof(modeId));
		}

		ModeId = modeId;
		DeviceUId = deviceUId;
		ConfigurationId = configurationId;
		ConfigurationGroupId = configurationGroupId;
		CatalogDisplayName = catalogDisplayName;
	}

	internal static ParameterLocation AsConfigurationGroup(Guid deviceUId, string configurationGroupId, string catalogDisplayName) 
		=> new(deviceUId, configurationGroupId, catalogDisplayName, configurationId: null, modeId: null);

	internal static ParameterLocation AsConfiguration(Guid deviceUId, string configurationGroupId, string configurationId, string catalogDisplayName) 
		=> new(deviceUId, configurationGroupId, catalogDisplayName, configurationId, modeId: null);

	internal static ParameterLocation AsMode(Guid deviceUId, string configurationGroupId, string configurationId, string catalogDisplayName, string modeId) 
		=> new(deviceUId, configurationGroupId, catalogDisplayName, configurationId, modeId);

	/// <summary>
	/// DeviceUId is not yielded, so locations with the same ids on different devices give the same
	/// attributes; the specification checks the device separately. ConfigurationId and ModeId can
	/// be null here despite the ! operator.
	/// </summary>
	protected override IEnumerable<object> GetEqualityAttributes()
	{
		yield return ConfigurationGroupId;
		yield return ConfigurationId!;
		yield return CatalogDisplayName;
		yield return ModeId!;
	}
}

internal sealed class ParameterLocationSpecification(FList<ConfigurationGroup> configurationGroups, FList<Configuration> configurations, FList<InputOutputMode> modes, Guid deviceUId) : ISpecification<ParameterLocation>
{
	private readonly FList<ConfigurationGroup> _configurationGroups = configurationGroups;
	private readonly FList<Configuration> _configurations = configurations;
	private readonly FList<InputOutputMode> _modes = modes;
	private readonly Guid _deviceUId = deviceUId;

	/// <summary>
	/// With no groups, configurations or modes at all, any location of this device passes.
	/// Otherwise the location must match a current level and the device. For example, with group
	/// G1, configuration C1 and no modes, (G1, null, null) and (G1, C1, null) pass, but (G1, C2,
	/// null) fails.
	/// </summary>
	public bool IsSatisfied(ParameterLocation location) 
		=> Prelude.Some(Unit.Default)
			.Where(_ => _configurationGroups.IsEmpty && _modes.IsEmpty && _configurations.IsEmpty)
			.Match(_ => IsCurrentDeviceParameter(location), () => IsAnySettingsSatisfied(location) && IsCurrentDeviceParameter(location));

	private bool IsCurrentDeviceParameter(ParameterLocation location) 
		=> _deviceUId == location.DeviceUId;

	private bool IsAnySettingsSatisfied(ParameterLocation location) 
		=> IsConfigurationGroupParameter(location) || IsConfigurationParameter(location) || IsModeParameter(location);

	/// <summary>
	/// Group level means there is no configuration id; the mode id is not looked at.
	/// </summary>
	private bool IsConfigurationGroupParameter(ParameterLocation location) 
		=> location.ConfigurationId is null && _configurationGroups.Any(g => string.Equals(location.ConfigurationGroupId, g.Id, StringComparison.Ordinal));

	/// <summary>
	/// Matches on configuration id alone and ignores the group id, so a configuration id reused in
	/// two groups matches in both.
	/// </summary>
	private bool IsConfigurationParameter(ParameterLocation location) 
		=> location.ModeId is null && _configurations.Any(config => string.Equals(location.ConfigurationId, config.Id, StringComparison.Ordinal));

	/// <summary>
	/// A mode-level location must agree with one current mode on the mode id and on each part of
	/// that mode's ModeLocation, all compared ordinally.
	/// </summary>
	private bool IsModeParameter(ParameterLocation location) 
		=> _modes.Any(m => string.Equals(location.ModeId, m.Id, StringComparison.Ordinal) && string.Equals(location.CatalogDisplayName, m.Location.CatalogDisplayName, StringComparison.Ordinal) && string.Equals(location.ConfigurationId, m.Location.ConfigurationId, StringComparison.Ordinal) && string.Equals(location.ConfigurationGroupId, m.Location.ConfigurationGroupId, StringComparison.Ordinal));
}

/// <summary>
/// Flat carrier of a Parameter's state. The constructor copies without checks, and Parameter's
/// snapshot constructor reads it back.
/// </summary>
internal sealed class ParameterSnapshot
{
	internal ParameterSnapshot(Guid uniqueId, ParameterLocation location, string displayName, ModeType mode, string dataType, string description, string defaultValue, string minValue, string maxValue, Option<string> value, int channelId)
	{
		UniqueId = uniqueId;
		Location = location;
		DisplayName = displayName;
		Mode = mode;
		DataType = dataType;
		Description = description;
		DefaultValue = defaultValue;
		MinValue = minValue;
		MaxValue = maxValue;
		Value = value;
		ChannelId = channelId;
	}

	internal Guid UniqueId { get; }
	internal ParameterLocation Location { get; }
	internal string DisplayName { get; }
	internal ModeType Mode { get; }
	internal string DataType { get; }
	internal string DefaultValue { get; }
	internal string MinValue { get; }
	internal string MaxValue { get; }
	internal Option<string> Value { get; }
	internal string Description { get; }
	internal int ChannelId { get; }
}
