/*
 * Gives true for a BitParameterViewModel, including any derived type, and false otherwise.
 */
using Avalonia.Data.Converters;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using System;
using System.Globalization;

namespace DeviceSettings.Infrastructure.Adapters.Converters;

public sealed class IsBitParameterConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value is not matched by the pattern, so it gives false.
        return value is BitParameterViewModel;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
