/*
 * Turns a color string into a brush. Text with a comma whose first two entries parse becomes a
 * top-to-bottom two-stop gradient, and other text becomes a solid brush. Null, blank or
 * unparseable text yields one shared red default brush.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace TalroRio.Horizon.Client.Converters;

public class HexColorToBrushConverter : IValueConverter
{
    public static readonly HexColorToBrushConverter Instance = new();

    /// <summary>
    /// Shared by every failing call, so all fallbacks return this same instance.
    /// </summary>
    private static readonly SolidColorBrush DefaultBrush = new SolidColorBrush(Color.Parse("#e7000b"));

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string hex && !string.IsNullOrWhiteSpace(hex))
        {
            try
            {
                // Check if it's a gradient (two colors separated by comma)
                if (hex.Contains(','))
                {
                    // Entries past the second are ignored. With fewer than two non-empty entries,
                    // as in "#fff,", the code falls through to parsing the whole string as a
                    // single color, and if that throws, the catch returns the default.
                    var colors = hex.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    if (colors.Length >= 2)
                    {
                        var color1 = Color.Parse(colors[0]);
                        var color2 = Color.Parse(colors[1]);

                        // Relative points (0.5, 0) and (0.5, 1) run the gradient from top center
                        // to bottom center of whatever it paints, so the first color sits at the
                        // top.
                        var gradient = new LinearGradientBrush
                        {
                            StartPoint = new Avalonia.RelativePoint(0.5, 0, Avalonia.RelativeUnit.Relative),
                            EndPoint = new Avalonia.RelativePoint(0.5, 1, Avalonia.RelativeUnit.Relative)
                        };

                        gradient.GradientStops.Add(new GradientStop(color1, 0));
                        gradient.GradientStops.Add(new GradientStop(color2, 1));

                        return gradient;
                    }
                }

                // Single color
                var color = Color.Parse(hex);
                return new SolidColorBrush(color);
            }
            catch
            {
                // Fallback to default color
                return DefaultBrush;
            }
        }

        return DefaultBrush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
