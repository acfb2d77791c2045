/*
 * View model for one named configuration group: its selectable configurations, its input/output
 * settings and the selected configuration id. Settings are copied into an observable collection so
 * the view can track edits. Its hash is built from the equality attributes listed below.
 */
using System.Collections.ObjectModel;
using System.Collections.Immutable;
using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class ConfigurationGroupViewModel : ModifiableViewModel
{
    private string _name;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }
    public IImmutableList<ConfigurationViewModel> Configurations { get; }
    public ObservableCollection<InputOutputSettingsViewModel> Settings { get; set; }
    public string? CurrentConfigurationId { get; set; }
    public string ConfigurationGroupId { get; }
    public string ComponentName { get; }

    public ConfigurationGroupViewModel(
        string name, 
        IImmutableList<ConfigurationViewModel> configurations, 
        IImmutableList<InputOutputSettingsViewModel> settings, 
        string? currentConfigurationId,
        string configurationGroupId,
        string componentName)
    {
        _name = name;
        // A choice list is kept only when there is something to choose: with one configuration, or
        // none, the list is emptied.
        Configurations = configurations.Count >= 2
            ? configurations
            : ImmutableList.Create<ConfigurationViewModel>();
        // The immutable input is copied, so later edits to Settings do not touch the caller's
        // list.
        Settings = new ObservableCollection<InputOutputSettingsViewModel>(settings);
        ConfigurationGroupId = configurationGroupId;
        ComponentName = componentName;
        CurrentConfigurationId = currentConfigurationId;
    }

    /// <summary>
    /// Hash inputs come in this order: name, each configuration, each setting, current id, group
    /// id; ComponentName is left out, and since Settings and CurrentConfigurationId are settable,
    /// the hash can change after construction.
    /// </summary>
    public override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Name;

        foreach (var configuration in Configurations)
        {
            yield return configuration;
        }

        foreach (var setting in Settings)
        {
            yield return setting;
        }

        yield return CurrentConfigurationId;
        yield return ConfigurationGroupId;
    }
}
