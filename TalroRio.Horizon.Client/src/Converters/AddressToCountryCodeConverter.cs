/*
 * Turns a server address string into a short uppercase code for display. It takes the text before
 * the first dot and uppercases it, remapping a few compound prefixes. A null, non-string or empty
 * value gives "XX". Converting back is not supported.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

public class AddressToCountryCodeConverter : IValueConverter
{
    public static readonly AddressToCountryCodeConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string address || string.IsNullOrEmpty(address))
            return "XX";

        // Address format: prefix.server or prefix.region.server
        // e.g., "na.book" → prefix = "na", "na.east.book" → prefix = "na"
        var parts = address.Split('.');
        if (parts.Length == 0)
            return "XX";

        var prefix = parts[0].ToUpperInvariant();

        // For example, "us-east.book" gives "USE", while "eu.book" falls through to "EU".
        return prefix switch
        {
            // Compound prefixes from region.server format
            "US-EAST" => "USE",
            "US-WEST" => "USW",
            "UK" => "UK",
            _ => prefix
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
