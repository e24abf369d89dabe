using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Subtracts the parameter (e.g. '50') from a number, never going below zero.
/// </summary>
public class SubtractValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Math.Max(0, System.Convert.ToDouble(value ?? 0, culture) - System.Convert.ToDouble(parameter ?? 0, CultureInfo.InvariantCulture));

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
