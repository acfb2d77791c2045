using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.DevicePresenter;
public sealed class EnableOnlineMode : IDeviceEditorPresenterMessage
{
    public EnableOnlineMode() { }
}
