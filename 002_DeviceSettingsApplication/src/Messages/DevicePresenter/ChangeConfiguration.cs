/*
 * Presenter message whose only payload is an FList of SettingsData; the list is stored as given,
 * including an empty one.
 */
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.DevicePresenter;
public sealed class ChangeConfiguration(FList<SettingsData> newSettings) : IDeviceEditorPresenterMessage
{
    /// <summary>
    ///  New settings that shall be changed (adding or removing parameter)
    /// </summary>
    public FList<SettingsData> NewSettings { get; } = newSettings;
}
