/*
 * Immutable name, id and component name for one selectable configuration; it does not override
 * GetHashCode, so it hashes by reference when a group includes it.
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
