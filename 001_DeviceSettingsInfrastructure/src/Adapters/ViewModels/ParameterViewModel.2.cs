/*
 * Editable view of one device parameter, built from a ParameterData through From. Value and
 * Description raise property changes when set. The other fields are fixed at creation, with
 * missing text stored as empty strings.
 */
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class ParameterViewModel : ModifiableViewModel
{
    private string _value = string.Empty;
    private string _description = string.Empty;

    public Guid ParameterUId { get; init; }
    public string Name { get; init; } = string.Empty;

    public string Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }

    public string Mode { get; init; } = string.Empty;
    public string DataType { get; init; } = string.Empty;
    public string DefaultValue { get; init; } = string.Empty;
    public string MinValue { get; init; } = string.Empty;
    public string MaxValue { get; init; } = string.Empty;
    public required int ChannelId { get; init; }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    /// <summary>
    /// Converts boundary data into the view model: a missing Value becomes an empty string through
    /// GetOrElse, and each null text field is coalesced to empty, so no string property is ever
    /// null after conversion; ParameterUId and ChannelId are copied unchanged.
    /// </summary>
    public static ParameterViewModel From(ParameterData parameter)
        => new()
        {
            ParameterUId = parameter.ParameterUId,
            Name = parameter.Name,
            Value = parameter.Value.GetOrElse(() => string.Empty),
            Mode = parameter.Mode ?? string.Empty,
            DataType = parameter.DataType ?? string.Empty,
            DefaultValue = parameter.DefaultValue ?? string.Empty,
            MinValue = parameter.MinValue ?? string.Empty,
            MaxValue = parameter.MaxValue ?? string.Empty,
            Description = parameter.Description ?? string.Empty,
            ChannelId = parameter.ChannelId
        };

    /// <summary>
    /// Every field feeds the hash, including the editable Value and Description, so editing either
    /// one changes the hash.
    /// </summary>
    public override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return ParameterUId;
        yield return Name;
        yield return Value;
        yield return Description;
        yield return DataType;
        yield return DefaultValue;
        yield return MinValue;
        yield return MaxValue;
        yield return Mode;
        yield return ChannelId;
    }
}
