/*
 * Feeds the global activities view with calendars, categories, users, the current user, role
 * flags, the edit-mode Subject, and get, set and delete operations for global, user, Es and
 * ClickDoc activities.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace EBooking.WorkingHours
{
    public interface IGlobalActivitiesModelParent
    {
        Subject<bool> CalendarDetailEditModeSubject { get; }
        Calendar[] Calendars { get; }
        bool IsEsEnabled { get; }
        bool IsLoggedUserActivityContributor { get; }
        bool IsLoggedUserAdmin { get; }
        User User { get; }
        void DeleteGlobalActivity(Guid globalActId);
        CalendarWHDef[] GetCalendarWHDefinitions(Guid[] calendarIds);
        void PrepareCalendarsWHDefinitions();
        List<Category> GetCategories();
        ClickDocActivityDef[] GetClickDocActivities();
        EsActivityDef[] GetEsActivities();
        GlobalActivityDef[] GetGlobalActivities();
        /// <summary>
        /// Takes no user id, unlike IActivityModelDataManager.GetUserActivities(string).
        /// </summary>
        UserActivityDef[] GetUserActivities();
        UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId);
        /// <summary>
        /// Returns an array, whereas IActivityModelDataManager.GetUsers returns a List.
        /// </summary>
        User[] GetUsers();
        void SetClickDocActivity(ClickDocActivityDef clickDocActivity);
        void SetEsActivity(EsActivityDef esActivityDef);
        void SetGlobalActivity(GlobalActivityDef activity);
        void SetUserActivity(UserActivityDef userActivityDef);
    }
}
