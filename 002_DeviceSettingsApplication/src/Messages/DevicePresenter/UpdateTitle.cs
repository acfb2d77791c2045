/*
 * Payload-free presenter message; no title text travels with it.
 */
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.DevicePresenter;
public sealed class UpdateTitle : IDeviceEditorPresenterMessage
{
    public UpdateTitle() { }
}
