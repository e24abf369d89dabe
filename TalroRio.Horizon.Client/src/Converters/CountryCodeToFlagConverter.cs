using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Converts a server name (e.g., "us-east.example.com") to a flag resource name.
/// Maps server region prefixes to their corresponding flag drawable resources.
/// </summary>
public class CountryCodeToFlagConverter : IValueConverter
{
    // Singleton instance for easier access in AXAML
    public static readonly CountryCodeToFlagConverter Instance = new();

    /// <summary>
    /// Converts a server name to its flag resource.
    /// </summary>
    /// <param name="value">The server name (e.g., "us-east.example.com")</param>
    /// <returns>The flag resource object or null if not found</returns>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Missing or empty names show the default flag.
        if (value is not string serverName || string.IsNullOrEmpty(serverName))
            return GetFlagResource("FlagDefault");

        // Extract the first part of the server name (before the first dot)
        var parts = serverName.Split('.');
        // Split always returns at least one element, so this branch is never taken; a name with no
        // dot uses the whole name as the prefix.
        if (parts.Length == 0)
            return GetFlagResource("FlagDefault");

        // Lowercasing makes "US-East.example.com" match "us-east".
        var countryCode = parts[0].ToLowerInvariant();

        // Map server prefix to flag resource name
        var resourceName = countryCode switch
        {
            "us-east" => "FlagUS",
            "us-west" => "FlagUS",
            "us" => "FlagUS",
            "de" => "FlagDE",
            "nl" => "FlagNL",
            "uk" or "gb" => "FlagGB",
            "fr" => "FlagFR",
            _ => "FlagDefault"
        };

        // The result may be null when neither the named flag nor FlagDefault exists.
        return GetFlagResource(resourceName);
    }

    /// <summary>
    /// Gets a flag resource by name, falling back to FlagDefault if not found.
    /// </summary>
    private static object? GetFlagResource(string resourceKey)
    {
        // Try to get theme-specific resource
        if (Avalonia.Application.Current?.Resources.TryGetResource(resourceKey, null, out var resource) == true)
        {
            return resource;
        }

        // Fallback to FlagDefault if not found
        if (resourceKey != "FlagDefault" && Avalonia.Application.Current?.Resources.TryGetResource("FlagDefault", null, out var defaultResource) == true)
        {
            return defaultResource;
        }

        return null;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Not needed for this use case
        throw new NotImplementedException();
    }
}
