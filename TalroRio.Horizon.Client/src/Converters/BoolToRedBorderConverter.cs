using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts a boolean value to a red border color when true, and default border when false.
/// </summary>
public class BoolToRedBorderConverter : IValueConverter
{
    // Singleton instance for easier access in AXAML
    public static readonly BoolToRedBorderConverter Instance = new();

    /// <summary>
    /// Non-bool values, including null, get the default border.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool booleanValue)
        {
            if (!booleanValue)
                return GetDefaultBrush();

            return GetSelectedBrush();
        }

        return GetDefaultBrush();
    }

    /// <summary>
    /// The theme resource is looked up on every call so a theme change is picked up; the literal
    /// colour is used only when no application or resource exists.
    /// </summary>
    private static IBrush GetSelectedBrush()
    {
        // Try to get theme resource
        if (Avalonia.Application.Current?.Resources.TryGetResource("AccentMutedBrush", null, out var resource) == true && resource is IBrush brush)
        {
            return brush;
        }

        // Fallback to red
        return new SolidColorBrush(Color.Parse("#6B1020"));
    }

    private static IBrush GetDefaultBrush()
    {
        // Try to get theme resource
        if (Avalonia.Application.Current?.Resources.TryGetResource("SecondaryBrush", null, out var resource) == true && resource is IBrush brush)
        {
            return brush;
        }

        // Fallback to default dark
        return new SolidColorBrush(Color.Parse("#1a1a1a"));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Not needed for this use case
        throw new NotImplementedException();
    }
}
