using System;
using System.Collections.Generic;
using System.Xml;

using cz.valvivex.com.EBooking;

namespace EBooking
{
    /// <summary>The CalendarsManagement interface</summary>
    public interface ICalendarsManagement : IClientPermissionManager
    {
        /// <summary>The GUID of database profile of the currently logged user</summary>
        Guid AisDbId { get; }

        /// <summary>Actual logged user id</summary>
        int AisUserId { get; }

        /// <summary>Gets all the existing calendars</summary>
        Calendar[] Calendars { get; }

         /// <summary>Gets all calendars with actual user</summary>
        CalendarEx[] CalendarsWithUser { get; }

        /// <summary>Is the same as <see cref="AisUserId"/>, only here for user management purposes</summary>
        int InitialAisUserId { get; }

        List<User> GetUsers(int aisUserId, string compName);

        /// <summary>It reverts settings that were loaded from the server or upgraded on the client</summary>
        void RevokeCalendars();

        /// <summary>Sets the new Calendar at G, if the <see cref="Calendar.OriginalId"/> is the on the existing calendar id,
        /// the existing calendar is replaced. Sets the new Calendar to server</summary>
        /// <param name="calen">The calendar to be set, if calendar with id exists, is replaced by this one</param>
        /// <param name="origCalen">The original calendar, intended only for logging</param>
        void SetCalendar(Calendar calen, Calendar origCalen);
    }

    /// <summary>The CalendarsManagementModel abstraction</summary>
    public interface ICalendarsManagementModelParent: IActiveCalendarManager
    {
        ICalendarsManagement CalendarsManagementDataManager { get; }

        bool? DeactivateLoggedUserCalendar { get; }

        /// <summary>Gets all sms message templates.</summary>
        XmlDocument[] AllSmsTemplates { get; }

        bool IsLoggedUserCalendar(Calendar cal);

        bool IsRequestedCalendar(Calendar cal);
    }
}
