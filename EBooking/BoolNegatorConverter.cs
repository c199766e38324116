/*
 * Binding converter that inverts a bool; the value must be a boxed bool because the cast throws on
 * null or other types, and ConvertBack returns null.
 */
using System;
using System.Windows.Data;

namespace EBooking
{

    public class BoolNegatorConverter: IValueConverter
    {
        #region IValueConverter Members

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return ! ( bool )value;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return null;
        }

        #endregion
    }

}
