/*
 * Data access behind WH editing on top of client permissions: calendars, categories, users,
 * avatars, activities and activity groups, calendar WH definitions and exceptions, and rule
 * create, copy, validate, save and delete.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace EBooking.WorkingHours
{
    public interface IWorkingHoursModelDataManager : IClientPermissionManager
    {
        IAppointmentConfig AppointmentConfig { get; }

        Calendar[] Calendars { get; }

        /// <summary>
        /// Takes the user id explicitly; the parent-facing interfaces expose the same operation
        /// with only a calendar id.
        /// </summary>
        void AddCalendarToUserCalendars(string userid, Guid calendarID);

        /// <summary>
        /// Copies into a single target rule id, while ICopyRulesModelParent copies into an array of
        /// targets.
        /// </summary>
        ValidationResponse CopyRuleDefinitionToAnotherRule(CalendarWHDef originalCalendarDef, Guid whRuleFromId, Guid whRuleToId);

        WHRuleDef CreateWHRule(Guid calendarid, string p, DateTime dateTime, WHRuleType type);

        void DeleteUserActivityGroup(Guid groupid);

        ValidationResponse DeleteWHRule(Guid ruleid);

        /// <summary>
        /// Exposes the e-services off state as a method returning bool.
        /// </summary>
        bool EServicesIsOff();

        CalendarWHDef GetCalendarWHDefinition(Guid calendarId);

        CalendarWHDef[] GetCalendarWHDefinitions(Guid[] calendarIds);
        CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid);
        List<Category> GetCategories();
        GlobalActivityDef[] GetGlobalActivities();

        UserActivityDef[] GetUserActivities(string userid);

        ActivityGroup[] GetUserActivityGroups(string userid);

        List<User> GetUsers();

        AvatarDef[] GetUsersAvatars(string[] userids);

        WHExceptionDef[] GetWHExceptionsV(Guid[] sourceIDs);

        void RemoveCalendarFromUserCalendars(string userid, Guid calendarID);
        void SetUserActivity(UserActivityDef uadef);
        /// <summary>
        /// Returns an ActivityGroup, whereas ICalendarDetailParent.SetUserActivityGroup returns
        /// void.
        /// </summary>
        ActivityGroup SetUserActivityGroup(ActivityGroup userActivityGroup);
        /// <summary>
        /// Saves a rule within a calendar definition and reports the result as a
        /// ValidationResponse.
        /// </summary>
        ValidationResponse SetWHRule(CalendarWHDef calendarWHDef, WHRuleDef wHRuleDef);
        ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate);
                
    }
}
