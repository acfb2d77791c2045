// Stand-in for the host editor's language-server gateway: an in-process checker for channel values.
using System.Collections.Immutable;
using System.Globalization;
using System.Numerics;

namespace LanguageServerGateway.Contract;

/// <summary>
/// Keeps one text per control and answers from its channel property. Empty text is allowed (the
/// module's default applies). BOOL takes TRUE/FALSE (also 0/1, any case); the IEC integer types
/// (SINT..ULINT, BYTE..LWORD) take decimal integers in the type's range; REAL/LREAL take invariant
/// decimal numbers. Min/Max narrow the range when they parse as the type. Other type names are
/// not checked and get no completions.
/// </summary>
public sealed class InMemoryLanguageServerGateway : ILanguageServerGateway
{
    private readonly Dictionary<Guid, (ChannelProperty Property, string Text)> _controls = new();

    public Task<Guid> RegisterControl(ChannelProperty channelProperty, string value)
    {
        ArgumentNullException.ThrowIfNull(channelProperty);
        var controlUId = Guid.NewGuid();
        lock (_controls)
            _controls.Add(controlUId, (channelProperty, value ?? string.Empty));
        return Task.FromResult(controlUId);
    }

    public Task UnregisterControl(Guid controlUId)
    {
        lock (_controls)
            if (!_controls.Remove(controlUId))
                throw UnknownControl(controlUId);
        return Task.CompletedTask;
    }

    public Task TextChanged(Guid controlUId, string? newText)
    {
        lock (_controls)
            _controls[controlUId] = (Get(controlUId).Property, newText ?? string.Empty);
        return Task.CompletedTask;
    }

    public Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid controlUId)
    {
        var (property, text) = Get(controlUId);
        var error = ValueType.Of(property)?.Check(text.Trim());
        return Task.FromResult(error is null ? ImmutableArray<Diagnostic>.Empty : [new Diagnostic(DiagnosticSeverity.Error, error)]);
    }

    public Task<ImmutableArray<CompletionItem>> GetCompletion(Guid controlUId, uint position)
    {
        var (property, text) = Get(controlUId);
        var caret = (int)Math.Min(position, (uint)text.Length);
        var prefix = text[..caret].TrimStart();
        var edit = new TextEdit(new Range(new Position(0, caret - prefix.Length), new Position(0, caret)));

        var items = (ValueType.Of(property)?.Proposals() ?? [])
            .Where(proposal => proposal.Value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .DistinctBy(proposal => proposal.Value)
            .Select(proposal => new CompletionItem { Name = proposal.Value, Type = proposal.Detail, TextEdit = edit })
            .ToImmutableArray();
        return Task.FromResult(items);
    }

    private (ChannelProperty Property, string Text) Get(Guid controlUId)
    {
        lock (_controls)
            return _controls.TryGetValue(controlUId, out var control) ? control : throw UnknownControl(controlUId);
    }

    private static InvalidOperationException UnknownControl(Guid controlUId) =>
        new($"Control {controlUId} is not registered.");

    /// <summary>Checking and proposals for one channel type.</summary>
    private abstract class ValueType
    {
        /// <summary>Error message for a trimmed text, or null when it is acceptable.</summary>
        public abstract string? Check(string text);

        public abstract IEnumerable<(string Value, string Detail)> Proposals();

        public static ValueType? Of(ChannelProperty property)
        {
            var name = property.TypeName?.Trim().ToUpperInvariant() ?? string.Empty;
            return name switch
            {
                "BOOL" => new BoolType(),
                "SINT" => Integer(name, sbyte.MinValue, sbyte.MaxValue),
                "INT" => Integer(name, short.MinValue, short.MaxValue),
                "DINT" => Integer(name, int.MinValue, int.MaxValue),
                "LINT" => Integer(name, long.MinValue, long.MaxValue),
                "USINT" or "BYTE" => Integer(name, byte.MinValue, byte.MaxValue),
                "UINT" or "WORD" => Integer(name, ushort.MinValue, ushort.MaxValue),
                "UDINT" or "DWORD" => Integer(name, uint.MinValue, uint.MaxValue),
                "ULINT" or "LWORD" => Integer(name, ulong.MinValue, ulong.MaxValue),
                "REAL" => new NumberType<double>(name, -float.MaxValue, float.MaxValue, NumberStyles.Float, property),
                "LREAL" => new NumberType<double>(name, double.MinValue, double.MaxValue, NumberStyles.Float, property),
                _ => null,
            };

            ValueType Integer(string type, BigInteger min, BigInteger max) =>
                new NumberType<BigInteger>(type, min, max, NumberStyles.AllowLeadingSign, property);
        }
    }

    private sealed class BoolType : ValueType
    {
        private static readonly string[] Literals = ["TRUE", "FALSE", "1", "0"];

        public override string? Check(string text) =>
            text.Length == 0 || Literals.Contains(text, StringComparer.OrdinalIgnoreCase)
                ? null
                : $"'{text}' is not a BOOL value; expected TRUE or FALSE.";

        public override IEnumerable<(string Value, string Detail)> Proposals() => [("TRUE", "BOOL"), ("FALSE", "BOOL")];
    }

    /// <summary>A numeric type whose range is the type's own, narrowed by the channel's Min/Max.</summary>
    private sealed class NumberType<T> : ValueType where T : struct, INumber<T>
    {
        private readonly string _name;
        private readonly NumberStyles _styles;
        private readonly T _min;
        private readonly T _max;

        public NumberType(string name, T typeMin, T typeMax, NumberStyles styles, ChannelProperty property)
        {
            _name = name;
            _styles = styles;
            _min = Parse(property.Min) is { } min && min > typeMin && min <= typeMax ? min : typeMin;
            _max = Parse(property.Max) is { } max && max < typeMax && max >= _min ? max : typeMax;
        }

        public override string? Check(string text)
        {
            if (text.Length == 0)
                return null;
            if (Parse(text) is not { } value)
                return $"'{text}' is not a valid {_name} value.";
            if (value < _min || value > _max)
                return $"{text} is out of range: {_name} value must be between {Format(_min)} and {Format(_max)}.";
            return null;
        }

        public override IEnumerable<(string Value, string Detail)> Proposals()
        {
            yield return (Format(_min), $"{_name} minimum");
            yield return (Format(_max), $"{_name} maximum");
            if (_min <= T.Zero && T.Zero <= _max)
                yield return (Format(T.Zero), $"{_name} zero");
        }

        private T? Parse(string? text) =>
            T.TryParse(text?.Trim(), _styles, CultureInfo.InvariantCulture, out var value) && T.IsFinite(value)
                ? value
                : default(T?);

        private static string Format(T value) => value.ToString(null, CultureInfo.InvariantCulture);
    }
}
