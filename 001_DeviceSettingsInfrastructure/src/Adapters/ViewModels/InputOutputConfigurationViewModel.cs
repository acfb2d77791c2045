/*
 * Wraps a replaceable, observable list of input/output settings with an online-mode flag;
 * replacing the list raises a change notification.
 */
using System.Collections.ObjectModel;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class InputOutputConfigurationViewModel : ModifiableViewModel
{
    private ObservableCollection<InputOutputSettingsViewModel> _settings;
    private bool _isOnlineModeEnabled;

    public ObservableCollection<InputOutputSettingsViewModel> Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

    public InputOutputConfigurationViewModel(ObservableCollection<InputOutputSettingsViewModel> settings)
    {
        _settings = settings;
    }

    public bool IsOnlineModeEnabled
    {
        get => _isOnlineModeEnabled;
        set => SetProperty(ref _isOnlineModeEnabled, value);
    }

    /// <summary>
    /// The hash comes only from the settings, each a modifiable model, so the online-mode flag
    /// never affects it.
    /// </summary>
    public override IEnumerable<object> GetEqualityAttributes()
    {
        return Settings;
    }
}
