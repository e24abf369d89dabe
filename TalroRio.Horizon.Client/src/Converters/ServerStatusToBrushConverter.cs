/*
 * Maps a tri-state status to a brush: true to the application's SuccessBrush resource, false to
 * ErrorBrush, and null or any non-boolean value to WarningBrush. Each falls back to stock green,
 * red or yellow when there is no application or the resource is missing or not a brush.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts a nullable boolean status to a brush color.
/// </summary>
public class ServerStatusToBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var flag = value as bool?;
        return flag.HasValue
            ? flag.Value ? Avalonia.Application.Current?.FindResource("SuccessBrush") as IBrush ?? Brushes.Green :
                           Avalonia.Application.Current?.FindResource("ErrorBrush") as IBrush ?? Brushes.Red
            : Avalonia.Application.Current?.FindResource("WarningBrush") as IBrush ?? Brushes.Yellow;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
