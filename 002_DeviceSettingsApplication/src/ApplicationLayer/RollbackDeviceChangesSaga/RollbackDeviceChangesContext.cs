/*
 * Holds the component id of the device whose changes are rolled back and the channel on which the
 * rollback result is returned. Both values are set once in the constructor and are read-only
 * afterwards.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.RollbackDeviceChangesSaga;

public readonly struct RollbackDeviceChangesContext
{
    public Guid DeviceComponentUId { get; }
    public IMessageChannel<RollbackComponentChangesResult> ReturnChannel { get; }

    public RollbackDeviceChangesContext(Guid deviceComponentUId,
        IMessageChannel<RollbackComponentChangesResult> returnChannel)
    {
        DeviceComponentUId = deviceComponentUId;
        ReturnChannel = returnChannel;
    }
}
