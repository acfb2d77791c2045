/*
 * Display record for one configuration; only Name is browsable, while the display name and id stay
 * hidden.
 */
using System.ComponentModel;

namespace DeviceSettings.Application.BoundaryObjects;

public sealed class ConfigurationData
{
    [Browsable(false)]
    public string DisplayName { get; }
    [Browsable(false)]
    public string ConfigurationId { get; }
    public string Name { get; }

    public ConfigurationData(string displayName, string configurationId, string name) =>
        (DisplayName, ConfigurationId, Name) =
        (displayName, configurationId, name);
}
