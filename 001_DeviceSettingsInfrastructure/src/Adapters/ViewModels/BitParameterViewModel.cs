/*
 * A single bit of a bit mask, built from boundary data the same way as its parent but with no
 * child list and no expand or error state of its own.
 */
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class BitParameterViewModel : BaseParameterViewModel
{
    /// <summary>
    /// Null texts and a missing Value fall back to empty strings, so bindings never see null.
    /// </summary>
    public static BitParameterViewModel From(BitParameterData parameter)
    {
        return new BitParameterViewModel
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
            ChannelId = parameter.Channel.ChannelId
        };
    }
    
    /// <summary>
    /// Compared to the mask's list, ChannelId and Diagnostics are left out, so they don't take part
    /// in the comparison.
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
    }
}
