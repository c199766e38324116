/*
 * Forwards the note editor's button clicks, double-clicks and Escape key to the PatientNoteModel
 * in the data context, which does the editing, saving and deleting. The only state kept here is a
 * subscription that moves keyboard focus into the text box whenever the model enters edit mode.
 */
namespace EBooking.UserControls {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Reactive.Threading.Tasks;
    using System.Windows.Threading;
    using CalendarCntl;
    using CxControls;
    using CxLibrary;

    /// <summary>
    /// Interaction logic for PatientNoteControl.xaml
    /// </summary>
    public partial class PatientNoteControl : UserControl {
        private PatientNoteModel subscribedModel;
        private PropertyChangedEventHandler subscribedHandler;

        private void UnsubscribeModel() {
            if (subscribedModel != null) {
                subscribedModel.PropertyChanged -= subscribedHandler;
                subscribedModel = null;
                subscribedHandler = null;
            }
        }
        /// <summary>
        /// Subscribing is deferred to DataBind priority after each data context change, and the
        /// cast accepts only a PatientNoteModel or null. Each new model gets its own handler, which
        /// reacts only when IsEditMode becomes true.
        /// </summary>
        public PatientNoteControl() {
            InitializeComponent();

            //Set focus to edit box when editing started
            this.DataContextChanged += (s, e) => {
                UnsubscribeModel();
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => {
                    UnsubscribeModel();
                    PatientNoteModel model = (PatientNoteModel)this.DataContext;
                    if (model != null) {
                        PropertyChangedEventHandler handler = (pcs, pce) => {
                            if (pce.PropertyName == nameof(model.IsEditMode) && model.IsEditMode) {
                                this.editTextBox.Focus();
                            }
                        };
                        model.PropertyChanged += handler;
                        subscribedModel = model;
                        subscribedHandler = handler;
                    }
                }));
            };
        }
        /// <summary>
        /// These handlers do nothing when no PatientNoteModel is set.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            PatientNoteModel model = this.DataContext as PatientNoteModel;
            if (model != null) {
                model.CancelEdit();
            }
        }
        private void DeleteButton_Click(object sender, RoutedEventArgs e) {
            PatientNoteModel model = this.DataContext as PatientNoteModel;
            if (model != null) {
                model.DeleteNoteFromDb();
            }
        }
        private void EditTextBox_DoubleClick(object sender, MouseButtonEventArgs e) {
            PatientNoteModel model = this.DataContext as PatientNoteModel;
            if (model != null) {
                model.Edit();
            }
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            PatientNoteModel model = this.DataContext as PatientNoteModel;
            if (model != null) {
                model.SaveNoteToDb();
            }
        }
        /// <summary>
        /// The preview event reaches this control before the text box does. Escape therefore
        /// cancels editing and is marked handled before the text box sees it, while other keys pass
        /// through.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                PatientNoteModel model = this.DataContext as PatientNoteModel;
                if (model != null) {
                    model.CancelEdit();
                }
                e.Handled = true;
            }
        }
    }
}
