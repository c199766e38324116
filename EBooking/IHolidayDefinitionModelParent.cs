/*
 * Parent for holiday definitions: active calendars, the category source, and SetAppointment, which
 * takes the edited appointment together with its original.
 */
namespace EBooking {
    public interface IHolidayDefinitionModelParent {
        cz.valvivex.com.EBooking.Calendar[] ActiveCalendars { get; }
        EBooking.IHolidayDefinitionDataManager HolidayDefinitionDataManager { get; }
        void SetAppointment(CalendarCntl.Contract.IAppointment app, CalendarCntl.Contract.IAppointment origApp);
    }
}
