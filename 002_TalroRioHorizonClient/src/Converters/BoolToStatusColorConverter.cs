using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// true gives the success brush, anything else the error brush; fixed colours when no resource is found.
/// </summary>
public class BoolToStatusColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true
            ? Avalonia.Application.Current?.FindResource("SuccessBrush") as IBrush ?? Brushes.Green
            : Avalonia.Application.Current?.FindResource("ErrorBrush") as IBrush ?? Brushes.Red;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
