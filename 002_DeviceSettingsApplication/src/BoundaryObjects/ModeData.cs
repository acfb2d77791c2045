/*
 * Display record for a mode, naming the component it belongs to.
 */
namespace DeviceSettings.Application.BoundaryObjects;

public sealed class ModeData
{
    public string Name { get; }
    public string ModeId { get; }
    public string ComponentName { get; }

    public ModeData(string name, string modeId, string componentName) =>
        (Name, ModeId, ComponentName) =
        (name, modeId, componentName);
}
