/*
 * Marks the messages that a device editor presenter handles.
 */
namespace DeviceSettings.Application.Messages.DevicePresenter;

public interface IDeviceEditorPresenterMessage;
