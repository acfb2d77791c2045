/*
 * Carrier for one mode's name, id and component name, fixed at construction.
 */
namespace DeviceSettings.Application.BoundaryObjects;

public sealed class ModeData(string name, string modeId, string componentName)
{
	public string Name { get; } = name;
	public string ModeId { get; } = modeId;
	public string ComponentName { get; } = componentName;
}
