using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts a boolean value into a height depending on the boolean state.
/// Use parameter as "selectedHeight;unselectedHeight" where values are in DIPs or "auto".
/// If parameter isn't provided, defaults are NaN (auto) and 0.
/// </summary>
public class BoolToHeightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool isSelected = false;
        // Boxed bool? arrives as bool or null, so null falls through as unselected.
        if (value is bool b)
            isSelected = b;

        // Defaults
        double selectedHeight = double.NaN; // auto
        double unselectedHeight = 0;

        if (parameter is string p && !string.IsNullOrWhiteSpace(p))
        {
            // Any of these separators works, so "auto;0", "auto,0" and "40|0" parse the same; a
            // single token sets only the selected height.
            var parts = p.Split(new[] { ',', ';', '|', ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
                selectedHeight = ParseHeight(parts[0].Trim());
            if (parts.Length > 1)
                unselectedHeight = ParseHeight(parts[1].Trim());
        }

        // NaN lets the layout size the element to its content.
        return isSelected ? selectedHeight : unselectedHeight;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns true only when the value's text equals the first token exactly, for example "40"
        // against "40;0"; "auto" never matches a NaN height.
        if (parameter is string p && !string.IsNullOrWhiteSpace(p))
        {
            var parts = p.Split(new[] { ',', ';', '|', ':' }, StringSplitOptions.RemoveEmptyEntries);
            return parts[0] == value?.ToString();
        }
        return false;
    }

    private static double ParseHeight(string? token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return double.NaN;

        if (token.Equals("auto", StringComparison.OrdinalIgnoreCase))
            return double.NaN;

        // Invariant culture keeps "12.5" meaning twelve and a half under any locale; unreadable
        // tokens become auto rather than throwing.
        if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            return result;

        // Fallback
        return double.NaN;
    }
}
