/*
 * Supplies rule copying with calendars, users, WH definitions, edit permission checks, rule
 * creation and rule validation.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace EBooking.WorkingHours
{
    public interface ICopyRulesModelParent
    {
        Calendar[] Calendars { get; }

        /// <summary>
        /// Copies one source rule onto several target rules for the given calendar and user,
        /// returning one ValidationResponse for the whole copy.
        /// </summary>
        ValidationResponse CopyRuleDefinitionToAnotherRule(Guid calendarToCreateRulesID, string userid, Guid whRuleFromId, Guid[] whRulesToId);
        WHRuleDef CreateWHRule(Guid calendarid, string p, DateTime dateTime, WHRuleType type);
        CalendarWHDef GetCalendarWHDefinition(Guid calendarId);
        CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid);
        List<User> GetUsers();
        bool HasUserWHEditPermission(Guid calendarID);
        /// <summary>
        /// Checks a rule update against both the original calendar definition and the candidate
        /// one.
        /// </summary>
        ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate);
    }
}
