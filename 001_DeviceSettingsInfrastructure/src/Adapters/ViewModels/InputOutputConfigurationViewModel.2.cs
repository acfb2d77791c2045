/*
 * Wraps an observable list of input/output settings whose replacement raises a property change.
 * Its equality attributes are simply the settings in order, so the hash follows each setting's own
 * hash.
 */
using System.Collections.ObjectModel;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class InputOutputConfigurationViewModel : ModifiableViewModel
{
    private ObservableCollection<InputOutputSettingsViewModel> _settings;
    public ObservableCollection<InputOutputSettingsViewModel> Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

    public InputOutputConfigurationViewModel(ObservableCollection<InputOutputSettingsViewModel> settings)
    {
        _settings = settings;
    }

    public override IEnumerable<object?> GetEqualityAttributes()
    {
        return Settings;
    }
}
