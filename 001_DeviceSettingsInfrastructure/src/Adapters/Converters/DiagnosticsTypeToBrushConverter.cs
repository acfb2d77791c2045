/*
 * Turns a collection of diagnostic view models into one brush, so a row with several diagnostics
 * still gets a single color. The four brushes are styled properties on an AvaloniaObject, so they
 * can be set or bound from XAML. Convert reduces the collection to one DiagnosticType and the
 * switch maps that type to its brush. ConvertBack throws, so the converter only works in one-way
 * bindings.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;

namespace DeviceSettings.Infrastructure.Adapters.Converters;

public sealed class DiagnosticsTypeToBrushConverter : AvaloniaObject, IValueConverter
{
    public static readonly StyledProperty<IBrush> ErrorBrushProperty =
        AvaloniaProperty.Register<DiagnosticsTypeToBrushConverter, IBrush>(nameof(ErrorBrush));

    public static readonly StyledProperty<IBrush> WarningBrushProperty =
        AvaloniaProperty.Register<DiagnosticsTypeToBrushConverter, IBrush>(nameof(WarningBrush));

    public static readonly StyledProperty<IBrush> HintBrushProperty =
        AvaloniaProperty.Register<DiagnosticsTypeToBrushConverter, IBrush>(nameof(HintBrush));

    public static readonly StyledProperty<IBrush> InformationBrushProperty =
        AvaloniaProperty.Register<DiagnosticsTypeToBrushConverter, IBrush>(nameof(InformationBrush));

    public IBrush ErrorBrush
    {
        get => GetValue(ErrorBrushProperty);
        set => SetValue(ErrorBrushProperty, value);
    }
    public IBrush WarningBrush
    {
        get => GetValue(WarningBrushProperty);
        set => SetValue(WarningBrushProperty, value);
    }

    public IBrush HintBrush
    {
        get => GetValue(HintBrushProperty);
        set => SetValue(HintBrushProperty, value);
    }

    public IBrush InformationBrush
    {
        get => GetValue(InformationBrushProperty);
        set => SetValue(InformationBrushProperty, value);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A default (uninitialized) ImmutableArray, an empty one, null, or any other collection
        // type such as a List all give null, so no brush is applied.
        if (value is not ImmutableArray<DiagnosticViewModel> { IsDefaultOrEmpty: false } diagnosticViewModels)
        {
            return null;
        }

        // Min compares the enum's underlying values, so the member with the smallest value wins
        // for the whole array. A single-element array simply yields that element's type.
        DiagnosticType diagnosticType = diagnosticViewModels.Min(d => d.Type);
        // A type with no case here, or a brush property that was never set, yields null.
        return diagnosticType switch
        {
            DiagnosticType.Error => ErrorBrush,
            DiagnosticType.Warning => WarningBrush,
            DiagnosticType.Hint => HintBrush,
            DiagnosticType.Information => InformationBrush,
            _ => null,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Always throws, so a two-way binding that tries to write back fails.
        throw new NotSupportedException();
    }
}
