namespace EBooking
{
    using System;
    using System.Collections.Generic;

    using cz.valvivex.com.EBooking;

    /// <summary>The CalendarsGroupsManagement abstraction</summary>
    public interface ICalendarsGroupsManagement
    {
        /// <summary>The GUID of database profile of the currently logged user</summary>
        Guid AisDbId { get; }

        /// <summary>Actual logged user id</summary>
        int AisUserId { get; }

        /// <summary>Gets the currently existing calendar groups</summary>
        CalendarsGroup[] CalendarsGroups { get; }

        /// <summary>Is the same as <see cref="AisUserId"/>, only here for user management purposes</summary>
        int InitialAisUserId { get; }

        /// <summary>Deletes the exisitng calendar group</summary>
        /// <param name="calendarsGroup">The existing calendars group to be deleted</param>
        void DeleteCalendarsGroup(CalendarsGroup calendarsGroup);

        /// <summary>Revokes all calendars groups settings at server</summary>
        void RevokeCalendarsGroup();

        /// <summary>Sets the new calendars group at G, if the <see cref="CalendarsGroup.OriginalId"/> 
        /// is the same as Id of existing group, then existing calendars group is replaced.<para/>
        /// Sets the new Calendar to server</summary>
        /// <param name="calendarsGroup">The group to be inserted or upgraded</param>
        /// <param name="origCalendarsGroup">The original group (to be updated), may be NULL if new group is going to be inserted</param>
        void SetCalendarsGroup(CalendarsGroup calendarsGroup, CalendarsGroup origCalendarsGroup);
    }

    /// <summary>The CalendarsGroupsManagementModelParent abstraction</summary>
    public interface ICalendarsGroupsManagementModelParent
    {
        ICalendarsGroupsManagement CalendarsGroupsManagementDataManager { get; }

        bool CalendarsGroupsSortByName { get; set; }

        /// <summary>Gets all actually loaded calendars</summary>
        List<Calendar> GetAllCalendar();
    }
}
