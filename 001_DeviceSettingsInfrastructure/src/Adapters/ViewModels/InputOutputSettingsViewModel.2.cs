/*
 * View model for one input/output setting: its name, available modes, selected mode, parameters
 * and the configuration and group it belongs to. Parameters are held in a list whose replacement
 * raises a property change. The hash covers everything that describes the setting.
 */
using System.Collections.Immutable;
using System.Linq;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class InputOutputSettingsViewModel : ModifiableViewModel
{
    public string Name { get; }
    public ModeViewModel CurrentMode { get; set; }
    public IImmutableList<ModeViewModel> Modes { get; }
    public string ConfigurationId { get; }
    public string ConfigurationGroupId { get; }

    public List<ParameterViewModel> Parameters
    {
        get => _parameters;
        set => SetProperty(ref _parameters, value);
    }

    private List<ParameterViewModel> _parameters = new();

    public InputOutputSettingsViewModel(
        string name,
        IImmutableList<ModeViewModel> modes,
        IEnumerable<ParameterViewModel> parameters,
        string configurationId,
        string configurationGroupId,
        ModeViewModel currentMode
        )
    {
        Name = name;
        // As with configuration groups, a mode list is kept only when there are at least two
        // modes; null, empty or single-mode input becomes an empty list, while CurrentMode still
        // holds the given mode.
        Modes = modes is { Count: >= 2} 
            ? modes
            : ImmutableList.Create<ModeViewModel>();
        // The parameter sequence is materialized once here, so a lazy source is enumerated only at
        // construction.
        Parameters = parameters.ToList();
        ConfigurationId = configurationId;
        ConfigurationGroupId = configurationGroupId;
        CurrentMode = currentMode;
    }

    /// <summary>
    /// Order matters for the hash: name, current mode, each mode, each parameter, then both ids;
    /// CurrentMode is settable, so changing it changes the hash.
    /// </summary>
    public override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Name;
        yield return CurrentMode;

        foreach (var mode in Modes)
        {
            yield return mode;
        }

        foreach (var parameterViewModel in Parameters)
        {
            yield return parameterViewModel;
        }

        yield return ConfigurationId;
        yield return ConfigurationGroupId;
    }
}
