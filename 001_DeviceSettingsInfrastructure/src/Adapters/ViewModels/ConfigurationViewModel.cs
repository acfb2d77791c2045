/*
 * Plain holder for a selectable configuration's name, id and component name; it keeps object's
 * reference-based hash, unlike the modifiable models.
 */
namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class ConfigurationViewModel
{
    public string Name { get; }

    public string ConfigurationId { get; }

    public string ComponentName { get; }

    public ConfigurationViewModel(string name, string configurationId, string componentName)
    {
        Name = name;
        ConfigurationId = configurationId;
        ComponentName = componentName;
    }
}
