/*
 * Messages for a device editor presenter, all implementing its message interface. MarkAsSaved and
 * UpdateTitle carry no data. The others carry new settings, or a parameter id, text and position
 * for a completion list.
 */
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.DevicePresenter;

public sealed class MarkAsSaved : IDeviceEditorPresenterMessage
{
}

public sealed class UpdateTitle : IDeviceEditorPresenterMessage
{
}

public sealed class ChangeConfiguration (
    FList<SettingsData> newSettings) : IDeviceEditorPresenterMessage
{
    public FList<SettingsData> NewSettings { get; } = newSettings;
}

public sealed class UpdateCompletionList(
    Guid parameterUId,
    string text,
    uint position) : IDeviceEditorPresenterMessage
{
    public Guid ParameterUId { get; } = parameterUId;
    public string Text { get; } = text;
    /// <summary>
    /// Reads the captured constructor argument, an unsigned value that cannot be negative.
    /// </summary>
    public uint Position => position;
}
