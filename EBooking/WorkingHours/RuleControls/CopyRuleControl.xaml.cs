/*
 * Lets the user pick dates to copy rules onto and saves them through a CopyRulesModel in the
 * DataContext. Dates chosen in the picker reach the model through its SelectDate handler. Saving
 * either stores the dates and ends the hosting window, or, if the model is not ready, lists the
 * colliding dates in an error bubble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CxControls;


namespace EBooking.WorkingHours.RuleControls
{
    /// <summary>
    /// Interaction logic for CopyRuleControl.xaml
    /// </summary>
    public partial class CopyRuleControl : UserControl
    {
        public CopyRuleControl()
        {
            InitializeComponent();
            DataContextChanged += ((sender, e) =>
            {
                // operace pro připojení eventhandlerů na model jsou zabaleny v metodě ft, protože nemám jistotu, žc jsou 
                // již nastavené propertouy datacontextu. Tj první změna mohla nastat spuštěná z binidngu xaml. Takže se musím podívat
                //do pipeliny co se v ní děje za operace. A nejlepší se zdá do priority DataBind.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(ft));
            });
        }

        private void ft()
        {
            CopyRulesModel model = this.DataContext as CopyRulesModel;
            if (model != null)
                DatePicker.SelectDate += model.SelectDate;
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            CopyRulesModel model = this.DataContext as CopyRulesModel;
            if (model != null)
            {
                if (model.IsReadyToSave)
                {
                    // Ending the window is tried only after Save has run, and only when
                    // _IsMyWndReady is true.
                    model.Save();
                    if (this._IsMyWndReady())
                        this._QuitMyWnd(true);
                }
                else
                {
                    // Dates whose IsValid is false are formatted as dd.MM.yyyy and joined with
                    // line breaks. For example, two collisions become two date lines under the
                    // heading.
                    IEnumerable<SelectedDate> collides = from d in model.SelectedDates where d.IsValid  == false select d;

                    string caption = "Není možné uložit kvůli kolizím";
                    string msg = "Kolizní dny :" + Environment.NewLine;
                    msg += collides.Select(d => d.Date.ToString("dd.MM.yyyy")).Aggregate((first, second) => { return first + Environment.NewLine + second; });

                    this._ShowAsMessageBub(caption, msg, new CxButton[] { CxButton.OK }, CxMessageIcons.Error);
                }
            }
        }
    }
}
