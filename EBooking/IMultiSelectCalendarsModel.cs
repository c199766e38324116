/*
 * Data for a multi-select of calendars: the active user, their AIS id, a flag for showing that
 * user's calendar, and all calendars.
 */
namespace EBooking {
    public interface IMultiSelectCalendarsModel {
        cz.valvivex.com.EBooking.AuthorizedUser ActiveUser { get; }
        string AisUserId { get; }
        bool ViewAisUserCalendar { get; }
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Calendar> GetAllCalendars();
    }
}
