using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts PrimalProxy to border brush.
/// Returns accent color if proxy matches the selected proxy by Id, default color otherwise.
/// </summary>
public class ProxyToBorderConverter : IMultiValueConverter
{
    public static readonly ProxyToBorderConverter Instance = new();

    // Cache brush lookups to avoid repeated resource lookups on every color conversion
    private static IBrush? _cachedSelectedBrush;
    private static IBrush? _cachedDefaultBrush;

    // Fallback colors
    private static readonly IBrush FallbackSelectedBrush = new SolidColorBrush(Color.Parse("#6B1020"));
    private static readonly IBrush FallbackDefaultBrush = new SolidColorBrush(Color.Parse("#616161"));

    /// <summary>
    /// Expects exactly the row's proxy then the selected proxy; any other shape, null or non-proxy
    /// value gives the default border.
    /// </summary>
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count != 2)
            return GetDefaultBrush();

        var proxy = values[0] as PrimalProxy;
        var selectedProxy = values[1] as PrimalProxy;

        if (proxy is null || selectedProxy is null)
            return GetDefaultBrush();

        // Match by Id to ensure we're comparing the same proxy
        if (proxy.Id != selectedProxy.Id)
            return GetDefaultBrush();

        return GetSelectedBrush();
    }

    /// <summary>
    /// The first found theme brush is cached for the process lifetime, so later theme switches keep
    /// the old border colour.
    /// </summary>
    private static IBrush GetSelectedBrush()
    {
        if (_cachedSelectedBrush is not null)
            return _cachedSelectedBrush;

        if (Avalonia.Application.Current?.Resources.TryGetResource("AccentMutedBrush", null, out var resource) == true && resource is IBrush brush)
        {
            _cachedSelectedBrush = brush;
            return brush;
        }

        return FallbackSelectedBrush;
    }

    private static IBrush GetDefaultBrush()
    {
        if (_cachedDefaultBrush is not null)
            return _cachedDefaultBrush;

        // Fallback results are not cached, so a missing TertiaryBrush is retried on each call.
        if (Avalonia.Application.Current?.Resources.TryGetResource("TertiaryBrush", null, out var resource) == true && resource is IBrush brush)
        {
            _cachedDefaultBrush = brush;
            return brush;
        }

        return FallbackDefaultBrush;
    }
}
