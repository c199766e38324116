/*
 * A working-hours time segment as the calendar control shows it (ITimeSegment). Besides the
 * segment's own values it gives the free times inside the segment that fit the activity or free
 * time block chosen in the main window (HighlightTimes).
 */
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EBooking
{
    public class TimeSegmentWrapper : ITimeSegment, IWorkingHoursSegment
    {
        private readonly ITimeSegmentWrapperParent parent;
        private readonly TimeSegment timeSegment;

        public event PropertyChangedEventHandler PropertyChanged;

        public TimeSegmentWrapper(ITimeSegmentWrapperParent parent, TimeSegment timeSegment)
        {
            this.parent = parent;
            this.timeSegment = timeSegment;
            if (parent != null)
            {
                parent.PropertyChanged += Parent_PropertyChanged;
            }
        }

        public TimeSegment TimeSegment => timeSegment;

        public Guid Id => timeSegment.Id;
        public Guid CalendarId => timeSegment.CalendarId;
        public DateTime Date => timeSegment.Date;
        public TimeSpan BeginTime => timeSegment.BeginTime;
        public TimeSpan EndTime => timeSegment.EndTime;
        public TimeSegmentFace Color => timeSegment.Color;
        public string Label => timeSegment.Label;
        public string Note => timeSegment.Note;
        public TimeSegmentType Type => timeSegment.Type;
        public int UnitTime => timeSegment.UnitTime;
        public string UserID => timeSegment.UserID;
        public Guid RuleID => timeSegment.RuleID;

        public Guid[] GlobalActivitiesIDs =>
            (timeSegment.Activities ?? new ActivityInfo[0]).Select(a => a.ActivityID).ToArray();

        /// <summary>Symbols are hidden in the horizontal (month-like) orientation.</summary>
        public bool HideGraficalSymbols => parent != null && parent.CalendarControlOrientation == OrientationSwitchItemType.Horizontal;

        public bool HighLightingEnabled => parent != null && parent.HighLightingEnabled == true;

        /// <summary>
        /// Free intervals of the segment (not covered by an appointment) long enough for the active
        /// activity, when the segment offers it, or for the active free time block.
        /// </summary>
        public List<Tuple<TimeSpan, TimeSpan>> HighlightTimes
        {
            get
            {
                var result = new List<Tuple<TimeSpan, TimeSpan>>();
                if (!HighLightingEnabled)
                {
                    return result;
                }
                int duration = 0;
                Activity activity = parent.ActiveActivity;
                FreeTimeBlock block = parent.ActiveFreeTimeBlock;
                if (activity != null)
                {
                    ActivityInfo info = (timeSegment.Activities ?? new ActivityInfo[0]).FirstOrDefault(a => a.ActivityID == activity.ID);
                    if (info == null)
                    {
                        return result;
                    }
                    duration = info.Duration > 0 ? info.Duration : activity.GetDuration();
                }
                else if (block != null)
                {
                    duration = block.Duration;
                }
                else
                {
                    return result;
                }

                var busy = (parent.GetAppointmentsInDateRef(this) ?? new AppointmentCli[0])
                    .Where(a => !a.Canceled && a.CalendarId == CalendarId && a.Date.Date == Date.Date)
                    .Select(a => new { Begin = a.BeginTime, End = a.BeginTime + TimeSpan.FromMinutes(a.Duration) })
                    .Where(a => a.End > BeginTime && a.Begin < EndTime)
                    .OrderBy(a => a.Begin);
                TimeSpan free = BeginTime;
                foreach (var app in busy)
                {
                    AddGap(result, free, app.Begin, duration);
                    if (app.End > free)
                    {
                        free = app.End;
                    }
                }
                AddGap(result, free, EndTime, duration);
                return result;
            }
        }

        private static void AddGap(List<Tuple<TimeSpan, TimeSpan>> gaps, TimeSpan from, TimeSpan to, int minutes)
        {
            if (to - from >= TimeSpan.FromMinutes(Math.Max(minutes, 1)))
            {
                gaps.Add(Tuple.Create(from, to));
            }
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ActiveActivity":
                case "HighLightingEnabled":
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HighlightTimes)));
                    break;
                case "CalendarControlOrientation":
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HideGraficalSymbols)));
                    break;
            }
        }
    }
}
