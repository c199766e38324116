/*
 * Lets a new-calendar model list calendars and the user's calendar ids, check edit permission, and
 * add a calendar.
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBooking.WorkingHours
{
    public interface INewCalendarModelParent
    {
        void AddCalendarToUserCalendars(Guid calendarID);
        Calendar[] GetCalendars();
        Guid[] GetUserCaledars();
        bool HasUserWHEditPermission(Guid calendarID);
    }
}
