/*
 * Binding converter between an enum value and its number, for a selector whose item index equals
 * that number (an AppointmentFace and the face with the same Id in the model's Faces). ConvertBack
 * turns the number into the enum type of the bound property.
 */
using System;
using System.Windows.Data;

namespace EBooking
{

    public class EnumToIntConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToInt32(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Enum.ToObject(targetType, value);
        }

        #endregion
    }

}
