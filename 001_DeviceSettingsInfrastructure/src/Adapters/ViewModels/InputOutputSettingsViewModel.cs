/*
 * Holds one input/output channel's settings: its selectable modes, the chosen mode and its
 * parameters, which are always kept sorted by name.
 */
using System.Collections.Immutable;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class InputOutputSettingsViewModel : ModifiableViewModel
{
    private List<BaseParameterViewModel> _parameters = new List<BaseParameterViewModel>();

    public string Name { get; }

    public ModeViewModel? CurrentMode { get; set; }

    public IImmutableList<ModeViewModel> Modes { get; }

    public string ConfigurationId { get; }

    public string ConfigurationGroupId { get; }

    public List<BaseParameterViewModel> Parameters
    {
        get => _parameters;
        // The hash depends on order, so sorting here gives the same hash however the parameters
        // arrive; the sorted copy also replaces the caller's list.
        set => SetProperty(ref _parameters, value.OrderBy(p => p.Name).ToList());
    }

    public InputOutputSettingsViewModel(
        string name,
        IImmutableList<ModeViewModel> modes,
        IEnumerable<BaseParameterViewModel> parameters,
        string configurationId,
        string configurationGroupId,
        ModeViewModel currentMode)
    {
        Name = name;
        // A null list or a single mode gives nothing to switch between, so it becomes empty.
        Modes = modes != null && modes.Count >= 2 ? modes : ImmutableList.Create<ModeViewModel>();
        // Assigning through the property rather than the field makes the initial list sorted as
        // well.
        Parameters = parameters.ToList();
        ConfigurationId = configurationId;
        ConfigurationGroupId = configurationGroupId;
        CurrentMode = currentMode;
    }

    public override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Name;

        // CurrentMode may be null; the base hash then adds 0 for it.
        yield return CurrentMode;

        foreach (var mode in Modes)
        {
            yield return mode;
        }

        foreach (var parameter in Parameters)
        {
            yield return parameter;
        }

        yield return ConfigurationId;
        yield return ConfigurationGroupId;
    }
}
