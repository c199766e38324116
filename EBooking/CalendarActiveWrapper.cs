/*
 * Wraps a calendar object so that most properties read and write straight through to it, while the
 * active state and the disabled-user check are answered by the parent manager given at
 * construction. Nothing about activity is stored in the wrapper or the calendar itself: Active,
 * ActiveTx, IsDisabled and ToString all call into the parent on every read. The table description,
 * change record and database record methods hand off to the wrapped calendar's own methods.
 */
using System;

namespace EBooking
{
    /// <summary>
    /// calendar wrapp tak, aby active a activeTx implementoval throgh IActiveCalendarManager
    /// </summary>
    public class CalendarActiveWrapper
    {
        private readonly cz.valvivex.com.EBooking.Calendar calendar;
        /// <summary>
        /// Queried on every read of Active and IsDisabled and written on every set of Active, so
        /// the results always reflect the parent's current state rather than a cached value.
        /// </summary>
        private IActiveCalendarManager parent;

        public CalendarActiveWrapper(
              cz.valvivex.com.EBooking.Calendar cal
            , IActiveCalendarManager parent)
        {
            calendar = cal; ;
            this.parent = parent;
        }


        #region properties - wrapped calendar

        public string Abbrev
        {
            get { return calendar.Abbrev; }
            set { calendar.Abbrev = value; }
        }

        /// <summary>
        /// The get goes to parent.IsCalendarActive and the set to parent.SetActiveCalendar, both
        /// with the wrapped calendar; the calendar object has no active flag of its own here.
        /// </summary>
        public bool Active
        {
            get
            {
                return parent.IsCalendarActive(calendar);
            }

            set
            {
                parent.SetActiveCalendar(calendar, value);
            }
        }

        /// <summary>
        /// Derived from Active on each read, so it also goes through the parent: "ANO" when active,
        /// "NE" otherwise.
        /// </summary>
        public string ActiveTx
        {
            get
            {
                if (!Active)
                {
                    return "NE";
                }
                return "ANO";
            }
        }

        public cz.valvivex.com.EBooking.Calendar Calendar
        {
            get { return calendar; }
        }

        public bool Canceled
        {
            get { return calendar.Canceled; }
            set { calendar.Canceled = value; }
        }

        public bool EServicesActive
        {
            get { return calendar.EServicesActive; }
            set { calendar.EServicesActive = value; }
        }

        public System.Guid Id
        {
            get { return calendar.Id; }
            set { calendar.Id = value; }
        }

        public bool IsDisabled
        {
            // Looked up by calendar Id, so assigning Id through the setter changes which entry the
            // parent checks.
            get { return parent.IsCalendarForDisabledUser(calendar.Id); }
        }


        public string Name
        {
            get { return calendar.Name; }
            set { calendar.Name = value; }
        }

        public string OwnerAisId
        {
            get { return calendar.OwnerAisId; }
            set { calendar.OwnerAisId = value; }
        }

        public string OwnerType { get { return calendar.OwnerType; } }

        public cz.valvivex.com.EBooking.ResourceType ResourceType
        {
            get { return calendar.ResourceType; }
            set { calendar.ResourceType = value; }
        }

        public string ShortName
        {
            get { return calendar.ShortName; }
            set { calendar.ShortName = value; }
        }

        public string ContactPhone
        {
            get { return calendar.ContactPhone; }
            set { calendar.ContactPhone = value; }
        }

        public System.Guid? SmsTemplateId
        {
            get { return calendar.SmsTemplateId; }
            set { calendar.SmsTemplateId = value; }
        }

        public static string[] GetTableDescription()
        {
            return cz.valvivex.com.EBooking.Calendar.GetTableDescription();
        }

        /// <summary>
        /// Passes the other wrapper's inner calendar to the wrapped calendar's method; cal must not
        /// be null, because reading cal.calendar on a null reference throws NullReferenceException.
        /// </summary>
        public string CrearteChangeRec(CalendarActiveWrapper cal)
        {
            return calendar.CrearteChangeRec(cal.calendar);
        }

        public object[] CreateDbRecord()
        {
            return calendar.CreateDbRecord();
        }

        #endregion properties - wrapped calendar

		public override string ToString()
		{
			// Reading Active here means that formatting the wrapper, including in traces, calls
			// into the parent as well.
			return string.Format("CalendarActiveWrapper|{0}|{1}|{2}", Id, Name, Active);
		}
	}

}
