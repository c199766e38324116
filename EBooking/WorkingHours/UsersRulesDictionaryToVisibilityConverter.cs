/*
 * Shows an element only when more than one user has rules: a UserRulePresenter array with two or
 * more entries gives Visible, while null or a shorter array gives Collapsed. Conversion back
 * always gives null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace EBooking.WorkingHours
{
    public class UsersRulesDictionaryToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var model = value;
            Visibility ret = Visibility.Collapsed;

            if (model != null && ((UserRulePresenter[])model).Count() > 1)
                ret = Visibility.Visible;

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
        #endregion
    }
}
