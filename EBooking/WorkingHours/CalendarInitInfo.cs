/*
 * Holds the settings passed in to initialise a calendar view: the time shown at the top, the hours
 * per view, the units per hour and whether to initialise the calendar.
 */
using System;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Zabaluje info pole poskytované pro inicializaci kalendáře
    /// </summary>
    public class CalendarInitInfo
    {
        public CalendarInitInfo()
        {
        }

        public CalendarInitInfo(TimeSpan viewtoptime, bool initcal, int hoursperview, int unitsperhour)
        {
            this.ViewTopTime = viewtoptime;
            this.InitCalendar = initcal;
            this.HoursPerView = hoursperview;
            this.UnitsPerHour = unitsperhour;
        }

        #region Properties
        public int HoursPerView { get; set; }
        public bool InitCalendar { get; set; }
        /// <summary>
        /// Neither constructor sets this, so it stays false unless it is assigned afterwards.
        /// </summary>
        public bool InitOnly { get; set; }
        public int UnitsPerHour { get; set; }
        public TimeSpan ViewTopTime { get; set; }
        #endregion Properties
    }
}
