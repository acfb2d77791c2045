/*
 * Carries the device component identifier and its presenter agent into editor initialization as one
 * immutable value.
 */
using AgentModel.Contract;
using DeviceSettings.Application.Messages.DevicePresenter;

namespace DeviceSettings.Application.ApplicationLayer.InitializeEditorSaga;

public readonly struct InitializeEditorContext
{
	/// Идентификатор устройства.
	public Guid DeviceComponentUId { get; }

	/// Агент представления устройства.
	public IAgent<IDeviceEditorPresenterMessage> DevicePresenter { get; }

	/// Конструктор.
	public InitializeEditorContext(Guid deviceComponentUId, IAgent<IDeviceEditorPresenterMessage> devicePresenter)
	{
		// Both values are stored unchecked, so a null presenter is kept as given.
		this.DeviceComponentUId = deviceComponentUId;
		this.DevicePresenter = devicePresenter;
	}
}
