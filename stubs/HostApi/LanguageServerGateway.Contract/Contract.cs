// Stand-in for the host editor's language-server gateway contract: value controls, diagnostics and completion.
using System.Collections.Immutable;

namespace LanguageServerGateway.Contract;

/// <summary>
/// Each registered control is a one-line text (a channel value) checked against its channel
/// property. Ids unknown to the gateway make every call but RegisterControl fail.
/// </summary>
public interface ILanguageServerGateway
{
    Task<Guid> RegisterControl(ChannelProperty channelProperty, string value);
    Task UnregisterControl(Guid controlUId);
    Task TextChanged(Guid controlUId, string? newText);
    Task<ImmutableArray<Diagnostic>> PullDiagnostic(Guid controlUId);
    /// <summary>Completions at a zero-based character offset of the control's text.</summary>
    Task<ImmutableArray<CompletionItem>> GetCompletion(Guid controlUId, uint position);
}

/// <summary>What a control's text must be: a value of <see cref="TypeName"/> (e.g. BOOL, INT, REAL) within Min..Max.</summary>
public sealed class ChannelProperty
{
    public required string TypeName { get; init; }
    public string? Min { get; init; }
    public string? Max { get; init; }
    public ChannelMode Mode { get; init; }
}

public enum ChannelMode
{
    Reading,
    Writing,
}

public enum DiagnosticSeverity
{
    Error = 1,
    Warning = 2,
    Information = 3,
    Hint = 4,
}

public sealed record Diagnostic(DiagnosticSeverity Severity, string Message);

/// <summary>A completion proposal; accepting it puts <see cref="Name"/> in place of the TextEdit's range.</summary>
public sealed class CompletionItem
{
    public string? ImageSource { get; init; }
    public required string Name { get; init; }
    public required string Type { get; init; }
    public TextEdit? TextEdit { get; init; }
}

/// <summary>Where a completion goes: Range, or the LSP pair InsertRange / ReplaceRange.</summary>
public readonly record struct TextEdit(Range? Range, Range? InsertRange = null, Range? ReplaceRange = null);

public readonly record struct Range(Position Start, Position End);

/// <summary>Zero-based line and character.</summary>
public readonly record struct Position(int Line, int Character);
