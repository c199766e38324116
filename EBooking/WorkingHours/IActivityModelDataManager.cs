/*
 * Data access for activity administration on top of client permissions: global, user and Es
 * activities can be read, set and deleted, ClickDoc activities read and set, and calendars,
 * categories, users and calendar WH definitions read.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace EBooking.WorkingHours
{
    public interface IActivityModelDataManager : IClientPermissionManager
    {
        Calendar[] Calendars { get; }
        void DeleteEsActivity(Guid esactivity);
        void DeleteGlobalActivity(Guid globalActId);
        void DeleteUserActivity(Guid activityId);
        CalendarWHDef GetCalendarWHDefinition(Guid calendarId);
        CalendarWHDef[] GetCalendarWHDefinitions(Guid[] calendarIds);
        void PrepareCalendarsWHDefinitions();
        List<Category> GetCategories();
        /// <summary>
        /// ClickDoc activities have a getter and a setter but no delete method here.
        /// </summary>
        ClickDocActivityDef[] GetClickDocActivities();
        EsActivityDef[] GetEsActivities();
        GlobalActivityDef[] GetGlobalActivities();
        /// <summary>
        /// Filters by user id, while GetUserActivitiesByGlobalActivity filters by a global activity
        /// id.
        /// </summary>
        UserActivityDef[] GetUserActivities(string userid);
        UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId);
        List<User> GetUsers();
        void SetClickDocActivity(ClickDocActivityDef clickDocActivity);
        void SetEsActivity(EsActivityDef esActivityDef);
        void SetGlobalActivity(GlobalActivityDef activity);
        void SetUserActivity(UserActivityDef activity);
        
    }
}
