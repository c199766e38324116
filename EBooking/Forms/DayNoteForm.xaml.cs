/*
 * Edits the note for one calendar day through a DayNoteFormModel that the caller supplies as
 * DataContext. Whenever the context is set, the model's Init is queued with this control's
 * dispatcher. Typed dates go into the model, Save and Delete call its database methods, and
 * unloading disposes it. Each of these actions first validates the date box and stops with an
 * error message if validation fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CxControls;

namespace EBooking.Forms
{
    /// <summary>
    /// Interaction logic for DayNoteForm.xaml
    /// </summary>
    public partial class DayNoteForm : System.Windows.Controls.UserControl
    {
        #region "Constructor"
        public DayNoteForm()
        {
            InitializeComponent();

            // BeginInvoke queues Init instead of running it inside the change notification, so it
            // runs later at DataBind priority, once for every context change.
            this.DataContextChanged += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    this._dayNoteModel.Init(this.Dispatcher);
                }));
            };
        }
        #endregion


        #region  "Properties"
        public DayNoteFormModel DayNoteModel
        {
            get { return this._dayNoteModel; }
        }
        #endregion


        #region "Private properties"
        private DayNoteFormModel _dayNoteModel
        {
            // DataContext must be a DayNoteFormModel; any other type makes this cast throw
            // InvalidCastException.
            get { return (DayNoteFormModel)this.DataContext; }
        }
        #endregion


        #region "Controls events"
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes only when the hosting window is ready, without an animation.
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd(null, AnimationMode.None);
            }
        }

        private void DateTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Invalid text leaves the model's previous date unchanged, so the model only ever
            // receives text that passed validation.
            if (!this.Validate())
                return;

            this.DayNoteModel.Date = ((CxTextBox)sender).Text;
        }


        private void DayNoteForm_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Ties the model's lifetime to this control leaving the visual tree.
            this.DayNoteModel.Dispose();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Validate())
                return;

            this.DayNoteModel.DeleteNoteFromDb();
            // Focus goes back to the date box so the user can type the next date right away.
            this.dateTb.Focus();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Validate())
                return;

            this.DayNoteModel.SaveNoteToDb();
            this.dateTb.Focus();
        }
        #endregion


        #region "Private methods"
        private bool Validate()
        {
            // A list lets more boxes be checked in the same loop; at present only the date box is
            // checked.
            List<CxTextBox> controls = new List<CxTextBox>
                                       {
                                           this.dateTb,
                                       };

            foreach (CxTextBox control in controls)
            {
                // Stops at the first box in error: it shows the message, focuses that box and
                // returns false. Returns true only when every box passes.
                control.Validate();

                if (control.IsError)
                {
                    CxButton result = (CxButton)this._MyWindow()._ShowAsMessageBox(@"Špatné vstupní údaje.", String.Empty, new[] { CxButton.OK }, CxMessageIcons.Error);

                    control.Focus();
                    return false;
                }
            }

            return true;
        }

        private void wrongDatePopup()
        {
            CxButton result = (CxButton)this._MyWindow()._ShowAsMessageBox(@"Koncové datum musí být vyšší než počáteční.", @"Upravte prosím datum Od nebo Do.", new[] { CxButton.OK }, CxMessageIcons.Error);
            this.dateTb.Focus();
        }
        #endregion
    }
}
