/*
 * Shared bindable state for a parameter. Identity and channel details are set once through
 * init-only properties, while Value, Description and Diagnostics can change and raise
 * notifications through SetProperty. Optional texts start as empty strings rather than null.
 * Derived types override GetEqualityAttributes to list the values that define them.
 */
using System.Collections.Immutable;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal abstract class BaseParameterViewModel : ModifiableViewModel
{
    private string _value = string.Empty;

    private string _description = string.Empty;

    /// <summary>
    /// Starts as Empty rather than default, because a default ImmutableArray throws when
    /// enumerated.
    /// </summary>
    private ImmutableArray<DiagnosticViewModel> _diagnostics = ImmutableArray<DiagnosticViewModel>.Empty;

    public required Guid ParameterUId { get; init; }
        
    public required string Name { get; init; }
        
    public required string Mode { get; init; }
        
    public required string DataType { get; init; }

    public string Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }
        
    public string DefaultValue { get; init; } = string.Empty;
        
    public string MinValue { get; init; } = String.Empty;
        
    public string MaxValue { get; init; } = String.Empty;
        
    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public required int ChannelId { get; init; }

    public ImmutableArray<DiagnosticViewModel> Diagnostics
    {
        get => _diagnostics;
        set => SetProperty(ref _diagnostics, value);
    }
}
