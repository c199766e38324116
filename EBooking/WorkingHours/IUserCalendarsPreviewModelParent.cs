/*
 * Serves a user's calendar preview: calendars and active ones, users and avatars, WH definitions
 * and exceptions, rule selection, creation, copy and deletion, calendar add and remove, edit
 * permission, and active-user switching.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Reactive.Subjects;

namespace EBooking.WorkingHours
{
    public interface IUserCalendarsPreviewModelParent
    {
        ICopyRulesModelParent CopyRuleDataManager { get; }
        bool IsEditMode { get; }
        /// <summary>
        /// A plain value alongside the SelectedRule Subject, readable without subscribing.
        /// </summary>
        RuleSelectInfo LastSelectedRule { get; }
        Subject<RuleSelectInfo> SelectedRule { get; }
        User User { get; }
        /// <summary>
        /// Returns a CalendarWHDef, whereas the INewCalendarModelParent method of the same name
        /// returns void.
        /// </summary>
        CalendarWHDef AddCalendarToUserCalendars(Guid calendarID);
        void CopyRuleToUser(User user, WHRuleDefPresenter wHRuleDefPresenter);
        WHRuleDef CreateWHRule(Guid calendarid, DateTime dateTime, WHRuleType type, User user);
        ValidationResponse DeleteWHRule(Guid ruleid);
        Calendar[] GetCalendars();
        CalendarWHDef GetCalendarWHDefinition(Guid calendarId);
        Calendar[] GetUserActiveCals();
        User[] GetUsers();
        AvatarDef[] GetUsersAvatars(string[] userids);
        /// <summary>
        /// Looks up WH exceptions for several source ids in one call.
        /// </summary>
        WHExceptionDef[] GetWHExceptionsV(Guid[] sourceIDs);
        bool HasUserWHEditPermission(Guid calendarID);
        void RemoveCalendarFromUserCalendars(Guid calendarID);
        void SetActiveUser(User user);
    }
}
