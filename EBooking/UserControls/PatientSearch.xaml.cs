/*
 * Pop-up search of a patient (PatientSearchModel): typing filters the list, the arrows and the
 * paging keys move in it, Enter or a double click returns the chosen patient, Escape returns none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.UserControls
{
    public partial class PatientSearch : UserControl
    {
        /// <summary>
        /// Set once in the constructor; every key and button handler below reads and changes the
        /// list and its selection through it.
        /// </summary>
        private readonly PatientSearchModel model;

        public PatientSearch(PatientSearchModel model)
        {
            InitializeComponent();
            this.model = model;
            DataContext = model;
            // the opener calls the model's Init before the pop-up is shown
            Loaded += (s, e) => model.InitData();
            // Handlers of one event run in the order they were added, so InitData runs before the
            // filter box takes the focus and typing goes straight into the filter.
            Loaded += (s, e) => filterTb.Focus();
        }

        private void ChoosePatient()
        {
            // Enter and a double click both end here, so both return whatever the model holds as
            // PatientSelected at that moment.
            this._QuitMyWnd(model.PatientSelected);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ChoosePatient();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd(null);
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            model.PrevBtClick();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            model.NextBtClick();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown reaches this control before the focused filter box or grid gets the
            // key, and Handled = true stops them from also acting on it; keys not listed stay
            // unhandled, so letters still reach the filter.
            switch (e.Key)
            {
                case Key.Enter:
                    ChoosePatient();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    this._QuitMyWnd(null);
                    e.Handled = true;
                    break;
                case Key.Down:
                    // Stops at the last row: with 5 rows the index goes no higher than 4, and with
                    // an empty list Count - 1 is -1, so the index never moves.
                    if (model.DatagridSelectedIndex < model.DataGridData.Count - 1)
                    {
                        model.DatagridSelectedIndex++;
                    }
                    e.Handled = true;
                    break;
                case Key.Up:
                    // Stops at the first row, index 0.
                    if (model.DatagridSelectedIndex > 0)
                    {
                        model.DatagridSelectedIndex--;
                    }
                    e.Handled = true;
                    break;
                case Key.PageDown:
                    // How far a page jumps is left to the model.
                    model.PageDownKey();
                    e.Handled = true;
                    break;
                case Key.PageUp:
                    model.PageUpKey();
                    e.Handled = true;
                    break;
            }
        }
    }
}
