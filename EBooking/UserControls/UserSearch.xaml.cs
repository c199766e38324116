/*
 * Lets the user pick one AuthorizedUser from a list filtered by name prefix and return it as the
 * window result. The full list is kept in users, and each filter change rebuilds the observable
 * copy shown in the grid and selects its first row. Focus stays in the filter box, so the preview
 * handler takes the keys that move the selection before the box sees them. Enter or a double-click
 * quits the window with the selected user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CxControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using cz.valvivex.com.EBooking;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for UserSearch.xaml
    /// </summary>
    public partial class UserSearch : UserControl
    {
        List<AuthorizedUser> users;

        ObservableCollection<AuthorizedUser> dataGridVar = new ObservableCollection<AuthorizedUser>();

        /// <summary>
        /// Number of rows moved by PageUp and PageDown.
        /// </summary>
        private int visiblRrowNum = 21;

        public UserSearch(List<AuthorizedUser> users)
        {
            InitializeComponent();
            this.users = users;
            // The grid binds to this collection, so filtering only edits its contents and never
            // replaces it.
            this.dataGrid.DataContext = dataGridVar;
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd();
            }
        }


        /// <summary>
        /// Data is loaded only when the CxContent reports it is ready, not in the constructor.
        /// </summary>
        private void CxContent_IsReadyChanged(object sender, RoutedEventArgs e)
        {
            if (((IsReadyChangedEventArgs)e).IsReady)
            {
                initData();
            }
        }

        private void dataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sends focus back to the filter so typing always filters, while the key handler moves
            // the selection.
            this.filterTb.Focus();
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            UserSelected();
        }

        private void filterTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            String searchFragment = this.filterTb.Text;
            selData(searchFragment);
        }

        private void initData()
        {
            selData("");
            this.dataGrid.SelectedIndex = 0;
            this.filterTb.Focus();
        }

        private void selData(String searchFragment)
        {
            this.dataGridVar.Clear();
            if (this.users.Count == 0)
            {
                return;
            }
            foreach (AuthorizedUser au in this.users)
            {
                // An empty fragment keeps everyone. Otherwise the first Length characters of Name
                // are upper-cased and compared to the fragment; for example, 'AB' keeps 'Abel' and
                // drops 'A' (too short) and 'Babe'.
                if (searchFragment == "" ||
                    au.Name.Length >= searchFragment.Length &&
                    au.Name.Substring(0, searchFragment.Length).ToUpper() == searchFragment)
                {
                    this.dataGridVar.Add(au);
                }
            }
            if (this.dataGridVar.Count == 0)
            {
                return;
            }
            dataGrid.SelectedIndex = 0;
            dataGrid.ScrollIntoView(this.dataGridVar[0]);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled up front so every branch that returns has consumed the key. The last
            // line and the empty-list case give unhandled keys back, which lets typing reach the
            // filter box. Escape quits even when the list is empty.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                if (this._IsMyWndReady())
                {
                    this._QuitMyWnd();
                }
                return;
            }
            if (this.dataGridVar.Count == 0)
            {
                e.Handled = false;
                return;
            }
            if (e.Key == Key.Down)
            {
                int rowNum = dataGrid.SelectedIndex;
                // Down and Up stop at the last and first row instead of wrapping around.
                if (this.dataGridVar.Count - 1 > rowNum)
                {
                    rowNum++;
                }
                dataGrid.SelectedIndex = rowNum;
                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                return;
            }
            if (e.Key == Key.Up)
            {
                int rowNum = dataGrid.SelectedIndex;
                if (rowNum > 0)
                {
                    rowNum--;
                }
                dataGrid.SelectedIndex = rowNum;
                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                return;
            }
            if (e.Key == Key.PageUp)
            {
                int rowNum = dataGrid.SelectedIndex;
                rowNum -= this.visiblRrowNum;
                if (rowNum < 0)
                {
                    rowNum = 0;
                }
                this.dataGrid.SelectedIndex = rowNum;
                this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                return;
            }
            if (e.Key == Key.PageDown)
            {
                // Clamped to the last row; for example, row 5 of 10 plus 21 gives 26, so row 9 is
                // selected.
                int rowNum = dataGrid.SelectedIndex;
                rowNum += this.visiblRrowNum;
                if (rowNum >= this.dataGridVar.Count)
                {
                    rowNum = this.dataGridVar.Count - 1;
                }
                this.dataGrid.SelectedIndex = rowNum;
                this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                return;
            }
            if (e.Key == Key.End)
            {
                this.dataGrid.SelectedIndex = this.dataGridVar.Count - 1;
                this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                return;
            }
            if (e.Key == Key.Home)
            {
                this.dataGrid.SelectedIndex = 0;
                this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
                return;
            }
            if (e.Key == Key.Enter)
            {
                UserSelected();
                return;
            }
            e.Handled = false;
        }

        private void UserSelected()
        {
            // Null when no row is selected, and then passed to _QuitMyWnd as it is.
            AuthorizedUser au = (AuthorizedUser)this.dataGrid.SelectedItem;
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd(au);
            }
        }
    }
}
