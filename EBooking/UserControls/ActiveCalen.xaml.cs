/*
 * Shows the active calendar and, from the arrow button or from the model's
 * PopCalendarSelectionEvent, opens a CalendarSearch pop-up beside the control. The picked Calendar
 * is passed to ActiveCalendarModel.SetActiveCalendar, and focus then returns to the calendar
 * control.
 */
#region using directives
using System;
using System.Windows.Controls;
using cz.valvivex.com.EBooking;
using CxControls;
using System.Windows.Threading;
using System.Windows;
#endregion

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for ActiveCalen.xaml
    /// </summary>
    public partial class ActiveCalen : UserControl
    {
        public ActiveCalen()
        {
            InitializeComponent();

            // Subscription is deferred to DataBind priority so it runs after the new DataContext
            // is in place; the handler attaches to whatever ActiveCalendarModel the context
            // becomes.
            this.DataContextChanged += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() =>
                {
                    ActiveCalendarModel acm = DataContext as ActiveCalendarModel;
                    if (acm != null)
                    {
                        acm.PopCalendarSelectionEvent += () =>
                        {
                            activePatient_SelectActivity();
                        };
                    }
                }));
            };
        }

        public string CalenName { get { return activeCalenName.Content.ToString(); } }

        private void activePatient_SelectActivity()
        {
            // PointToScreen needs the control to be connected to a presentation source, so a
            // control that is not shown opens nothing.
            if (PresentationSource.FromVisual(this) == null)
                return;

            FrameworkElement source = this;
            // Screen point 20 px left of and 17 px above the control's top-left corner, where the
            // pop-up is placed.
            Point posPoint = PointToScreen(new Point(-20, -17));

            ActiveCalendarModel model = DataContext as ActiveCalendarModel;
            if (model != null)
            {
                CalendarSearch search = new CalendarSearch(model.CalendarSearch);
                object eventSelected = CxControls._Extensions._ShowAsEmptyWnd(source, search, posPoint, QuitMode.Modal, AnimationMode.SlideFromRight, model.AnimationTime);
                // A null result means nothing was picked; focus goes back to the calendar control
                // either way.
                if (eventSelected != null)
                {
                    cz.valvivex.com.EBooking.Calendar ca = (cz.valvivex.com.EBooking.Calendar)eventSelected;
                    model.SetActiveCalendar(ca);                    
                }
                model.FocusCalendarControl();
            }         
        }

        private void arrowCalenListButton_Click(object sender, RoutedEventArgs e)
        {
            activePatient_SelectActivity();
        }
    }
}
