using System;
using CxLibrary;

namespace CxControls.Picker
{
    /// <summary>
    /// Data context of CxDatePicker.
    /// </summary>
    public class CxDatePickerModel
    {
        /// <summary>
        /// week number shown in the first column of a row
        /// </summary>
        public int getNumberOfWeek(DateTime date)
        {
            return DateTimeEx.WeekNumber(date);
        }
    }
}
