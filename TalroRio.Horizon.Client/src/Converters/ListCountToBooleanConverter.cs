/*
 * Reports whether an int count or an ICollection is non-empty. The result is inverted when the
 * parameter is "invert" in any letter case. Any other value, including null, counts as false
 * before inversion.
 */
using System;
using System.Collections;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

public class ListCountToBooleanConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        bool result;

        if (value is int intValue)
        {
            result = intValue > 0;
        }
        else if (value is ICollection collection)
        {
            result = collection.Count > 0;
        }
        else
        {
            result = false;
        }

        // Invert if parameter is "invert"
        if (parameter is string str && str.Equals("invert", StringComparison.OrdinalIgnoreCase))
        {
            return !result;
        }

        return result;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Maps back to 1 or 0 only, never the original count; a non-bool value gives 0.
        if (value is bool b)
            return b ? 1 : 0;

        return 0;
    }
}
