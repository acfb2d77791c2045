/*
 * Presenter message describing a mode switch: the new mode id, the catalog display name, the
 * configuration and configuration-group ids, and the parameters for the new mode.
 */
using DeviceSettings.Application.BoundaryObjects;
using System;
using System.Collections.Immutable;

namespace DeviceSettings.Application.Messages.DevicePresenter;

public sealed class ChangeMode : IDeviceEditorPresenterMessage
{
    public string CatalogDisplayName { get; }
    public string ConfigurationId { get; }
    public string ConfigurationGroupId { get; }
    public string NewModeId { get; }
    public ImmutableArray<ParameterData> NewParameters { get; }

    public ChangeMode(string newModeId, string catalogDisplayName, string configurationId, string configurationGroupId, ImmutableArray<ParameterData> newParameters)
    {
        // Each string is checked in turn, and the first null, empty or whitespace one throws
        // ArgumentException naming it; for example, a valid mode id with a blank
        // catalogDisplayName reports catalogDisplayName.
        if (String.IsNullOrWhiteSpace(newModeId))
        {
            throw new ArgumentException(null, nameof(newModeId));
        }

        if (String.IsNullOrWhiteSpace(catalogDisplayName))
        {
            throw new ArgumentException(null, nameof(catalogDisplayName));
        }

        if (String.IsNullOrWhiteSpace(configurationId))
        {
            throw new ArgumentException(null, nameof(configurationId));
        }

        if (String.IsNullOrWhiteSpace(configurationGroupId))
        {
            throw new ArgumentException(null, nameof(configurationGroupId));
        }

        NewModeId = newModeId;
        CatalogDisplayName = catalogDisplayName;
        ConfigurationId = configurationId;
        ConfigurationGroupId = configurationGroupId;
        // NewParameters is not checked, so an empty or default ImmutableArray is accepted.
        NewParameters = newParameters;
    }
}
