/*
 * Carries the inputs of a parameter property change: the device component identifier, the device
 * editor presenter agent and the new property value as a string, all fixed at construction.
 */
using AgentModel.Contract;
using DeviceSettings.Application.Messages.DevicePresenter;

namespace DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;

public readonly struct ChangeParameterPropertyContext
{
    public Guid DeviceComponentUId { get; }

    public IAgent<IDeviceEditorPresenterMessage> DevicePresenter { get; }

    public string NewPropertyValue { get; }

    public ChangeParameterPropertyContext(
        Guid deviceComponentUId,
        IAgent<IDeviceEditorPresenterMessage> devicePresenter,
        string newPropertyValue)
    {
        DeviceComponentUId = deviceComponentUId;
        DevicePresenter = devicePresenter;
        NewPropertyValue = newPropertyValue;
    }
}
