/*
 * Maps a paused flag to button text. True gives "Resume Installation", while false or any non-bool
 * value gives "Pause Installation". Converting back throws.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

public class BoolToResumeOrPauseTextConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? (!b ? "Pause Installation" : "Resume Installation") : "Pause Installation";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
