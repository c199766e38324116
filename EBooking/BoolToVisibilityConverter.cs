/*
 * Binding converter that maps true to Visible and anything else, including null and non-bool
 * values, to Hidden. Unlike Collapsed, Hidden keeps the element's layout space. ConvertBack
 * returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EBooking
{

    public class BoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            var returnValue = Visibility.Hidden;
            var show = false;
            if (value != null && value is bool)
            {
                show = (bool)value;
            }
            if (show)
            {
                returnValue = Visibility.Visible;
            }
            return returnValue;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

}
