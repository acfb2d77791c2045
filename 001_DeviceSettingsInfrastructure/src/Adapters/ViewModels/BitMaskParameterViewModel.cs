/*
 * A parameter made of bits: it adds a list of child bit view models, plus UI state for expanding
 * the list and flagging bit errors. From copies boundary data, replaces missing texts with empty
 * strings and builds one child per bit in the same order. GetEqualityAttributes yields the
 * parameter's own fields and then every child, so a change to any bit changes the result, while
 * IsExpanded and HasBitErrors never enter it.
 */
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal class BitMaskParameterViewModel : BaseParameterViewModel
{
    private bool _isExpanded;
    private bool _hasBitErrors;

    public required List<BitParameterViewModel> BitParameters { get; init; }
    
    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public bool HasBitErrors
    {
        get => _hasBitErrors;
        set => SetProperty(ref _hasBitErrors, value);
    }
    
    /// <summary>
    /// A missing Value becomes an empty string through GetOrElse; the expanded state is taken from
    /// the data, and the children are mapped one to one.
    /// </summary>
    public static BitMaskParameterViewModel From(BitMaskParameterData parameter)
    {
        return new BitMaskParameterViewModel
        {
            ParameterUId = parameter.ParameterUId,
            Name = parameter.Name,
            Value = parameter.Value.GetOrElse(() => string.Empty),
            Mode = parameter.Channel.Mode ?? string.Empty,
            DataType = parameter.Channel.DataType ?? string.Empty,
            DefaultValue = parameter.DefaultValue ?? string.Empty,
            MaxValue = parameter.Channel.MaxValue.DefaultIfEmpty(),
            MinValue = parameter.Channel.MinValue.DefaultIfEmpty(),
            Description = parameter.Description ?? string.Empty,
            ChannelId = parameter.Channel.ChannelId,
            IsExpanded = parameter.IsExpanded,
            BitParameters = parameter.BitParameters.Select(BitParameterViewModel.From).ToList()
        };
    }
    
    /// <summary>
    /// Children are yielded as whole objects, so comparing them relies on their own equality;
    /// Diagnostics and the expand and error flags are left out.
    /// </summary>
    public override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return ParameterUId;
        yield return Name;
        yield return Value;
        yield return Description;
        yield return DataType;
        yield return DefaultValue;
        yield return MaxValue;
        yield return MinValue;
        yield return Mode;
        yield return ChannelId;

        foreach (var bitParameter in BitParameters)
            yield return bitParameter;
    }
}
