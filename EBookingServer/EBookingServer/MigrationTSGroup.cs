/*
 * Carries a set of time segment definitions with a weekday, repeat period, and start and end
 * dates.
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBookingServer
{
	public class MigrationTSGroup
	{
		public DateTime EndDate { get; set; }

		public System.DayOfWeek DayOfWeek { get; set; }

		public RepeatPeriod RepType { get; set; }

		public DateTime StartDate { get; set; }

		public TimeSegmentDef[] TimeSegments { get; set; }
	}
}
