/*
 * Pairs a calendar's working-hours definition with its Calendar object for display, exposing the
 * calendar's name, the definition's calendar id and its UsersWHRules dictionary as read-only
 * views. Only the definition can be replaced after construction. Name and CalendarId read through
 * to the current objects, so both must be non-null when read, and WHExceptions is a plain stored
 * value.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace EBooking.WorkingHours
{
    public class CalendarWHDefWrapper
    {
        private Calendar calendar;
        private CalendarWHDef calendarWHDef;

        public CalendarWHDefWrapper(CalendarWHDef calDef, Calendar calendar)
        {
            calendarWHDef = calDef;
            this.calendar = calendar;
        }

        public Calendar Calendar
        {
            get
            {
                return calendar;
            }
        }

        public Guid CalendarId
        {
            get
            {
                return calendarWHDef.CalendarId;
            }
        }

        public CalendarWHDef CalendarWHDef
        {
            get
            {
                return calendarWHDef;
            }
            set
            {
                calendarWHDef = value;
            }
        }

        public String Name
        {
            get
            {
                return calendar.Name;
            }
        }

        public Dictionary<String, WHRuleDef[]> UsersWHRules
        {
            get
            {
                return calendarWHDef.UsersWHRules;
            }

        }
        public WHExceptionDef[] WHExceptions { get; set; }
    }
}
