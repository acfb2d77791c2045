/*
 * Carries a request to switch the mode inside one configuration of a configuration group. It names
 * the group, the configuration, the catalog display name, the new mode id and the parameters that
 * go with it. None of the four strings may be null, empty or whitespace, or the constructor throws
 * ArgumentException naming that argument.
 */
using DeviceSettings.Application.BoundaryObjects;
using System.Collections.Immutable;

namespace DeviceSettings.Application.Messages.InputOutputConfigurationPresenter;

public sealed class ChangeMode
{
    public string CatalogDisplayName { get; }
    public string ConfigurationId { get; }
    public string ConfigurationGroupId { get; }
    public string NewModeId { get; }
    public ImmutableArray<ParameterData> NewParameters { get; }

    public ChangeMode(
        string newModeId,
        string catalogDisplayName,
        string configurationId,
        string configurationGroupId,
        ImmutableArray<ParameterData> newParameters)
    {
        if (string.IsNullOrWhiteSpace(newModeId))
            throw new ArgumentException(null, nameof(newModeId));
        if (string.IsNullOrWhiteSpace(catalogDisplayName))
            throw new ArgumentException(null, nameof(catalogDisplayName));
        if (string.IsNullOrWhiteSpace(configurationId))
            throw new ArgumentException(null, nameof(configurationId));
        if (string.IsNullOrWhiteSpace(configurationGroupId))
            throw new ArgumentException(null, nameof(configurationGroupId));

        NewModeId = newModeId;
        CatalogDisplayName = catalogDisplayName;
        ConfigurationId = configurationId;
        ConfigurationGroupId = configurationGroupId;
        // The parameter array is stored without checks and may be empty or default.
        NewParameters = newParameters;
    }
}
