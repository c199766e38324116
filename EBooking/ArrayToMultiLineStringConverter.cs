/*
 * Binding converter that joins an object array into text with one element per line, using the
 * platform newline; ConvertBack returns null, so it suits one-way bindings only.
 */
using System;
using System.Windows.Data;

namespace EBooking
{

    public class ArrayToMultiLineStringConverter: ArrayToStringConverter, IValueConverter
    {
        #region IValueConverter Members

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return Convert( value, Environment.NewLine );
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return null;
        }

        #endregion
    }

}
