/*
 * Maps one DiagnosticType value to its icon, using four images that callers must assign when the
 * converter is created because the properties are required.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using DeviceSettings.Application.BoundaryObjects;
using System;
using System.Globalization;

namespace DeviceSettings.Infrastructure.Adapters.Converters;

public sealed class DiagnosticTypeToIconConverter : IValueConverter
{
    public required IImage ErrorImage { get; set; }
    public required IImage WarningImage { get; set; }
    public required IImage InformationImage { get; set; }
    public required IImage HintImage { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The constant patterns match only a boxed DiagnosticType. An int, null or any other type
        // falls to the default case and yields null, so no icon is shown.
        return value switch
        {
            DiagnosticType.Error => ErrorImage,
            DiagnosticType.Warning => WarningImage,
            DiagnosticType.Information => InformationImage,
            DiagnosticType.Hint => HintImage,
            _ => null,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
