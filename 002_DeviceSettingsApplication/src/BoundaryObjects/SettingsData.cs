/*
 * Snapshot of a device's settings for display: the active configuration group and configuration,
 * the available modes with the current one, and the parameters.
 */
using FunctionalProgramming;

namespace DeviceSettings.Application.BoundaryObjects;

public sealed class SettingsData
{
    public string ConfigurationGroupId { get; }
    public string ConfigurationId { get; }
    public string CatalogDisplayName { get; }
    public ModeData CurrentMode { get; }
    public FList<ModeData> Modes { get; }
    public FList<ParameterData> Parameters { get; }

    /// <summary>
    /// Constructor parameters come in a different order from the property declarations, with modes
    /// and parameters first, so positional callers must follow this list.
    /// </summary>
    public SettingsData(FList<ModeData> modes,
        FList<ParameterData> parameters,
        string configurationGroupId,
        string configurationId,
        string catalogDisplayName,
        ModeData currentMode) =>
        (Modes, Parameters, ConfigurationGroupId, ConfigurationId, CatalogDisplayName, CurrentMode) =
        (modes, parameters, configurationGroupId, configurationId, catalogDisplayName, currentMode);
}
