/*
 * Tells whether a bound value holds something: null is false, a string needs a non-whitespace
 * character, a collection needs a count above zero, any other sequence needs a first element (only
 * that one is requested), and every other object is true.
 */
using System;
using System.Collections;
using Avalonia.Data.Converters;

namespace TalroRio.Horizon.Client.Converters;

public class HasValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
            return false;

        if (value is string str)
            return !string.IsNullOrWhiteSpace(str);

        if (value is ICollection collection)
            return collection.Count > 0;

        if (value is IEnumerable enumerable)
        {
            var enumerator = enumerable.GetEnumerator();
            try
            {
                return enumerator.MoveNext();
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }

        // Numbers, including zero, and a boxed false all land here and count as having a value.
        return true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
