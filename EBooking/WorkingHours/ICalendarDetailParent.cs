/*
 * Gives a calendar detail what it reads and writes through its owner: calendars, users,
 * categories, global and user activities, activity groups, per-user WH definitions and rules, plus
 * rule saving and edit-permission checks.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace EBooking.WorkingHours
{
    public interface ICalendarDetailParent
    {
        IAppointmentConfig AppointmentConfig { get; }
        /// <summary>
        /// A Subject, so the same object both publishes rule selections and lets others subscribe
        /// to them.
        /// </summary>
        Subject<RuleSelectInfo> SelectedRule { get; }
        void DeleteUserActivityGroup(Guid groupid);
        Calendar[] GetCalendars();
        CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid);
        List<Category> GetCategories();
        GlobalActivityDef[] GetGlobalActivities();
        UserActivityDef[] GetUserActivities();
        ActivityGroup[] GetUserActivityGroups();
        User[] GetUsers();
        /// <summary>
        /// Keyed by user id string, each entry holding that user's WH rules for the given calendar.
        /// </summary>
        Dictionary<string, WHRuleDef[]> GetUsersWHRules(Guid calendarid);
        bool HasUserWHEditPermission(Guid calendarID);
        void RefreshUserDefinitions();
        /// <summary>
        /// Returns a bool; any validation errors are handed as an array to the given callback.
        /// </summary>
        bool SaveRule(WHRuleDefPresenter currentRule, Action<ValidationError[]> errorMessageService);
        void SetUserActivity(UserActivityDef uadef);
        void SetUserActivityGroup(ActivityGroup userActivityGroup);

        
    }
}
