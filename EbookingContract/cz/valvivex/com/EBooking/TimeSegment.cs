/*
 * Represents one calendar time segment on a given day. Most of its data lives in a held
 * TimeSegmentDef, and the matching properties forward to it. Date, Id, OriginalCalendarId and
 * WorkingHoursInfo are stored on the segment itself. Activities, RuleID and UserID are read-only
 * views of WorkingHoursInfo that fall back to an empty array, Guid.Empty or String.Empty, and they
 * are not data members.
 */
using CalendarCntl.Contract;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class TimeSegment
    {
        /// <summary>
        /// Every forwarding property reaches this field through timeSegmentDef, which replaces a
        /// null with a new instance.
        /// </summary>
        private TimeSegmentDef _timeSegmentDef = new TimeSegmentDef();

        private Guid? originalCalendarId;

        public TimeSegment() { }

        /// <summary>
        /// The id and calid arguments go into the new definition, so this segment's own Id stays
        /// Guid.Empty. date is kept on the segment, not in the definition.
        /// </summary>
        public TimeSegment(Guid id, Guid calid, DateTime date, TimeSpan startTime, TimeSpan endTime, string label, TimeSegmentWHInfo whinfo)
        {
            TimeSegmentDef tsd = new TimeSegmentDef();
            tsd.Id = id;
            tsd.CalendarId = calid;
            Date = date;
            tsd.BeginTime = startTime;
            tsd.EndTime = endTime;
            tsd.Label = label;
            _timeSegmentDef = tsd;
            WorkingHoursInfo = whinfo;
        }

        /// <summary>
        /// Keeps def by reference, so setting BeginTime, Label and similar properties here also
        /// changes the caller's def. A null def leaves the fresh one from the field initializer,
        /// and seg must not be null.
        /// </summary>
        public TimeSegment(DateSegmentRef seg, TimeSegmentDef def)
            : this()
        {
            if (def != null)
            {
                _timeSegmentDef = def;
            }
            Date = seg.Date;
        }

        /// <summary>
        /// Works like the two-argument form, and also sets the segment's own Id.
        /// </summary>
        public TimeSegment(DateSegmentRef seg, TimeSegmentDef def, Guid id)
        {
            if (def != null)
            {
                _timeSegmentDef = def;
            }
            Date = seg.Date;
            Id = id;
        }

        public ActivityInfo[] Activities
        {
            get
            {
                // A new empty array is returned whenever WorkingHoursInfo or its Activities is
                // null, so callers never get null.
                ActivityInfo[] retval = new ActivityInfo[0];

                if (WorkingHoursInfo != null && WorkingHoursInfo.Activities != null)
                    retval = WorkingHoursInfo.Activities;

                return retval;
            }
        }

        [DataMember()]
        public List<ActivityType> ActivityTypes
        {
            get
            {
                return timeSegmentDef.ActivityTypes;
            }
            set
            {
                timeSegmentDef.ActivityTypes = value;
            }
        }

        [DataMember()]
        public TimeSpan BeginTime
        {
            get
            {
                return timeSegmentDef.BeginTime;
            }
            set
            {
                timeSegmentDef.BeginTime = value;
            }
        }

        [DataMember()]
        public Guid CalendarId
        {
            get
            {
                return timeSegmentDef.CalendarId;
            }
            set
            {
                timeSegmentDef.CalendarId = value;
            }
        }

        [DataMember()]
        public TimeSegmentFace Color
        {
            get
            {
                return timeSegmentDef.Color;
            }
            set
            {
                timeSegmentDef.Color = value;
            }
        }

        [DataMember()]
        public DateTime Date { get; set; }

        [DataMember()]
        public TimeSpan EndTime
        {
            get
            {
                return timeSegmentDef.EndTime;
            }
            set
            {
                timeSegmentDef.EndTime = value;
            }
        }

        [DataMember()]
        public Guid Id { get; set; }

        [DataMember()]
        public string Label
        {
            get
            {
                return timeSegmentDef.Label;
            }
            set
            {
                timeSegmentDef.Label = value;
            }
        }

        [DataMember()]
        public string Note
        {
            get { return timeSegmentDef.Note; }
            set { timeSegmentDef.Note = value; }
        }

        [DataMember()]
        public Guid? OriginalCalendarId
        {
            get { return originalCalendarId; }
            set { originalCalendarId = value; }
        }

        public Guid RuleID
        {
            get
            {
                Guid retval = Guid.Empty;
                if (WorkingHoursInfo != null)
                    retval = WorkingHoursInfo.RuleID;

                return retval;
            }
        }

        [DataMember()]
        public TimeSegmentType Type
        {
            get
            {
                return timeSegmentDef.Type;
            }
            set
            {
                timeSegmentDef.Type = value;
            }
        }

        [DataMember()]
        public int UnitTime
        {
            get
            {
                return timeSegmentDef.UnitTime;
            }
            set
            {
                timeSegmentDef.UnitTime = value;
            }
        }

        public string UserID
        {
            get
            {
                string retval = String.Empty;
                if (WorkingHoursInfo != null)
                    retval = WorkingHoursInfo.UserID;

                return retval;
            }
        }

        [DataMember()]
        public TimeSegmentWHInfo WorkingHoursInfo { get; set; }

        /// <summary>
        /// Creates the definition on demand, because data contract deserialization skips
        /// constructors and field initializers and would otherwise leave _timeSegmentDef null.
        /// </summary>
        private TimeSegmentDef timeSegmentDef
        {
            get
            {
                if (this._timeSegmentDef == null)
                    this._timeSegmentDef = new TimeSegmentDef();
                return this._timeSegmentDef;
            }
        }

        /// <summary>
        /// Hands out a new TimeSegmentDef built from the held one, not the held instance itself.
        /// </summary>
        public TimeSegmentDef GetTimeSegmentDefClone()
        {
            return new TimeSegmentDef(this.timeSegmentDef);
        }

        /// <summary>
        /// Gives the id, calendar id, date, begin time and label separated by pipes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}|{3}|{4}", Id, CalendarId, Date, BeginTime, Label);
        }
    }
}
