/*
 * Gives the main WH model the active calendars, e-services model, a nullable full-screen panel
 * flag, and a calendar refresh.
 */
using cz.valvivex.com.EBooking;
using EBooking.EServices;

namespace EBooking.WorkingHours
{
    public interface IWorkingHoursMainModelParent
    {
        Calendar[] ActiveCalendars { get; }
        IEservicesModel Eservices { get; }
        bool? FullScreenWithVisiblePanel { get; }
        void RefreshCalendar();
    }
}
