/*
 * Plain carrier for one configuration's display name, id and name, all fixed at construction.
 */
namespace DeviceSettings.Application.BoundaryObjects;

public sealed class ConfigurationData(string displayName, string configurationId, string name)
{
	public string DisplayName { get; } = displayName;
	
	public string ConfigurationId { get; } = configurationId;
	
	public string Name { get; } = name;
}
