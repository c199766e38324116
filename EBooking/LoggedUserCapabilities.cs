/*
 * Carries the calendar of the logged-in user as a settable property.
 */
namespace EBooking
{
	public class LoggedUserCapabilities
	{
        public cz.valvivex.com.EBooking.Calendar LoggedUserCalendar
        {
            get;
            set;
        }
    }
}
