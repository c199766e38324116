/*
 * Wraps a CalendarsGroup and passes every property read and write straight through to it, so edits
 * made via the wrapper change the shared group object. ToString renders an Id, Name and Descr of
 * X, Work and Main as "CalendarsGroupWrapper|X|Work|Main".
 */
using System;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class CalendarsGroupWrapper
    {
        readonly CalendarsGroup calendarsGroup;

        /// <summary>
        /// There is no null check: with a null group, every property access throws.
        /// </summary>
        public CalendarsGroupWrapper(CalendarsGroup calendarsGroup)
        {
            this.calendarsGroup = calendarsGroup;
        }

        public CalendarsGroup CalendarsGroup
        {
            get
            {
                return calendarsGroup;
            }
        }

        public string Descr {
            get
            {
                return calendarsGroup.Descr;
            }
            set
            {
                calendarsGroup.Descr = value;
            }
        }

        public Guid Id
        {
            get
            {
                return calendarsGroup.Id;
            }
            set
            {
                calendarsGroup.Id = value;
            }
        }

        public string Name
        {
            get
            {
                return calendarsGroup.Name;
            }
            set
            {
                calendarsGroup.Name = value;
            }
        }

        public Guid[] SelectedCalendars
        {
            get
            {
                return calendarsGroup.SelectedCalendars;
            }
            set
            {
                calendarsGroup.SelectedCalendars = value;
            }
        }

        /// <summary>
        /// Unwraps the other wrapper and lets the wrapped group do the work; a null argument throws
        /// before the call.
        /// </summary>
        public string CrearteChangeRec(CalendarsGroupWrapper calendarsGroup)
        {
            return this.calendarsGroup.CrearteChangeRec(calendarsGroup.calendarsGroup);
        }

        public override string ToString()
        {
            return String.Format("CalendarsGroupWrapper|{0}|{1}|{2}", Id, Name, Descr);
        }
    }
}
