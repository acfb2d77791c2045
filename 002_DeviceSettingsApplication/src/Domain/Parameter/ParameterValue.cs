/*
 * Holds a parameter's optional set value beside its default. GetCurrentValue falls back to the
 * default when no value is set, and WithNewValue returns a new instance that keeps the same
 * default.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter;

using FunctionalProgramming;

public sealed class ParameterValue(Option<string> value, string defaultValue) : ValueObject<ParameterValue>
{
    public Option<string> Value { get; } = value;

    public string DefaultValue { get; } = defaultValue;

    public ParameterValue WithNewValue(Option<string> newValue) => new(newValue, DefaultValue);

    public string GetCurrentValue() => Value.Match(value => value, () => DefaultValue);

    public bool IsValueEqualDefault()
        => Value.Equals(DefaultValue, StringComparer.Ordinal);

    protected override IEnumerable<object?> GetEqualityAttributes()
    {
        yield return Value;
        yield return DefaultValue;
    }
}
