/*
 * Builds a parameter model from application-layer parameter data and lists the ten values that
 * make up its change hash.
 */
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class ParameterViewModel : BaseParameterViewModel
{
    public static ParameterViewModel From(ParameterData parameter)
    {
        // Missing values become empty strings: Value through GetOrElse when absent, and Mode,
        // DataType, DefaultValue and Description when null. The limits go through
        // Translator.DefaultIfEmpty, and ChannelId is copied as is.
        return new ParameterViewModel
        {
            ParameterUId = parameter.ParameterUId,
            Name = parameter.Name,
            Value = parameter.Value.GetOrElse(() => string.Empty),
            Mode = parameter.Channel.Mode ?? string.Empty,
            DataType = parameter.Channel.DataType ?? string.Empty,
            DefaultValue = parameter.DefaultValue ?? string.Empty,
            MaxValue = Translator.DefaultIfEmpty(parameter.Channel.MaxValue),
            MinValue = Translator.DefaultIfEmpty(parameter.Channel.MinValue),
            Description = parameter.Description ?? string.Empty,
            ChannelId = parameter.Channel.ChannelId,
        };
    }

    /// <summary>
    /// A change to any of these, such as a user editing Value, changes the hash and marks the
    /// parameter as modified.
    /// </summary>
    public override IEnumerable<object> GetEqualityAttributes()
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
    }
}
