/*
 * Value types that describe bookable time groups built from calendar time segments. A
 * TimeSegmentEntry pairs a TimeSegment with its repeat period and weekday, and derives from them
 * an EsBookableTime (weekday and start and end times) and a DAILY or WEEKLY group type.
 * BookableTimeGroupKey combines calendar, the EsAppointmentType whose templates contain the
 * segment, group type and bookable time. TimeSegmentEntryList collects the weeks or days on which
 * the entries under one key occur, and TimeSegmentEntryListKey and EsBookableTimeGroupKeyOptimizer
 * build string ids on top of that. Equality and hashing in these types go through composed
 * strings, so two instances built separately compare equal when their parts match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using cz.valvivex.com.EBooking;
using System.Collections;
using EBookingServer;

namespace EBooking.EServices 
{
    /// <summary>
    /// Groups EsAppointmentTypeTemplate objects under one key. Label and UnitTime come from the
    /// first template, so the array must hold at least one element before either is read.
    /// </summary>
    class EsAppointmentType : IEquatable<EsAppointmentType> {
        // stejně jako id on je definován timeSegment.TimeSegmentId
        private string esAppointmentTypeKey;
        private EsAppointmentTypeTemplate[] esAppointmentTypes;
    

        public EsAppointmentType(string esAppointmentTypeKey, EsAppointmentTypeTemplate[] esAppointmentTypes) {
            this.esAppointmentTypeKey = esAppointmentTypeKey;
            this.esAppointmentTypes = esAppointmentTypes;
        }

        public string Id {
            get { return esAppointmentTypeKey; }
        }

        public string Label {
            get { return esAppointmentTypes [0].Label; }
        }

        public int UnitTime {
            get { return esAppointmentTypes [0].UnitTime; }
        }

        /// <summary>
        /// Equal only when the keys match and the template arrays are both null, or have the same
        /// length and the same template ids joined in order. Order matters, since the joined
        /// strings are compared without sorting.
        /// </summary>
        public bool Equals(EsAppointmentType other) {
            bool retval = string.Equals(esAppointmentTypeKey, other.esAppointmentTypeKey);
            if (retval) {
                if (esAppointmentTypes == null && other.esAppointmentTypes == null)
                    retval = true;
                else if (esAppointmentTypes == null || other.esAppointmentTypes == null)
                    retval = false;
                else {
                    retval = esAppointmentTypes.Length == other.esAppointmentTypes.Length;
                    if (retval) {
                        // no need for Array.Sort, already sorted by  timeSegment.TimeSegmentId
                        retval = string.Equals(string.Join("|", (IEnumerable<EsAppointmentTypeTemplate>)esAppointmentTypes), string.Join("|", (IEnumerable<EsAppointmentTypeTemplate>)other.esAppointmentTypes));
                    }
                }
            }
            return retval;
        }

        public override int GetHashCode() {
            // Hashes the key alone, which stays consistent with Equals because equal objects
            // always have equal keys.
            return esAppointmentTypeKey.GetHashCode();
        }

        public override string ToString() {
            return esAppointmentTypeKey;
        }

        internal bool Exists(Guid timeSegmentId) {
            // True when any template carries the given TimeSegmentId. BookableTimeGroupKey uses
            // this to find the type that a segment belongs to.
            return Array.Find(esAppointmentTypes, delegate(EsAppointmentTypeTemplate at) { return object.Equals(at.TimeSegmentId, timeSegmentId); }) != null;
        }
    }

    class EsAppointmentTypeTemplate : IEquatable<EsAppointmentTypeTemplate> 
    {

        /// <summary>
        /// Copies the segment's fields. UnitTime 0 becomes 15, so a segment with UnitTime 0 reports
        /// 15 and one with 30 keeps 30.
        /// </summary>
        public EsAppointmentTypeTemplate(TimeSegmentEntry info) {
            this.TimeSegmentId = info.TimeSegment.Id;
            this.CalendarId = info.TimeSegment.CalendarId;
            this.TimeSegmentFace = info.TimeSegment.Color;
            this.UnitTime = info.TimeSegment.UnitTime == 0 ? 15 : info.TimeSegment.UnitTime;
            this.Label = info.TimeSegment.Label;
        }

        public Guid CalendarId { get; private set; }

        // nepouziva se, jen jako zaloha EsAppointmentTypeKey
        public string GroupKey {
            get { return string.Format("{0}|{1}|{2}", Label, UnitTime, CalendarId); }
        }

        // stejne jako id on je definován timeSegment.TimeSegmentId, jedině že tady je to string
        public string Id {
            get { return string.Format("{0}", TimeSegmentId); }
        }

        public string Label { get; private set; }

        public TimeSegmentFace TimeSegmentFace { get; private set; }

        public Guid TimeSegmentId { get; private set; }

        public int UnitTime { get; private set; }

        /// <summary>
        /// Compares this template's Guid-string Id with the other type's key.
        /// </summary>
        public bool Equals(EsAppointmentType other) {
            return string.Equals(other.Id, Id);
        }

        public bool Equals(EsAppointmentTypeTemplate other) {
            // Identity is the TimeSegmentId alone. GetHashCode hashes the string form of the same
            // Guid, so both agree.
            return object.Equals(other.TimeSegmentId, TimeSegmentId);
        }

        public override int GetHashCode() {
            return this.Id.GetHashCode();
        }

        public override string ToString() {
            return Id;
        }
    }

    class BookableTimeGroupKey : IEquatable<BookableTimeGroupKey> {
        public BookableTimeGroupKey(TimeSegmentEntry info, IEnumerable<EsAppointmentType> esAppointmentTypes) {
            this.calendarId = info.TimeSegment.CalendarId;
            // musi vratit prave jeden
            EsAppointmentType esAppointmentType = esAppointmentTypes.Where(delegate(EsAppointmentType at) { return at.Exists(info.TimeSegment.Id); }).First();
            this.esAppointmentType = esAppointmentType;
            this.TimeGroupType = info.EsBookableTimeGroupType;
            this.EsBookableTime = info.EsBookableTime;
        }

        public Guid calendarId { get; private set; }     

        public EsAppointmentType esAppointmentType { get; private set; }

        public EsBookableTime EsBookableTime { get; private set; }

        public string Id {
            // Group identity is "{calendarId}|{type key}|{DAILY or WEEKLY}|{weekday|start|end}".
            // Entries that differ only in date share this key.
            get { return string.Format("{0}|{1}|{2}|{3}", calendarId, esAppointmentType.Id, TimeGroupType, EsBookableTime.Id); }
        }

        public string TimeGroupType { get; private set; }

        public bool Equals(BookableTimeGroupKey other) {
            return Id.Equals(other.Id);
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return Id;
        }
    }

    class EsBookableTime : IEquatable<EsBookableTime> {

        public EsBookableTime(TimeSegmentEntry entry) {
            // Daily segments get -1, so every daily segment with the same times shares one
            // EsBookableTime id whatever its weekday. Weekly segments use the weekday's integer
            // value.
            if (entry.RepeatPeriod == RepeatPeriod.Daily)
                this.DayOfWeek = -1;
            else
                this.DayOfWeek = (int) entry.DayOfWeek;
            // Times are formatted with the "hhmmss" pattern, so an 8:30 start reads "083000".
            this.StartTime = entry.TimeSegment.BeginTime.ToString("hhmmss");
            this.EndTime = entry.TimeSegment.EndTime.ToString("hhmmss");
        }

        public int DayOfWeek { get; private set; }

        public string EndTime { get; private set; }

        public string Id {
            get { return string.Format("{0}|{1}|{2}", DayOfWeek, StartTime, EndTime); }
        }

        public string StartTime { get; private set; }

        public bool Equals(EsBookableTime other) {
            return Id.Equals(other.Id);
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return Id;
        }
    }

    class TimeSegmentEntry {
        public TimeSegmentEntry(TimeSegment timeSegment, RepeatPeriod repeatPeriod, DayOfWeek dayOfWeek) {
            this.TimeSegment = timeSegment;
            this.RepeatPeriod = repeatPeriod;
            this.DayOfWeek = dayOfWeek;
        }

        public DayOfWeek DayOfWeek { get; private set; }

        public EsBookableTime EsBookableTime {
            // Builds a new instance on each access. Callers rely on Id-based equality, not
            // reference identity.
            get { return new EsBookableTime(this); }
        }

        public string EsBookableTimeGroupType {
            // Any repeat period other than Daily is treated as WEEKLY.
            get { return (RepeatPeriod == RepeatPeriod.Daily) ? "DAILY" : "WEEKLY"; }
        }

        public RepeatPeriod RepeatPeriod { get; private set; }

        public TimeSegment TimeSegment { get; private set; }

        public override string ToString() {
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", TimeSegment.Id, DayOfWeek, EsBookableTime, EsBookableTimeGroupType, RepeatPeriod, TimeSegment);
        }
    }

    class TimeSegmentEntryList : IEquatable<TimeSegmentEntryList> {

        public TimeSegmentEntryList(BookableTimeGroupKey key, TimeSegmentEntry[] timeSegmentEntries) {
            this.BookableTimeGroupKey = key;
            // For WEEKLY groups, ValidOn holds the sorted distinct week numbers of the entries;
            // for example, two entries in week 12 and one in week 14 give {12, 14}. For DAILY
            // groups it holds sorted distinct yyyyMMdd integers formatted with the invariant
            // culture, so two entries on the same day contribute one value.
            if (key.TimeGroupType == "WEEKLY")
                this.ValidOn = timeSegmentEntries.
                    Select<TimeSegmentEntry, int>(delegate(TimeSegmentEntry tse) { return DateToolbox.getWeekNumber(tse.TimeSegment.Date); }).
                    OrderBy<int, int>(delegate(int i) { return i; }).
                    Distinct<int>().
                    ToArray<int>();
            else
                this.ValidOn = timeSegmentEntries.
                    Select<TimeSegmentEntry, int>(delegate(TimeSegmentEntry tse) { return int.Parse(tse.TimeSegment.Date.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)); }).
                    OrderBy<int, int>(delegate(int i) { return i; }).
                    Distinct<int>().
                    ToArray<int>();
        }

        public BookableTimeGroupKey BookableTimeGroupKey { get; private set; }

        /// <summary>
        /// Builds a new key on each access from group type, bookable time and ValidOn. Calendar and
        /// appointment type are not part of it.
        /// </summary>
        public TimeSegmentEntryListKey EsBookableTimeGroupKey { get { return new TimeSegmentEntryListKey(BookableTimeGroupKey.TimeGroupType, BookableTimeGroupKey.EsBookableTime, this.ValidOn); } }

        /// <summary>
        /// Identity depends on ValidOn alone. Two lists under different group keys compare equal
        /// when they cover the same weeks or days.
        /// </summary>
        public string Id { get { return EservicesToolbox.ValidOnToString(this.ValidOn); } }

        public int[] ValidOn { get; private set; }

        public bool Equals(TimeSegmentEntryList other) {
            return Id.Equals(other.Id);
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return Id;
        }
    }

    class TimeSegmentEntryListKey : IEquatable<TimeSegmentEntryListKey> {

        public TimeSegmentEntryListKey(string timeGroupType, EsBookableTime esBookableTime, int[] validOn) {
            this.TimeGroupType = timeGroupType;
            this.EsBookableTime = esBookableTime;
            this.ValidOn = validOn;
        }

        public EsBookableTime EsBookableTime { get; private set; }

        public string Id {
            get {
                string validOn = EservicesToolbox.ValidOnToString(this.ValidOn);
                // Form is "{DAILY or WEEKLY}|{weekday|start|end}|{ValidOn string}".
                return string.Format("{0}|{1}|{2}", TimeGroupType, EsBookableTime, validOn);
            }
        }

        public string TimeGroupType { get; private set; }

        public int[] ValidOn { get; private set; }

        public bool Equals(TimeSegmentEntryListKey other) {
            return Id.Equals(other.Id);
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return Id;
        }
    }

    class EsBookableTimeGroupKeyOptimizer : IEquatable<EsBookableTimeGroupKeyOptimizer> {
        public EsBookableTimeGroupKeyOptimizer(TimeSegmentEntryListKey[] timeSegmentEntryListKey) {
            this.timeSegmentEntryListKey = timeSegmentEntryListKey;
        }

        public string Id {
            // Keys are joined with commas in array order, so the same keys in another order form a
            // different id.
            get { return string.Join(",", (IEnumerable<TimeSegmentEntryListKey>)timeSegmentEntryListKey); }
        }

        public TimeSegmentEntryListKey[] timeSegmentEntryListKey { get; private set; }


        public bool Equals(EsBookableTimeGroupKeyOptimizer other) {
            return Id.Equals(other.Id);
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return Id;
        }
    }
}
