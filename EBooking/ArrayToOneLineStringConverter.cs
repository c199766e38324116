/*
 * Binding converter that joins an object array into one line separated by comma and space, such as
 * "a, b" for two strings; ConvertBack returns null, so only one-way bindings fit.
 */
using System;
using System.Windows.Data;

namespace EBooking
{

    public class ArrayToOneLineStringConverter: ArrayToStringConverter, IValueConverter
    {
        #region IValueConverter Members

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return Convert( value, ", " );
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return null;
        }

        #endregion
    }

}
