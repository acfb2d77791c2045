// Part of the stand-in for the maker's control and theme library: the data a completion box shows and inserts.

namespace Alta.Themes.Controls.CompletionBox;

/// <summary>A zero-based position in the text: line and character offset in that line.</summary>
public readonly record struct Position
{
    public Position(uint line, uint character)
    {
        Line = line;
        Character = character;
    }

    /// <summary>Convenience for callers whose positions are signed; negative values become 0.</summary>
    public Position(int line, int character) : this((uint)Math.Max(0, line), (uint)Math.Max(0, character))
    {
    }

    public uint Line { get; }
    public uint Character { get; }
}

/// <summary>A span of text from <see cref="Start"/> (inclusive) to <see cref="End"/> (exclusive).</summary>
public readonly record struct Range(Position Start, Position End);

/// <summary>Where an accepted item goes: <see cref="Range"/>, else <see cref="ReplaceRange"/>, else <see cref="InsertRange"/>.</summary>
public sealed class TextEdit(Range? range, Range? insertRange, Range? replaceRange)
{
    public Range? Range { get; } = range;
    public Range? InsertRange { get; } = insertRange;
    public Range? ReplaceRange { get; } = replaceRange;

    /// <summary>The range an accepted item replaces, or null when none is given.</summary>
    public Range? Effective => Range ?? ReplaceRange ?? InsertRange;
}

/// <summary>One entry of the completion list: optional icon, the inserted name and a type/detail text.</summary>
public class CompletionItemData(object? imageSource, string name, string type, TextEdit? textEdit)
{
    public object? ImageSource { get; } = imageSource;
    public string Name { get; } = name;
    public string Type { get; } = type;
    public TextEdit? TextEdit { get; } = textEdit;

    public override string ToString() => Name;
}
