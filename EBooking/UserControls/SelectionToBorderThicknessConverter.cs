/*
 * Maps a bool selection flag to a border thickness, returned as the int 2 for true and 0 for
 * false. ConvertBack reads its input as a Visibility and gives false only for Collapsed, so
 * Visible or Hidden give true.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace EBooking.UserControls
{
    public class SelectionToBorderThicknessConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result = 0;

            if ((bool)value)
            {
                result = 2;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = true;

            if ((Visibility)value == Visibility.Collapsed)
            {
                result = false;
            }

            return result;
        }

        #endregion
    }
}
