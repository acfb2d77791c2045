/*
 * Top-level model for one device: its configuration groups, the group currently shown, and whether
 * online mode is on.
 */
using System.Collections.Immutable;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class DeviceViewModel : ModifiableViewModel
{
    private bool _isOnlineModeEnabled;
    /// <summary>
    /// Starts as null despite its type, so CurrentGroup must be assigned before anything reads it.
    /// </summary>
    private ConfigurationGroupViewModel _currentGroup = null!;

    public IImmutableList<ConfigurationGroupViewModel> ConfigurationGroups { get; set; } = [];

    public ConfigurationGroupViewModel CurrentGroup
    {
        get => _currentGroup;
        set => SetProperty(ref _currentGroup, value);
    }

    public bool IsOnlineModeEnabled
    {
        get => _isOnlineModeEnabled;
        set => SetProperty(ref _isOnlineModeEnabled, value);
    }

    public DeviceViewModel(bool isOnlineModeEnabled)
    {
        IsOnlineModeEnabled = isOnlineModeEnabled;
    }

    /// <summary>
    /// Only the groups feed the hash, so switching CurrentGroup or toggling online mode never
    /// counts as a modification.
    /// </summary>
    public override IEnumerable<object> GetEqualityAttributes()
    {
        return ConfigurationGroups;
    }
}
