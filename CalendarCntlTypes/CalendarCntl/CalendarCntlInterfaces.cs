/*
 * Defines the delegates and event arguments a calendar control uses to report loaded segments and
 * cursor moves, to pass navigation commands and to request loading of date segment entries. It
 * also defines the small contracts that identify a calendar day or moment by calendar id and date.
 * DateTimeSegmentRef is the only concrete reference. It stores one DateTime and exposes Date and
 * Time as views over it, so setting one part keeps the other. NavigationCommandEventArgs carries a
 * command and the last date segment in, and leaves CursorRef and ReturnDateSegments writable for a
 * handler to fill.
 */
using CalendarCntl;
using System;
using System.Collections.Generic;

namespace CalendarCntl
{
    public delegate void CalenSegmentsLoadedEventHandler(object sender, CalenSegmentsLoadEventArgs e);

    public class CalenSegmentsLoadEventArgs : EventArgs
    {
        public CalenSegmentsLoadEventArgs()
        {
        }
    }

    public delegate void CursorChangedHandler(object sender, CursorChangedEventArgs e);

    public class CursorChangedEventArgs : EventArgs
    {
        public Contract.IDateTimeSegmentRef CursorRef;

        /// <summary>
        /// Wraps the id and moment in a new DateTimeSegmentRef and chains to the interface
        /// constructor, so both constructors end with CursorRef set.
        /// </summary>
        public CursorChangedEventArgs(Guid calenid, DateTime datim) : this(new Contract.DateTimeSegmentRef(calenid, datim))
        {
        }

        public CursorChangedEventArgs(Contract.IDateTimeSegmentRef dts)
        {
            // Stored as given, with no null check, so handlers may receive a null CursorRef.
            CursorRef = dts;
        }
    }
}

namespace CalendarCntl.Contract
{
    public interface IDateSegmentRef
    {
        Guid CalendarId { get; }

        DateTime Date { get; }
    }

    public class DateTimeSegmentRef : IDateTimeSegmentRef
    {
        /// <summary>
        /// Together with _datim this is all the state a reference holds.
        /// </summary>
        private Guid _calenid;

        public DateTimeSegmentRef(Guid calenid, DateTime datim)
        {
            CalendarId = calenid;
            DateTime = datim;
        }

        public DateTimeSegmentRef(IDateSegmentRef idsr, TimeSpan time)
        {
            CalendarId = idsr.CalendarId;
            // Taking idsr.Date.Date drops any time part before the time is added, so a Date
            // carrying 15:00 combined with time 08:30 gives that day at 08:30, not 23:30.
            DateTime = idsr.Date.Date + time;
        }

        private DateTime _datim;

        public Guid CalendarId { get => _calenid; set => _calenid = value; }

        /// <summary>
        /// The getter returns midnight of the stored day. The setter swaps only the day and keeps
        /// the stored time, so 10:15 on the old day becomes 10:15 on the new day.
        /// </summary>
        public DateTime Date { get => _datim.Date; set => _datim = value.Date + Time; }

        public DateTime DateTime { get => _datim; set => _datim = value; }

        /// <summary>
        /// The setter keeps the day and replaces the time of day. Because the value is added to the
        /// date, 25 hours rolls into the next day at 01:00.
        /// </summary>
        public TimeSpan Time { get => _datim.TimeOfDay; set => _datim = _datim.Date + value; }

        /// <summary>
        /// Compares only the calendar day of both values, ignoring CalendarId and time of day. Two
        /// nulls count as equal, and exactly one null as unequal.
        /// </summary>
        public static bool IsDateEqual(DateTimeSegmentRef last, DateTimeSegmentRef current)
        {
            if (last == null && current == null)
                return true;
            if (last == null || current == null)
                return false;

            if (current.DateTime.Date == last.DateTime.Date)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Requires the same CalendarId and the same DateTime to the tick. Null handling matches
        /// IsDateEqual.
        /// </summary>
        public static bool IsEqual(DateTimeSegmentRef last, DateTimeSegmentRef current)
        {
            if (last == null && current == null)
                return true;
            if (last == null || current == null)
                return false;
            if (current.CalendarId == last.CalendarId && current.DateTime == last.DateTime)
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            // No space precedes "Guid:", so the id text runs straight on from the seconds.
            return DateTime.ToString("dd.MM.yy H:mm:ss") + "Guid: " + CalendarId.ToString();
        }
    }

    public interface IDateSegmentDescription : IDateSegmentRef, System.ComponentModel.INotifyPropertyChanged
    {
        string CalendarName { get; }

        string CalendarShortName { get; }

        bool IsDayNote { get; }

        bool IsFirstInGroup { get; }

        bool IsLastInGroup { get; }

        bool MarkAreaByActionDuration { get; }

        bool PermanentDisplayNumberOfOrders { get; }
    }

    public interface ITimeSegment : IDateSegmentRef, ITimeSegmentParams, IDocument, System.ComponentModel.INotifyPropertyChanged
    {
        bool HideGraficalSymbols { get; }

        bool HighLightingEnabled { get; }

        List<Tuple<TimeSpan, TimeSpan>> HighlightTimes { get; }
    }


    public interface IDateTimeSegmentRef : IDateSegmentRef
    {
        DateTime DateTime { get; }

        TimeSpan Time { get; }
    }

    public interface IDocument
    {
        Guid Id { get; }
    }

    public enum NavigationCommand
    {
        Init = 0,
        Next = 1,
        Previous = 2,
        NextPage = 3,
        PreviousPage = 4,
        JumpNext = 5,
        JumpPrevious = 6,
        Up = 7,
        DirectNavigation = 8,
        DirectNavigationAppend = 9
    }

    public delegate void NavigationCommandEventHandler(object sender, NavigationCommandEventArgs e);

    public class NavigationCommandEventArgs : EventArgs
    {
        /// <summary>
        /// NavCommand and NavDateSegment are the read-only inputs fixed at construction. CursorRef
        /// and ReturnDateSegments are public fields a handler writes results into.
        /// </summary>
        public readonly NavigationCommand NavCommand;

        public readonly IDateSegmentRef NavDateSegment;

        public DateTimeSegmentRef CursorRef;

        public IEnumerable<IDateSegmentDescription> ReturnDateSegments;

        public NavigationCommandEventArgs(NavigationCommand cmd, IDateSegmentRef lastsgm)
        {
            NavCommand = cmd;
            NavDateSegment = lastsgm;
            // Stays null unless a handler assigns it, so readers must test for null before
            // enumerating.
            ReturnDateSegments = null;
        }
    }

    public delegate void RequestLoadDateSegmentEntriesEventHandler(object sender, RequestLoadDateSegmentEntriesEventArgs e);

    public class RequestLoadDateSegmentEntriesEventArgs : EventArgs
    {
        /// <summary>
        /// All three fields are public and mutable after construction. The token is only carried
        /// here for handlers to observe.
        /// </summary>
        public System.Threading.CancellationToken Cancellation;

        public IEnumerable<IDateSegmentRef> RequestedCalenSegments;

        public Guid RequestID;

        public RequestLoadDateSegmentEntriesEventArgs(Guid requestId, System.Threading.CancellationToken cancel, IEnumerable<IDateSegmentRef> calenSegments)
        {
            RequestID = requestId;

            Cancellation = cancel;
            RequestedCalenSegments = calenSegments;
        }
    }
}
