// Part of the stand-in for the maker's control and theme library: a tooltip bubble with an arrow.
using Avalonia;
using Avalonia.Controls;

namespace Alta.Themes.Controls;

/// <summary>How an <see cref="ArrowToolTip"/> is coloured.</summary>
public enum ToolTipSeverity
{
    None,
    Error,
    Warning,
    Information,
    Hint,
}

/// <summary>
/// Tooltip content: a bubble with an arrow on its left side, coloured by <see cref="Severity"/>,
/// showing <see cref="Text"/> and/or its content. Meant as <c>ToolTip.Tip</c>; give the tooltip's
/// owner the style class <c>ArrowToolTip</c> so the surrounding ToolTip chrome is made invisible.
/// </summary>
public class ArrowToolTip : ContentControl
{
    public static readonly StyledProperty<ToolTipSeverity> SeverityProperty =
        AvaloniaProperty.Register<ArrowToolTip, ToolTipSeverity>(nameof(Severity));

    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<ArrowToolTip, string?>(nameof(Text));

    public ToolTipSeverity Severity
    {
        get => GetValue(SeverityProperty);
        set => SetValue(SeverityProperty, value);
    }

    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
