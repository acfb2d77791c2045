/*
 * Decides whether a parameter location belongs to one device and to the configuration groups,
 * configurations and modes passed in. IsSatisfied always requires the location's device identifier
 * to match; when all three lists are empty that is the only test, otherwise the location must also
 * fit at least one group, configuration or mode. All identifier comparisons are ordinal.
 */
using AgentModel;

using DeviceSettings.Application.Domain.Device;

using FunctionalProgramming;

namespace DeviceSettings.Application.Domain.Parameter;

internal sealed class ParameterLocationSpecification(
    FList<ConfigurationGroup> configurationGroups, FList<Configuration> configurations, FList<InputOutputMode> modes, Guid deviceUId)
    : ISpecification<ParameterLocation>
{
    private readonly FList<ConfigurationGroup> _configurationGroups = configurationGroups;
    private readonly FList<Configuration> _configurations = configurations;
    private readonly FList<InputOutputMode> _modes = modes;
    private readonly Guid _deviceUId = deviceUId;

    public bool IsSatisfied(ParameterLocation location)
    {
        // This is Some only when all three lists are empty, e.g. a device with no groups,
        // configurations or modes accepts its parameters by device id alone.
        var matchesByDeviceOnly = Some(Unit.Default).Where(_
            => _configurationGroups.IsEmpty && _modes.IsEmpty && _configurations.IsEmpty);

        return matchesByDeviceOnly.Match(
            _ => IsCurrentDeviceParameter(location),
            () => IsAnySettingsSatisfied(location) && IsCurrentDeviceParameter(location));
    }

    private bool IsCurrentDeviceParameter(ParameterLocation location) => _deviceUId == location.DeviceUId;

    private bool IsAnySettingsSatisfied(ParameterLocation location)
        => IsConfigurationGroupParameter(location)
        || IsConfigurationParameter(location)
        || IsModeParameter(location);

    /// <summary>
    /// A group-level location has no configuration id and names one of the given groups.
    /// </summary>
    private bool IsConfigurationGroupParameter(ParameterLocation location)
        => location.ConfigurationId is null
        && _configurationGroups.Any(g => string.Equals(location.ConfigurationGroupId, g.Id, StringComparison.Ordinal));

    /// <summary>
    /// A configuration-level location has no mode id; only its configuration id is compared, not
    /// its group id.
    /// </summary>
    private bool IsConfigurationParameter(ParameterLocation location)
        => location.ModeId is null
        && _configurations.Any(config => string.Equals(location.ConfigurationId, config.Id, StringComparison.Ordinal));

    /// <summary>
    /// A mode-level location must equal a given mode's id and all three parts of that mode's
    /// location.
    /// </summary>
    private bool IsModeParameter(ParameterLocation location)
        => _modes.Any(m
            => string.Equals(location.ModeId, m.Id, StringComparison.Ordinal)
            && string.Equals(location.CatalogDisplayName, m.Location.CatalogDisplayName, StringComparison.Ordinal)
            && string.Equals(location.ConfigurationId, m.Location.ConfigurationId, StringComparison.Ordinal)
            && string.Equals(location.ConfigurationGroupId, m.Location.ConfigurationGroupId, StringComparison.Ordinal));
}
