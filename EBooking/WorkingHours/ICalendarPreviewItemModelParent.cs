/*
 * Serves one calendar preview item: edit mode, current user, rule selection, rule creation, copy
 * and delete, WH definition lookup, calendar removal, and scale generation, navigation and zoom.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Reactive.Subjects;

namespace EBooking.WorkingHours
{
    public interface ICalendarPreviewItemModelParent
    {
        ICopyRulesModelParent CopyRuleDataManager { get; }
        bool IsEditMode { get; }
        Subject<RuleSelectInfo> SelectedRule { get; }
        User User { get; }
        void CopyRuleToUser(User user, WHRuleDefPresenter wHRuleDefPresenter);
        /// <summary>
        /// Builds a rule for a calendar, date, rule type and user, returning the new WHRuleDef.
        /// </summary>
        WHRuleDef CreateNewRule(Guid calendarid, DateTime dateTime, WHRuleType type, User user);
        /// <summary>
        /// Deletes by rule id and reports the outcome as a ValidationResponse.
        /// </summary>
        ValidationResponse DeleteWHRule(Guid guid);
        void GenerateScales(int offset);
        CalendarWHDef GetCalendarWHDefinition(Guid calendarID);
        User[] GetUsers();
        void GoToDateScales(DateTime dateTime);
        bool HasUserWHEditPermission(Guid calendarID);
        void RemoveCalendarFromUserCalendars(Guid calendarID);
        /// <summary>
        /// Zoom direction is chosen by the clockwise flag.
        /// </summary>
        void ZoomScales(bool clockwise);
    }
}
