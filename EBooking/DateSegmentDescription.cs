/*
 * Describes one date segment of a calendar: its calendar id, names and date, plus display flags
 * such as group boundaries and day-note marking. Only IsDayNote raises PropertyChanged, and only
 * when its value actually changes. Every other setter stores the value silently, so a bound view
 * sees changes to those properties only when it rereads them. When the trace switch is enabled,
 * each notification is logged with a start line and an end line around the handler calls.
 */
using System.Diagnostics;
using System;
using CalendarCntl.Contract;
using System.ComponentModel;

namespace EBooking
{
    public class DateSegmentDescription : IDateSegmentDescription, IDateSegmentRef, INotifyPropertyChanged
	{
		/// <summary>
		/// The switch name is the lowercased type name, and the default value "1" leaves tracing on
		/// unless configuration sets the switch otherwise.
		/// </summary>
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DateSegmentDescription).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DateSegmentDescription).ToString(), "1");

        private Guid _calendarId;
        private string _calendarName;
        private string _calendarShortName;
        private DateTime _date;
        private bool _isDayNote;
        private bool _isFirstInGroup;
        private bool _isLastInGroup;
        private bool _markAreaByActionDuration;
        private bool _permanentDisplayNumberOfOrders;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid CalendarId
        {
            get
            {
                return this._calendarId;
            }
            set
            {
                this._calendarId = value;
            }
        }

        public string CalendarName
        {
            get
            {
                return this._calendarName;
            }
            set
            {
                this._calendarName = value;
            }
        }

        public string CalendarShortName
        {
            get
            {
                return this._calendarShortName;
            }
            set
            {
                this._calendarShortName = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return this._date;
            }
            set
            {
                this._date = value;
            }
        }

        public bool IsDayNote
        {
            get
            {
                return this._isDayNote;
            }
            set
            {
                // Skipping equal values means that assigning the current value neither logs nor
                // notifies.
                if (this._isDayNote != value)
                {
                    this._isDayNote = value;
                    this.OnPropertyChanged("IsDayNote");
                }
            }
        }

        public bool IsFirstInGroup
        {
            get
            {
                return this._isFirstInGroup;
            }
            set
            {
                this._isFirstInGroup = value;
            }
        }

        public bool IsLastInGroup
        {
            get
            {
                return this._isLastInGroup;
            }
            set
            {
                this._isLastInGroup = value;
            }
        }

        public bool MarkAreaByActionDuration
        {
            get
            {
                return this._markAreaByActionDuration;
            }
            set
            {
                this._markAreaByActionDuration = value;
            }
        }

        public bool PermanentDisplayNumberOfOrders
        {
            get
            {
                return this._permanentDisplayNumberOfOrders;
            }
            set
            {
                this._permanentDisplayNumberOfOrders = value;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The + and - markers with round-trip "o" timestamps bracket the handler calls, so the
            // gap between the two lines is the time spent in subscribers.
            Trace.WriteLineIf(DateSegmentDescription.ssIntf.Enabled, string.Format("[{0}]+OnPropertyChanged|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), propertyName));
            // Reading the event into a local first means that a subscriber removed on another
            // thread between the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            Trace.WriteLineIf(DateSegmentDescription.ssIntf.Enabled, string.Format("[{0}]-OnPropertyChanged|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), propertyName));
        }
    }
}
