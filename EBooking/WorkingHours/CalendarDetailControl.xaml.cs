/*
 * Week of the selected working-hours rule (CalendarDetailModel) in a calendar control: one column
 * per day of the rule, its day segments as entries. In edit mode a new or double-clicked segment
 * opens the day segment form; a segment moved or resized with the mouse keeps its new place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using EBooking.FormsEmbeded;

namespace EBooking.WorkingHours
{
    public partial class CalendarDetailControl : UserControl
    {
        private CalendarDetailModel model;

        public CalendarDetailControl()
        {
            InitializeComponent();
            // The calendar asks for its day columns and their entries through these events, and
            // reports new, edited, moved and deleted entries through AppointmentUI; each handler
            // answers from the current model.
            ruleCalendar.NavigationCommandEvent += RuleCalendar_NavigationCommandEvent;
            ruleCalendar.RequestLoadDateSegmentEntriesEvent += RuleCalendar_RequestLoadDateSegmentEntriesEvent;
            ruleCalendar.AppointmentUI += RuleCalendar_AppointmentUI;
            // The old model is unsubscribed first, so a replaced DataContext no longer
            // re-initialises this calendar.
            DataContextChanged += (sender, e) =>
            {
                if (model != null)
                {
                    model.DaysChanged -= Model_DaysChanged;
                }
                model = DataContext as CalendarDetailModel;
                if (model != null)
                {
                    model.DaysChanged += Model_DaysChanged;
                    // The first lay-out of the days is queued on the dispatcher at DataBind
                    // priority instead of being run inside this handler.
                    Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(Model_DaysChanged));
                }
            };
        }

        private void Model_DaysChanged()
        {
            // Re-initialising the calendar's navigation is how any change of the model's days
            // reaches the view.
            ruleCalendar.Navigate(NavigationCommand.Init);
        }

        private void RuleCalendar_NavigationCommandEvent(object sender, NavigationCommandEventArgs e)
        {
            if (model == null)
            {
                return;
            }
            // An empty list when no rule is shown, since GetDayDescriptions then returns no
            // columns.
            var days = model.GetDayDescriptions();
            e.ReturnDateSegments = days;
            if (days.Count > 0)
            {
                // Keeps the cursor's time of day and moves it onto the first day column, starting
                // at 7:00 when there is no cursor yet. A cursor at 9:30 becomes the first column's
                // date plus 9:30. With no columns the cursor is left as it was.
                TimeSpan time = e.CursorRef != null ? e.CursorRef.Time : TimeSpan.FromHours(7);
                e.CursorRef = new DateTimeSegmentRef(days[0].CalendarId, days[0].Date + time);
            }
        }

        private void RuleCalendar_RequestLoadDateSegmentEntriesEvent(object sender, RequestLoadDateSegmentEntriesEventArgs e)
        {
            if (model == null)
            {
                return;
            }
            var requested = e.RequestedCalenSegments.ToList();
            // Entries are only the segments of the requested columns; the fourth argument is
            // always an empty ITimeSegment array.
            ruleCalendar.LoadDateSegmentEntries(e.RequestID, requested, model.GetDaySegments(requested), new ITimeSegment[0]);
        }

        private void RuleCalendar_AppointmentUI(object sender, CalendarCntl.AppointmentUIEventArgs e)
        {
            if (model == null || e.Appointment == null)
            {
                return;
            }
            if (!model.IsEditMode)
            {
                // outside edit mode the rule is only shown
                e.Result = null;
                return;
            }
            // Each command below works on the entry's id, column and times as the calendar reports
            // them.
            CalendarCntl.VisualAppointment va = e.Appointment;
            switch (e.Command)
            {
                // New, resized-new and copied entries open the day segment form with no existing
                // segment, so the form creates one.
                case AppointmentUICommand.New:
                case AppointmentUICommand.NewResized:
                case AppointmentUICommand.NewCopy:
                    model.NewDaysegmentModel.Initialize(null, new CalenCntlStub(ruleCalendar), e.Command, new VisualAppointmentStub(va));
                    model.NewDaysegmentModel.Show();
                    break;
                // Edit opens the form on the stored segment with the entry's id; FindDaySegment
                // returns null when no segment has that id.
                case AppointmentUICommand.Edit:
                    model.NewDaysegmentModel.Initialize(model.FindDaySegment(va.Id), new CalenCntlStub(ruleCalendar), e.Command, new VisualAppointmentStub(va));
                    model.NewDaysegmentModel.Show();
                    break;
                // A finished move or resize is written straight into the rule with the new column
                // and times, without opening the form.
                case AppointmentUICommand.ModifyEnd:
                    model.MoveDaySegment(va.Id, va.CalendarId, va.BeginTime, va.EndTime);
                    break;
                case AppointmentUICommand.Delete:
                    model.RemoveDaySegment(va.Id);
                    break;
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // The null checks cover a DataContext that is not a CalendarDetailModel, in which case
            // these buttons do nothing.
            model?.Edit();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            model?.Save();
        }

        private void StornoButton_Click(object sender, RoutedEventArgs e)
        {
            model?.Storno();
        }
    }
}
