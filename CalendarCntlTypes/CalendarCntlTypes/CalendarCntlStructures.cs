/*
 * Supplies enums for appointment data and UI commands, UI results and SMS participation replies.
 * SelectedDatesInfo compares a selected date plus an ordered list of dates by value.
 * WorkLoadSegment is a read-only per-day record of workload, day note and holiday flags with their
 * colours. SelectedDatesInfo's Equals and GetHashCode both read the same SelectedDate and list
 * contents, so instances that compare equal produce equal hashes.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CalendarCntlTypes
{
    public enum AppointmentDataCommand
    { Lock, Insert, Remove, Update, Unlock }

    public enum AppointmentUICommand
    {
        None, New, Edit, Delete, ModifyStart, ModifyEnd, ModifyCancel, Menu, NewResized, NewCopy, EditNewPatient,
        EmbeddedCreatePreX,
        EmbeddedCreateXPostAlso,
        EmbeddedEditUnknownPatient
    }

    public enum AppointmentUIResult { None, Saved, Deleted, Ok, Error, Edit }

    /// <summary>
    /// Unknown is -1, so an unassigned value, default(ParticipationBySmsReply), reads as Declined
    /// rather than Unknown.
    /// </summary>
    public enum ParticipationBySmsReply { Unknown = -1, Declined = 0, Confirmed = 1, Unrecognized = 2 }

    public class SelectedDatesInfo
    {
        public readonly DateTime SelectedDate;
        public readonly List<DateTime> SelectedDates;

        public SelectedDatesInfo(DateTime selectedDate, List<DateTime> selectedDates)
        {
            this.SelectedDate = selectedDate;
            this.SelectedDates = selectedDates;
        }

        public override bool Equals(object obj)
        {
            bool res = false;

            // The pattern fails for null or any other type, leaving res false.
            if ((obj as SelectedDatesInfo is SelectedDatesInfo sdi) && DateTime.Equals(this.SelectedDate, sdi.SelectedDate))
            {
                // A null list and an empty list compare unequal here, although both format to the
                // same ToString text.
                if ((this.SelectedDates == null) && (sdi.SelectedDates == null))
                    res = true;
                else if ((this.SelectedDates != null) && (sdi.SelectedDates != null) && this.SelectedDates.Count == sdi.SelectedDates.Count)
                {
                    res = true;
                    // The comparison is by position, so the same dates in a different order are
                    // not equal.
                    for (int i = 0; i < this.SelectedDates.Count; i++)
                    {
                        if (!DateTime.Equals(this.SelectedDates[i], sdi.SelectedDates[i]))
                        {
                            res = false;
                            break;
                        }
                    }
                }
            }

            return res;
        }

        public override int GetHashCode()
        {
            // The hash is computed from the invariant-culture text, which depends only on the
            // compared values.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            // A null list yields the selected date followed by a bare "|".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1}", this.SelectedDate, (this.SelectedDates == null) ? string.Empty : string.Join("|", this.SelectedDates.Select(d => d.ToString(System.Globalization.CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>
    /// Struktura pro zatížení dne příjmů pro interval dnů
    /// </summary>
    public class WorkLoadSegment
    {
        public readonly DateTime Date;
        public readonly bool IsDayNote;

        public readonly bool IsPartDayHoliday;

        public readonly bool IsWholeDayHoliday;

        public readonly string PartDayHolidayColor;

        public readonly string WholeDayHolidayColor;

        public readonly int WorkLoad;

        /// <summary>
        /// Parameter order differs from field order: isDayNote sits between isWholeDayHoliday and
        /// wholeDayHolidayColor, and positional callers must follow it.
        /// </summary>
        public WorkLoadSegment(DateTime date, int workLoad, bool isWholeDayHoliday, bool isDayNote, string wholeDayHolidayColor, bool isPartDayHoliday, string partDayHolidayColor)
        {
            this.Date = date;
            this.WorkLoad = workLoad;

            this.IsWholeDayHoliday = isWholeDayHoliday;
            this.IsDayNote = isDayNote;
            this.WholeDayHolidayColor = wholeDayHolidayColor;
            this.IsPartDayHoliday = isPartDayHoliday;
            this.PartDayHolidayColor = partDayHolidayColor;
        }
    }
}
