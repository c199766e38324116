/*
 * Adapts a working-hours day segment to the appointment, document and date-segment interfaces that
 * a calendar control consumes, so segments can be drawn like appointments. The constructors chain:
 * the DaySegmentInfo overload passes its segment and user name to the calendar/date overload. That
 * overload first runs the DaySegmentDef overload, which copies the times, type, color, id and
 * activity group. Much of the display output depends on IsCurrentUserDaySegment: the current
 * user's segments show their type and their own color, while other users' segments show the user's
 * name in a break color. Appointment features that segments lack return fixed empty, false or
 * default values.
 */
using System;
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using Patient = cz.valvivex.com.EBooking.Patient;

namespace EBooking.WorkingHours
{
    public class DaySegmentDefPresenter : IAppointment, IDocument, IDateSegmentRef
    {
        #region Fields

        private Guid calendarID;
        private AppointmentFace color;
        private DateTime date;
        private TimeSpan endTime;
        private Guid id;
        private bool isPreapp;
        private ActivityGroup primaryActivityGroup;
        private TimeSpan startTime;
        private TimeSegmentType type;
        private string userName;

        private DaySegmentInfo _daySegInfo;
        private DaySegmentDef _orig;
        #endregion

        #region Constructors

        public DaySegmentDefPresenter()
        {
        }

        /// <summary>
        /// A null PrimaryActivityGroup is replaced by an empty ActivityGroup, so the group stays
        /// non-null unless ActivityGroup is later set to null.
        /// </summary>
        public DaySegmentDefPresenter(DaySegmentDef orig)
        {
            _orig = orig;
            startTime = orig.StartTime;
            endTime = orig.EndTime;
            primaryActivityGroup = orig.PrimaryActivityGroup ?? new ActivityGroup();
            type = orig.Type;
            color = orig.Color;
            id = orig.ID;
        }

        public DaySegmentDefPresenter(DaySegmentDef orig, Guid calid, DateTime date, bool isCurrentUserDaySegment, string userName)
            : this(orig)
        {
            this.calendarID = calid;
            this.date = date;
            this.userName = userName;
            this.IsCurrentUserDaySegment = isCurrentUserDaySegment;
        }
        #endregion

        /// <summary>
        /// daySegInfo and its User must be non-null, because both are read in the chained call
        /// before this body runs; only this overload fills _daySegInfo.
        /// </summary>
        public DaySegmentDefPresenter(Guid calid, DateTime dateTime, bool isCurrentUserDaySegment, DaySegmentInfo daySegInfo)
            : this(daySegInfo.DaySegment, calid, dateTime, isCurrentUserDaySegment, daySegInfo.User.Name)
        {
            _daySegInfo = daySegInfo;
        }

        #region Properties

        /// <summary>
        /// For example, a current-user Web segment yields the Web label from GetTypeString, whereas
        /// another user's segment yields that user's name.
        /// </summary>
        public string Activity
        {
            get
            {
                string ret = string.Empty;

                if (IsCurrentUserDaySegment)
                {
                    ret = GetTypeString(type);
                }
                else
                {
                    ret = userName;
                }

                return ret;
            }
        }

        public ActivityGroup ActivityGroup
        {
            get { return primaryActivityGroup; }
            set { primaryActivityGroup = value; }
        }

        public TimeSpan BeginTime
        {
            get { return startTime; }
        }

        public Guid CalendarId
        {
            get { return calendarID; }
            set { calendarID = value; }
        }

        public string CalendarName
        {
            // Derived from the calendar id through two extension methods, not from any calendar's
            // stored name; EBCalendarName gives the stored name.
            get { return calendarID.ToDayOfWeekInDefinition().ToDayOfWeekName(); }
        }

        public AppointmentFace Color
        {
            get
            {
                AppointmentFace ret = color;
                // Other users' segments always get the user-break face, whatever color was stored;
                // the setter still updates the stored value.
                if (this.IsCurrentUserDaySegment == false)
                {
                    ret = AppointmentFace.PX_UserBreak;
                }
                return ret;
            }
            set { color = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public int Duration
        {
            // Counts whole minutes, truncated: 08:00 to 09:30 gives 90, and 08:00 to 08:00:59
            // gives 0; an end before the start gives a negative value.
            get { return (int)(endTime - startTime).TotalMinutes; }
        }

        public string EBCalendarName
        {
            get
            {
                string ret = string.Empty;

                // Empty unless the presenter was built from a DaySegmentInfo that has a calendar.
                if (_daySegInfo != null && _daySegInfo.Calendar != null)
                {
                    ret = _daySegInfo.Calendar.Name;
                }

                return ret;
            }
        }

        public string Email
        {
            get { return string.Empty; }
        }

        public TimeSpan EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public bool FreeAppointment
        {
            get { return false; }
        }

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Set by the calendar-aware constructors, and it drives Activity, Color and Note; the
        /// parameterless and DaySegmentDef-only constructors leave it false.
        /// </summary>
        public bool IsCurrentUserDaySegment { get; set; }

        public bool IsEdited { get; set; }

        public bool IsEventEmail
        {
            get { return false; }
        }

        public bool IsEventNote
        {
            get { return false; }
        }

        public bool IsEventSms
        {
            get { return false; }
        }

        public bool IsEventTodoTask
        {
            get { return false; }
        }

        public bool IsEventFromClickDoc
        {
            get { return false; }
        }

        public string Label
        {
            get
            {
                string ret = string.Empty;
                if (primaryActivityGroup != null)
                    ret = primaryActivityGroup.Label;
                return ret;
            }
            // Assignments are ignored; the label always comes from the activity group.
            set { }
        }

        public int MaxPatientNum
        {
            // Reports no patient limit; assigned values are discarded.
            get { return int.MaxValue; }
            set { }
        }

        public string Note
        {
            get
            {
                string ret = string.Empty;

                // Only the current user's segments show the activity group's text; other segments
                // get an empty note.
                if (IsCurrentUserDaySegment && primaryActivityGroup != null)
                    ret = primaryActivityGroup.ToString();

                return ret;
            }
        }

        public Guid? OriginalCalendarId
        {
            // Always null, and assignments are discarded.
            get { return null; }
            set { }
        }

        public System.Collections.Generic.IList<IPatient> Patients
        {
            get
            {
                // Returns a new empty array on every read, so segments carry no patients.
                return new Patient[0];
            }
        }

        public string Phone
        {
            get { return string.Empty; }
        }

        public bool PreAppointment
        {
            get { return isPreapp; }
            set { isPreapp = value; }
        }
        public bool ClickDocNotifyOff
        {
            get { return false; }
        }
        public PresenceState PresenceState
        {
            get { return PresenceState.PS_VALID; }
        }

        public DateTime PresenceStateDate { get; private set; }

        public bool ParticipationConfirmed
        {
            get { return false; }
        }

        public CalendarCntlTypes.ParticipationBySmsReply ParticipationBySmsReply
        {
            get { return CalendarCntlTypes.ParticipationBySmsReply.Unrecognized; }
        }

        public bool PrivateEvent
        {
            get { return false; }
        }

        public AppointmentSource Source
        {
            get { return AppointmentSource.AS_USER; }
        }

        public TimeSpan StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public TimeSegmentType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string TypeString
        {
            get { return GetTypeString(Type); }
            set { }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public bool WebSynchronized
        {
            get { return false; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Maps the four known segment types to Czech labels; any other value yields an empty
        /// string.
        /// </summary>
        public static string GetTypeString(TimeSegmentType type)
        {
            string typeString = string.Empty;

            switch (type)
            {
                case TimeSegmentType.Timed:
                    typeString = "Časový";
                    break;

                case TimeSegmentType.Web:
                    typeString = "Webový";
                    break;

                case TimeSegmentType.Free:
                    typeString = "Volný";
                    break;

                case TimeSegmentType.Blocked:
                    typeString = "Blokovaný";
                    break;
            }

            return typeString;
        }

        /// <summary>
        /// Produces the calendar id in hyphenated 'd' form, the start and end in the invariant 'c'
        /// TimeSpan form and the date in the current culture's short format, e.g. the id, then
        /// |08:00:00-09:30:00|, then the date.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}|{1}-{2}|{3}",
                CalendarId.ToString("d"),
                startTime.ToString("c"),
                endTime.ToString("c"),
                Date.ToShortDateString());
        }

        #endregion Methods
    }
}
