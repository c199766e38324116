/*
 * Lets the user pick a staff member from a role-filtered list, each shown with the names of the
 * calendars they own. Users, active calendars and all calendars are read once from
 * IUserSearchModel in the constructor. Every change of the filter text or the active-calendar
 * checkbox rebuilds the single row collection through selData. Focus stays in the filter box while
 * its PreviewKeyDown moves the grid selection, so typing and navigation work together. Enter or a
 * double-click closes the hosting window with the selected User as the result; Escape or the close
 * button closes it with none.
 */
using CxControls;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Interaction logic for UserSearch.xaml
    /// </summary>
    public partial class UserSearch : System.Windows.Controls.UserControl
    {
        IUserSearchModel model;
        ObservableCollection<UserSearchRow> dataGridVar = new ObservableCollection<UserSearchRow>();
        /// <summary>
        /// When null, the active-calendar filter is skipped even if the checkbox is ticked.
        /// </summary>
        Calendar[] userActiveCals = null;
        /// <summary>
        /// When null, every calendar-name column is empty.
        /// </summary>
        Calendar[] allCals = null;
        User[] users;
        /// <summary>
        /// Number of rows that PageUp and PageDown jump.
        /// </summary>
        int visiblRrowNum = 21;

        public UserSearch(IUserSearchModel model) : base() {
            InitializeComponent();

            this.model = model;
            // A role passes when its upper-cased text occurs within the literal, so this is a
            // substring test, not an equality test.
            this.users = model.GetUsers().Where(u => !string.IsNullOrEmpty(u.Role) && "VLZ".Contains(u.Role.ToUpper())).ToArray();

            userActiveCals = model.GetUserActiveCals();
            allCals = model.GetAllCalendars();
            
            this.dataGrid.DataContext = this.dataGridVar;  // DataContext objektu DataGrid se musi na objekt navazat pouze jednou
        }   //  UserSearch()

        private void cbOnlyUsrByActiveCals_ValueChanged(object sender, RoutedEventArgs e) {
            this.selData(this.filterTb.Text);
        }
        private void closeBt_Click(object sender, RoutedEventArgs e) {
            if (this._IsMyWndReady())
                this._QuitMyWnd();
        }
        private void CxContent_IsReadyChanged(object sender, RoutedEventArgs e) {
            // Rows are loaded only once the hosting content reports ready, so the first selection
            // and focus happen on a shown grid.
            if (((CxControls.IsReadyChangedEventArgs)e).IsReady) {
                this.initData();
            }
        }
        private void dataGrid_GotFocus(object sender, RoutedEventArgs e) {
            // Sends focus straight back to the filter box, so keys keep reaching the filter and
            // the preview key handler rather than the grid.
            this.filterTb.Focus();
        }
        private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            userSelected();
        }
        private void filterTb_TextChanged(object sender, TextChangedEventArgs e) {
            this.selData(this.filterTb.Text);
        }
        private void initData() {
            this.selData("");
            this.dataGrid.SelectedIndex = 0;
            this.filterTb.Focus();
        }

        private void selData(string searchFragment) {
            // Clearing and refilling the same collection keeps the grid's binding. Each rebuild
            // reselects the first row, so every keystroke in the filter moves the selection back
            // to the top.
            this.dataGridVar.Clear();

            if (this.users.Length == 0)
                return;

            foreach (User u in users) {
                // The active-calendar filter applies only when the checkbox value is true and
                // active calendars were loaded; the user with AisId -4242 always bypasses it.
                if (this.cbOnlyUsrByActiveCals.Value != null && ((bool)this.cbOnlyUsrByActiveCals.Value) &&
                    this.userActiveCals != null && u.AisId != -4242) {

                    bool found = false;   //  je sestava kalendaru uzivatele aktivni
                    foreach (Calendar uc in userActiveCals) {
                        // The owner id is the number after the first underscore in OwnerAisId,
                        // e.g. "x_15" matches AisId 15.
                        if (Int32.Parse(uc.OwnerAisId.Split('_')[1]) == u.AisId) {
                            found = true;
                        }
                    }

                    if (!found)
                        continue;   //  sestava neni aktivni
                }

                // Calendar names are built for every user that passes, because the filter text is
                // matched against them as well as against the name.
                string calsName = GetUserCalendarsName(u);

                if (searchFragment == "" || this.MatchesSearch(u.Name, searchFragment) || this.MatchesSearch(calsName, searchFragment)) {
                    this.dataGridVar.Add(new UserSearchRow(u, calsName));
                }
            }

            if (this.dataGridVar.Count == 0)
                return;

            // With at least one row, the first is selected and scrolled into view; with none, the
            // grid stays empty with no selection.
            this.dataGrid.SelectedIndex = 0;
            this.dataGrid.ScrollIntoView(dataGridVar[0]);
        }
        private bool MatchesSearch(string text, string searchFragment) {
            // Null or empty text never matches.
            if (string.IsNullOrEmpty(text))
                return false;

            int posWin1250 = -1;
            // The text is first converted with the named encoding, decoded as UTF-8, and searched
            // in that form; if either step throws, the error is ignored and posWin1250 stays -1.
            try {
                Byte[] encBytes = Encoding.GetEncoding("ISO-8859-8").GetBytes(text);    // POZOR: Encoding.Default.GetBytes je chybne!!! spravne je: odkud ziskava string Server nebo Client?
                string strUtf8 = Encoding.UTF8.GetString(encBytes);

                posWin1250 = strUtf8.IndexOf(searchFragment, StringComparison.InvariantCultureIgnoreCase);   //  diakritika byrokratické vyhledávání
            }
            catch {
            }

            // A hit in either the converted or the original text counts, both compared
            // case-insensitively under the invariant culture.
            return posWin1250 >= 0 || text.IndexOf(searchFragment, StringComparison.InvariantCultureIgnoreCase) >= 0;    //  bez diakritiky
        }

        private string GetUserCalendarsName(User user) {
            if (this.allCals == null)
                return string.Empty;

            var enclosingListOfLists = new List<string>();
            foreach (var cal in this.allCals) {
                if (cal != null) {
                    // A null extracted id never equals the user's AisId, so such calendars are
                    // skipped.
                    int? calId = EBooking.DataToolbox.ExtractUIdFromComplexUId(cal.OwnerAisId);
                    if (calId == user.AisId) {
                        enclosingListOfLists.Add(cal.Name);
                    }
                }
            }

            // Names are joined in calendar order, e.g. calendars A and B give "A, B"; a user with
            // no calendars gets an empty string.
            return string.Join(", ", enclosingListOfLists.ToArray());
        }
        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Keys are claimed by default so the filter box does not also act on them; unhandled
            // keys set Handled back to false, letting ordinary typing reach the filter.
            e.Handled = true;

            // Escape closes the window even when the list is empty.
            if (e.Key == Key.Escape) {
                if (this._IsMyWndReady())
                    this._QuitMyWnd();
            }
            else {
                // With no rows, every other key passes through to the filter box unchanged.
                if (this.dataGridVar.Count == 0) {
                    e.Handled = false;

                    return; //  zadne radky nejault
                }
                if (e.Key == Key.Down) {
                    int selIdx = this.dataGrid.SelectedIndex;

                    // Down stops at the last row and Up stops at the first; an index of -1 stays
                    // -1 on Up.
                    if (this.dataGridVar.Count - 1 > selIdx)
                        selIdx++;

                    this.dataGrid.SelectedIndex = selIdx;
                    this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                }
                else if (e.Key == Key.Up) {
                    int selIdx = this.dataGrid.SelectedIndex;

                    if (selIdx > 0)
                        selIdx--;

                    this.dataGrid.SelectedIndex = selIdx;
                    this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                }
                else if (e.Key == Key.PageUp) {
                    int selIdx = this.dataGrid.SelectedIndex;

                    // E.g. with row 15 selected, PageUp gives -6, which is clamped to 0.
                    selIdx -= this.visiblRrowNum;

                    if (selIdx < 0)
                        selIdx = 0;

                    this.dataGrid.SelectedIndex = selIdx;
                    this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                }
                else if (e.Key == Key.PageDown) {
                    int selIdx = this.dataGrid.SelectedIndex;

                    selIdx += this.visiblRrowNum;

                    // E.g. with 30 rows and row 15 selected, PageDown gives 36, which is clamped
                    // to 29.
                    if (selIdx >= this.dataGridVar.Count)
                        selIdx = this.dataGridVar.Count - 1;

                    this.dataGrid.SelectedIndex = selIdx;
                    this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                }
                else if (e.Key == Key.End) {
                    this.dataGrid.SelectedIndex = this.dataGridVar.Count - 1;
                    this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                }
                else if (e.Key == Key.Home) {
                    this.dataGrid.SelectedIndex = 0;
                    this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                }
                else if (e.Key == Key.Return) {
                    userSelected();
                }
                else
                    e.Handled = false;    //  keY neni resen
            }
        }

        private void userSelected() {
            var selectedRow = this.dataGrid.SelectedItem as UserSearchRow;
            // With no selected row, the window closes with a null user.
            User user = selectedRow?.User;

            if (this._IsMyWndReady())
                this._QuitMyWnd(user);
        }

    }   //  UserSearch

    /// <summary>
    /// Grid row pairing a user with the comma-joined names of their calendars; both values are set
    /// once, in the constructor.
    /// </summary>
    public class UserSearchRow {
        public User User {
            get; private set;
        }

        public string Name //zde je vyuzita interni property, ale na tom to nezavisi
        {
            get {
                if (this.User == null)
                    return string.Empty;

                return this.User.Name;
            }
        }

        public string CalendarName {
            get; private set;
        }

        public UserSearchRow(User user, string calendarName) {
            this.User = user;
            this.CalendarName = calendarName;
        }
    }

    /// <summary>
    /// Enables the left control only for a positive day offset; the value must be a boxed int,
    /// because any other type throws on unboxing.
    /// </summary>
    public class OffsetDaysToEnabledConverterLeft : IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (int)value > 0; //levy
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Enables the right control only for a negative day offset.
    /// </summary>
    public class OffsetDaysToEnabledConverterRight : IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (int)value < 0; //pravy
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }

        #endregion
    }

    public class OffsetDaysToWeeksConverter : IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Whole weeks regardless of direction, truncated, e.g. -10 gives 1 and 14 gives 2.
            return Math.Abs((int)value) / 7;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }

        #endregion
    }   //  OffsetDaysToWeeksConverter

    public class OffsetToVisibilityConverter : IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A zero offset gives Hidden, which keeps the element's layout space; any other offset
            // gives Visible.
            Visibility ret = Visibility.Hidden;
            if ((int)value != 0) {
                ret = Visibility.Visible;
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
        #endregion
    }   //  OffsetToVisibilityConverter
}
