/*
 * Display record for a configuration group that holds its configurations and which one is current.
 * Only Name is browsable in a property grid; the other values are hidden but available to code.
 */
using System.Collections.Immutable;
using System.ComponentModel;

namespace DeviceSettings.Application.BoundaryObjects;

public sealed class ConfigurationGroupData
{
    [Browsable(false)]
    public string DisplayName { get; }
    [Browsable(false)]
    public IImmutableList<ConfigurationData> Configurations { get; }
    [Browsable(false)]
    public string CurrentConfigurationName { get; }
    [Browsable(false)]
    public string CurrentConfigurationId { get; }
    [Browsable(false)]
    public string ConfigurationGroupId { get; }
    public string Name { get; }

    /// <summary>
    /// The constructor takes currentConfigurationId before configurationGroupId and name before
    /// currentConfigurationName, which is not the property order, so positional callers must follow
    /// the parameter list.
    /// </summary>
    public ConfigurationGroupData(string displayName, IImmutableList<ConfigurationData> configurations, string currentConfigurationId, string configurationGroupId, string name, string currentConfigurationName) =>
        (DisplayName, Configurations, CurrentConfigurationId, ConfigurationGroupId, Name, CurrentConfigurationName) =
        (displayName, configurations, currentConfigurationId, configurationGroupId, name, currentConfigurationName);
}
