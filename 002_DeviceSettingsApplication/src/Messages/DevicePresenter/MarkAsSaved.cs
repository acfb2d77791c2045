/*
 * Payload-free presenter message; its type alone signals the request.
 */
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.DevicePresenter;
public sealed class MarkAsSaved : IDeviceEditorPresenterMessage
{
    public MarkAsSaved() { }
}
