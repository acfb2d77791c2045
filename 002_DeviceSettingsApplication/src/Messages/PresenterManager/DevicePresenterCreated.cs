/*
 * Presenter-manager message pairing a component id with an agent that accepts only
 * IDeviceEditorPresenterMessage, the interface the DevicePresenter messages implement.
 */
using AgentModel.Contract;
using DeviceSettings.Application.Messages.DevicePresenter;
using System;

namespace DeviceSettings.Application.Messages.PresenterManager;

public sealed class DevicePresenterCreated(Guid componentUId, IAgent<IDeviceEditorPresenterMessage> devicePresenter)
{
    public Guid ComponentUId { get; } = componentUId;

    public IAgent<IDeviceEditorPresenterMessage> DevicePresenter { get; } = devicePresenter;
}
