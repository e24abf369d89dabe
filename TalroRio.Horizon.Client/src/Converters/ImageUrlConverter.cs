using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// A post's image as a URL: absolute addresses pass through, a bare asset id is placed under the
/// portal's /assets/ (CmsBaseUrl); no image gives null.
/// </summary>
public class ImageUrlConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is not string { Length: > 0 } image ? null
            : Uri.IsWellFormedUriString(image, UriKind.Absolute) ? image
            : $"{App.Configuration?["CmsBaseUrl"]?.TrimEnd('/')}/assets/{image}";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
