using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.DevicePresenter;
public sealed class DisableOnlineMode : IDeviceEditorPresenterMessage
{
    public DisableOnlineMode() { }
}
