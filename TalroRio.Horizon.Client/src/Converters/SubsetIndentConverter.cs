/*
 * Indents an item 16 units on the left when the first bound value is a boxed true; otherwise there
 * is no indent, with 2 units above and below either way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

public sealed class SubsetIndentConverter : IMultiValueConverter
{
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
    {
        var isSubset = values.Count > 0 && values[0] is true;

        return isSubset
            ? new Thickness(16, 2, 0, 2)
            : new Thickness(0, 2, 0, 2);
    }
}
