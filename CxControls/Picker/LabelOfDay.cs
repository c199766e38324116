/*
 * A Label subclass that stands for one cell of the date picker. Every flag is a dependency
 * property with a CLR wrapper, so styles, triggers and bindings see each change. The Column setter
 * is the only place that sets the read-only IsWeekNumber. Date, Row and contentInt are plain
 * members, so changing them raises no property notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CxControls.Picker
{
    /// <summary>
    /// One cell of CxDatePicker: a day of the month, or the week number in the first column.
    /// The flags are dependency properties so that the picker's resource dictionaries can style them.
    /// </summary>
    public class LabelOfDay : Label
    {
        /// <summary>
        /// All the boolean flags start false, so a new cell shows as an ordinary, unselected,
        /// inactive day until the picker sets them.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(LabelOfDay), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(LabelOfDay), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsActualDateProperty = DependencyProperty.Register("IsActualDate", typeof(bool), typeof(LabelOfDay), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsActualMonthProperty = DependencyProperty.Register("IsActualMonth", typeof(bool), typeof(LabelOfDay), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsNationalHolidayProperty = DependencyProperty.Register("IsNationalHoliday", typeof(bool), typeof(LabelOfDay), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsDayNoteProperty = DependencyProperty.Register("IsDayNote", typeof(bool), typeof(LabelOfDay), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty WorkLoadProperty = DependencyProperty.Register("WorkLoad", typeof(int), typeof(LabelOfDay), new FrameworkPropertyMetadata(-1));
        /// <summary>
        /// The key stays private, so only the Column setter can write IsWeekNumber. Outside code
        /// can read the public IsWeekNumberProperty, but calling SetValue with it throws because
        /// the property is read-only.
        /// </summary>
        private static readonly DependencyPropertyKey IsWeekNumberPropertyKey = DependencyProperty.RegisterReadOnly("IsWeekNumber", typeof(bool), typeof(LabelOfDay), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// This is the public identifier that styles and triggers read.
        /// </summary>
        public static readonly DependencyProperty IsWeekNumberProperty = IsWeekNumberPropertyKey.DependencyProperty;

        /// <summary>
        /// The backing field for Column. IsWeekNumber follows it only through the setter, so until
        /// Column is assigned, _column is 0 while IsWeekNumber is still false.
        /// </summary>
        private int _column;

        /// <summary>
        /// number shown (day of month or week number)
        /// </summary>
        public int contentInt;

        /// <summary>
        /// This is a plain CLR property with no change notification, so a binding to Date does not
        /// update when it is reassigned.
        /// </summary>
        public DateTime Date { get; set; }

        public int Row { get; set; }

        /// <summary>
        /// column in the picker's grid; column 0 holds the week number
        /// </summary>
        public int Column
        {
            get { return _column; }
            set
            {
                _column = value;
                // For example, Column = 0 makes IsWeekNumber true, and Column = 3 makes it false.
                SetValue(IsWeekNumberPropertyKey, value == 0);
            }
        }

        public bool IsWeekNumber => (bool)GetValue(IsWeekNumberProperty);

        /// <summary>
        /// The wrappers read and write the dependency properties directly, so a value set here is
        /// the same value that style triggers and bindings use.
        /// </summary>
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
        public bool IsActualDate { get => (bool)GetValue(IsActualDateProperty); set => SetValue(IsActualDateProperty, value); }
        public bool IsActualMonth { get => (bool)GetValue(IsActualMonthProperty); set => SetValue(IsActualMonthProperty, value); }
        public bool IsNationalHoliday { get => (bool)GetValue(IsNationalHolidayProperty); set => SetValue(IsNationalHolidayProperty, value); }
        public bool IsDayNote { get => (bool)GetValue(IsDayNoteProperty); set => SetValue(IsDayNoteProperty, value); }

        /// <summary>
        /// load of the day; -1 while unknown
        /// </summary>
        public int WorkLoad { get => (int)GetValue(WorkLoadProperty); set => SetValue(WorkLoadProperty, value); }
    }
}
