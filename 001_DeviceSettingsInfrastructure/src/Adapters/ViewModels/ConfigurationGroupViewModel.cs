/*
 * Holds one configuration group for editing: the chosen configuration's name and id, the
 * configurations a user can switch between, and a live collection of input/output settings the
 * screen can change. The change hash is built by the base class from GetEqualityAttributes. It
 * walks the current name, every configuration and every setting, so editing a nested setting also
 * changes the group's hash.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class ConfigurationGroupViewModel : ModifiableViewModel
{
    private string _currentConfigurationName;
    private bool _hasErrors;

    public string CurrentConfigurationName
    {
        get => _currentConfigurationName;
        set => SetProperty(ref _currentConfigurationName, value);
    }

    public string DisplayName { get; }

    public IImmutableList<ConfigurationViewModel> Configurations { get; }

    public ObservableCollection<InputOutputSettingsViewModel> Settings { get; set; }

    public string CurrentConfigurationId { get; set; }

    public string ConfigurationGroupId { get; }

    public string ComponentName { get; }

    public bool HasErrors
    {
        get => _hasErrors;
        set => SetProperty(ref _hasErrors, value);
    }

    public ConfigurationGroupViewModel(
        string currentConfigurationName,
        string displayName,
        IImmutableList<ConfigurationViewModel> configurations,
        IImmutableList<InputOutputSettingsViewModel> settings,
        string currentConfigurationId,
        string configurationGroupId,
        string componentName)
    {
        _currentConfigurationName = currentConfigurationName;
        DisplayName = displayName;
        // One configuration or none leaves nothing to choose between, so the list becomes empty;
        // two or more are kept as given.
        Configurations = configurations.Count >= 2 ? configurations : [];
        Settings = new ObservableCollection<InputOutputSettingsViewModel>(settings);
        ConfigurationGroupId = configurationGroupId;
        ComponentName = componentName;
        CurrentConfigurationId = currentConfigurationId;
    }

    /// <summary>
    /// DisplayName, ComponentName and HasErrors are left out, so changing them never marks the
    /// group as modified.
    /// </summary>
    public override IEnumerable<object> GetEqualityAttributes()
    {
        yield return CurrentConfigurationName;

        foreach (var config in Configurations)
        {
            yield return config;
        }

        foreach (var setting in Settings)
        {
            yield return setting;
        }

        yield return CurrentConfigurationId;
        yield return ConfigurationGroupId;
    }
}
