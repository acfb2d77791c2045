/*
 * Reports that a presenter was created for a component and carries the agent that accepts device
 * editor presenter messages.
 */
using AgentModel.Contract;

namespace DeviceSettings.Application.Messages.PresenterManager;

public sealed class DevicePresenterCreated(
    Guid componentUId,
    IAgent<DevicePresenter.IDeviceEditorPresenterMessage> devicePresenter)
{
    public Guid ComponentUId { get; } = componentUId;
    public IAgent<DevicePresenter.IDeviceEditorPresenterMessage> DevicePresenter { get; } = devicePresenter;
}
