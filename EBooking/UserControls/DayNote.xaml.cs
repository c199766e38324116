/*
 * Edits the note for a day. The save, delete and cancel buttons, and a double-click on the text
 * box, are each forwarded to the matching DayNoteModel method. Whenever the model's IsEditMode
 * turns true, the edit text box gets keyboard focus, so the user can type straight after entering
 * edit mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for DayNoteControl.xaml
    /// </summary>
    public partial class DayNoteControl : UserControl
    {
        private DayNoteModel subscribedModel;

        private void Model_PropertyChanged(object pcs, PropertyChangedEventArgs pce)
        {
            var model = pcs as DayNoteModel;
            // Focus moves only when edit mode is switched on; leaving edit mode
            // does not move it.
            if (pce.PropertyName == "IsEditMode" && model != null && model.IsEditMode)
            {
                editTextBox.Focus();
            }
        }

        public DayNoteControl()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => {
                // AfterdataBind
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
                    // The direct cast throws if the DataContext is not a DayNoteModel, while a
                    // null DataContext passes through to the check below.
                    var model = (DayNoteModel)this.DataContext;

                    if (subscribedModel != null)
                    {
                        subscribedModel.PropertyChanged -= Model_PropertyChanged;
                    }
                    subscribedModel = model;

                    if (model != null)
                    {
                        model.PropertyChanged += Model_PropertyChanged;
                    }
                }));
            };
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as DayNoteModel;
            if (model != null)
            {
                model.SaveNoteToDb();
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as DayNoteModel;
            if (model != null)
            {
                model.DeleteNoteFromDb();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as DayNoteModel;
            if (model != null)
            {
                model.CancelEdit();
            }
        }

        /// <summary>
        /// The double-click only asks the model to enter edit mode; the focus change follows from
        /// the IsEditMode handler.
        /// </summary>
        private void EditTextBox_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var model = this.DataContext as DayNoteModel;
            if (model != null)
            {
                model.Edit();
            }
        }
    }
}
