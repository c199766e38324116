/*
 * Binding converter that shows a bool as "Ano" for true and "Ne" for false; the value must be a
 * boxed bool, and ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace EBooking
{

    public class BoolToStringConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? "Ano" : "Ne";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion //IValueConverter Members

    }

}
