/*
 * Turns a value into true when it reads as a non-negative whole number. Common integer types are
 * compared directly, strings are parsed as int, and any other value goes through ConvertNumeric;
 * null gives false.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts an integer value to a boolean indicating whether it's selected (>= 0).
/// </summary>
public class IntIsSelectedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return false;

        return value switch
        {
            int intValue => intValue >= 0,
            long longValue => longValue >= 0,
            short shortValue => shortValue >= 0,
            byte byteValue => byteValue >= 0,
            uint uintValue => uintValue >= 0,
            ulong ulongValue => ulongValue >= 0,
            string strValue => int.TryParse(strValue, out var parsed) && parsed >= 0,
            _ => ConvertNumeric(value)
        };
    }

    /// <summary>
    /// Other numeric types go through Convert.ToInt64, which rounds, so -0.4 becomes 0 and counts;
    /// values that cannot convert or that overflow a long give false.
    /// </summary>
    private static bool ConvertNumeric(object value)
    {
        try
        {
            var longValue = System.Convert.ToInt64(value);
            return longValue >= 0;
        }
        catch
        {
            return false;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Not needed for this converter
        throw new NotImplementedException();
    }
}
