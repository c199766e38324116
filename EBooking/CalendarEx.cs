/*
 * Pairs a calendar with its user; both are set once in the constructor and exposed through
 * read-only properties, with no null checks.
 */
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace EBooking
{
    public class CalendarEx
	{
		#region Constructors

		public CalendarEx(cz.valvivex.com.EBooking.Calendar cal, cz.valvivex.com.EBooking.User user)
		{
			this.cal = cal;
			this.user = user;
		}

		#endregion

		#region Properties

		public cz.valvivex.com.EBooking.Calendar Cal
		{
			get
			{
				return this.cal;
			}
		}

		public cz.valvivex.com.EBooking.User User
		{
			get
			{
				return this.user;
			}
		}

		#endregion

		#region Fields

		private cz.valvivex.com.EBooking.Calendar cal;
		private cz.valvivex.com.EBooking.User user;

		#endregion
	}
}
