using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts PrimalProxy to selection state brush.
/// Returns selected color if proxy matches the selected proxy by Id, default color otherwise.
/// </summary>
public class ProxyToBackgroundConverter : IMultiValueConverter
{
    /// <summary>
    /// Shared instance for use from AXAML.
    /// </summary>
    public static readonly ProxyToBackgroundConverter Instance = new();

    // Cache brush lookups to avoid repeated resource lookups on every color conversion
    private static IBrush? _cachedSelectedBrush;
    /// <summary>
    /// Once a theme brush is found it is kept for the process lifetime, so later theme changes are
    /// not reflected; fallbacks are not cached, so the lookup is retried until the resource
    /// appears.
    /// </summary>
    private static IBrush? _cachedDefaultBrush;

    // Fallback colors
    private static readonly IBrush FallbackSelectedBrush = new SolidColorBrush(Color.Parse("#1F1618"));
    private static readonly IBrush FallbackDefaultBrush = new SolidColorBrush(Color.Parse("#424242"));

    /// <summary>
    /// Expects exactly two values: the row's proxy then the selected proxy; anything else or a
    /// non-proxy value gives the default brush.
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
    /// Unsynchronised caching is harmless: racing calls would store the same resource.
    /// </summary>
    private static IBrush GetSelectedBrush()
    {
        if (_cachedSelectedBrush is not null)
            return _cachedSelectedBrush;

        if (Avalonia.Application.Current?.Resources.TryGetResource("CardDarkBackgroundBrush", null, out var resource) == true && resource is IBrush brush)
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

        if (Avalonia.Application.Current?.Resources.TryGetResource("SecondaryBrush", null, out var resource) == true && resource is IBrush brush)
        {
            _cachedDefaultBrush = brush;
            return brush;
        }

        return FallbackDefaultBrush;
    }
}
