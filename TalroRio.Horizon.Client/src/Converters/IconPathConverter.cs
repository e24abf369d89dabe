using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Loads an avares:// icon path as a bitmap; an icon not shipped with the app gives no image.
/// </summary>
public class IconPathConverter : IValueConverter
{
    public static readonly IconPathConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string path && AssetLoader.Exists(new Uri(path)) ? new Bitmap(AssetLoader.Open(new Uri(path))) : null;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
