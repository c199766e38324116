/*
 * Pop-up search of one of the active calendars (ICalendarSearch): typing filters the calendars by
 * name, Enter or a double click returns the chosen calendar, Escape returns none.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.UserControls
{
    public partial class CalendarSearch : UserControl
    {
        private readonly ICalendarSearch model;

        public CalendarSearch(ICalendarSearch model)
        {
            InitializeComponent();
            this.model = model;
            ShowCalendars(string.Empty);
            Loaded += (s, e) => filterTb.Focus();
        }

        private void ShowCalendars(string fragment)
        {
            calendarList.ItemsSource = model.ActiveCalendars
                .Where(c => string.IsNullOrEmpty(fragment) || (c.Name ?? string.Empty).IndexOf(fragment, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .OrderBy(c => c.Name)
                .ToList();
            calendarList.SelectedIndex = 0;
        }

        private void FilterTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowCalendars(filterTb.Text);
        }

        private void CalendarList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this._QuitMyWnd(calendarList.SelectedItem);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd(null);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    this._QuitMyWnd(calendarList.SelectedItem);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    this._QuitMyWnd(null);
                    e.Handled = true;
                    break;
                case Key.Down:
                    calendarList.SelectedIndex = Math.Min(calendarList.SelectedIndex + 1, calendarList.Items.Count - 1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    calendarList.SelectedIndex = Math.Max(calendarList.SelectedIndex - 1, 0);
                    e.Handled = true;
                    break;
            }
        }
    }
}
