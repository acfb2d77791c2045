/*
 * Holds, as one immutable value, the inputs for swapping a device component's configuration: the
 * component, the UIds of the parameters being replaced, the target configuration and group ids,
 * and an editor presenter agent.
 */
using System;
using System.Collections.Immutable;
using AgentModel.Contract;
using DeviceSettings.Application.Messages.DevicePresenter;

namespace DeviceSettings.Application.ApplicationLayer.ChangeConfigurationSaga;

/// <summary>
/// `default(ChangeConfigurationContext)` has `Guid.Empty`, null strings and editor, and a default
/// `ImmutableArray` whose `Length` throws.
/// </summary>
public readonly struct ChangeConfigurationContext
{
    public Guid DeviceComponentUId { get; }
    public ImmutableArray<Guid> OldConfigurationParameterUIds { get; }
    public string NewConfigurationId { get; }
    public string ConfigurationGroupId { get; }
    public IAgent<IDeviceEditorPresenterMessage> Editor { get; }

    public ChangeConfigurationContext(
        Guid deviceComponentUId,
        ImmutableArray<Guid> oldConfigurationParameterUIds,
        string newConfigurationId,
        string configurationGroupId,
        IAgent<IDeviceEditorPresenterMessage> editor)
    {
        DeviceComponentUId = deviceComponentUId;
        // A default `ImmutableArray` is stored as is, so check `IsDefault` before reading it.
        OldConfigurationParameterUIds = oldConfigurationParameterUIds;
        NewConfigurationId = newConfigurationId;
        ConfigurationGroupId = configurationGroupId;
        Editor = editor;
    }
}
