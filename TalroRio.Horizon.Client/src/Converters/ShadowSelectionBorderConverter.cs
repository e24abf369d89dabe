using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace TalroRio.Horizon.Client.Converters;

/// <summary>
/// Border of a shadow card from (card's preset, selected preset, active preset): the selected card
/// gets the accent, the active one the success brush, the others none.
/// </summary>
public class ShadowSelectionBorderConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        var card = values.Count > 0 ? values[0] : null;
        if (card == null) return Brushes.Transparent;
        if (values.Count > 1 && Equals(card, values[1]))
            return Avalonia.Application.Current?.FindResource("AccentBrush") as IBrush ?? Brushes.Red;
        if (values.Count > 2 && Equals(card, values[2]))
            return Avalonia.Application.Current?.FindResource("SuccessBrush") as IBrush ?? Brushes.Green;
        return Brushes.Transparent;
    }
}
