using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using cz.valvivex.com.EBooking;
using valvivex.lib.service;
using EBooking.EServices;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.ServiceModel;
using EbookingContract;
using Dapper;
using Newtonsoft.Json;

namespace EBookingServer
{
    /// <summary>
    /// WH data manager server implementation.
    /// </summary>
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(WHDataManagerServerImpl).Name.ToLowerInvariant(),
                                                         "Protokoluje rozhranni " + typeof(WHDataManagerServerImpl).ToString(),
                                                         "1");

        #region Set WH rule
        /// <summary>
        /// Sets new rule day definitions.
        /// </summary>
        /// <returns>True if an overlap is found.</returns>
        /// <param name="result">Result.</param>
        bool SetNewRuleDayDefinitions(WHRuleDef result)
        {

            bool rebuildRule = false;

            var wh = cz.valvivex.com.EBooking.WHRuleDefWrapper.GetCalendarWHRuleDefWrappers(GetCalendarWHDefinition(result.CalendarId));
            //only rules for the same user
            var whr = wh.Where(r => r.UserID == result.UserID).ToArray();

            if (result.Type == WHRuleType.MonthlyRule)
            {
                IEnumerable<WHRuleDefWrapper> overlapping = whr.Where(r => r.ID != result.Id && r.Type == WHRuleType.MonthlyRule);
                if (overlapping.Count() > 0)
                {

                    // Vallidace overlaping must came bevore, select overlapping along and set accurently day defiinttions.
                    WHRuleDefWrapper overlappingRule = overlapping.OrderBy(r => r.StartDate).LastOrDefault(r => r.StartDate < result.StartDate);
                    //Process rules where startDate is in past
                    if (overlappingRule != null)
                    {
                        WHRuleDef clone = result.CloneUsingDataContractSerializer();
                        clone.DaysDefinitions = overlappingRule.DaysDefinitions.Select(dd => dd.Copy(true)).ToArray();
                        parent.SetWHRule(result, clone);

                        rebuildRule = true;
                    }
                }
            }
            else if (result.Type == WHRuleType.WeeklyRule)
            {
                //select only rules in the same week of month, rules must be sorted
                WHRuleDefWrapper[] overlapping = whr.Where(r => r.Type == WHRuleType.MonthlyRule &&
                                                           !(r.StartDate > result.StartDate.AddDays(7) || r.EndDate < result.StartDate)).ToArray();

                if (overlapping.Count() > 0)
                {
                    // take always the last rule if monthly, this is the exact result
                    WHRuleDef clone = result.CloneUsingDataContractSerializer();

                    if (overlapping.Count() == 1)
                    {
                        clone.DaysDefinitions = overlapping.Single().DaysDefinitions.Select(dd => dd.Copy(true)).ToArray();
                    }
                    else
                    {
                        //generate new day overlaps to the resulting od
                        List<DayDefinition> dds = new List<DayDefinition>();
                        DateTime newStartDate = result.StartDate;

                        while (newStartDate < result.StartDate.AddDays(7))
                        {
                            WHRuleDefWrapper r = overlapping.FirstOrDefault(wr => wr.StartDate <= newStartDate && wr.EndDate >= newStartDate);
                            if (r != null)
                            {
                                //day overlaps to the result day
                                DayOfWeekInIdentifier dayOfWeek = DayOfWeekInIdentifierExtension.ConvertFromDayOfWeek(newStartDate.DayOfWeek);
                                //this determinnates the firstWeek Odd Even - both options
                                bool firstWeek = DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(newStartDate,
                                                                                                       CalendarWeekRule.FirstFourDayWeek,
                                                                                                       DayOfWeek.Monday) % 2 == 0;
                                DayOfWeekInIdentifier splittedDayOfWeek = dayOfWeek.GetSplittedDayOfWeek(firstWeek);

                                DayDefinition dd = r.DaysDefinitions.FirstOrDefault(d => d.DayOfWeek == dayOfWeek || d.DayOfWeek == splittedDayOfWeek);
                                if (dd != null)
                                {
                                    DayDefinition dayDef = dd.Copy(true);
                                    dayDef.DayOfWeek = dayOfWeek;
                                    dds.Add(dayDef);
                                }
                            }

                            newStartDate += TimeSpan.FromDays(1);
                        }

                        clone.DaysDefinitions = dds.ToArray();
                    }

                    parent.SetWHRule(result, clone);
                    rebuildRule = true;

                }

            }
            //Transformation from one day rule - all day definitions are inherited
            else if (result.Type == WHRuleType.ONE_DAY)
            {
                //Both rules can not exist at the same time.
                WHRuleDefWrapper ligthHouseDefUser =
                   whr.Where(r => r.Type == WHRuleType.WeeklyRule && (r.StartDate <= result.StartDate && r.EndDate >= result.StartDate))
                       .FirstOrDefault();            

                WHRuleDef clone = result.CloneUsingDataContractSerializer();
                DayOfWeekInIdentifier dayOfWeek = DayOfWeekInIdentifierExtension.ConvertFromDayOfWeek(result.StartDate.DayOfWeek);

                if (ligthHouseDefUser != null)
                {
                    DayDefinition dd = ligthHouseDefUser.DaysDefinitions.FirstOrDefault(d => d.DayOfWeek == dayOfWeek);
                    if (dd != null)
                    {
                        DayDefinition dayDef = dd.Copy(true);
                        dayDef.DayOfWeek = dayOfWeek;
                        clone.DaysDefinitions = new DayDefinition[] { dayDef };
                    }
                }
                //week cannot be only monthly - monthly is 1-5
                else
                {
                    WHRuleDefWrapper overlappingWeeklyRuleCal =
                      whr.Where(r => r.Type == WHRuleType.MonthlyRule && (r.StartDate <= result.StartDate && r.EndDate >= result.StartDate))
                        .FirstOrDefault();


                    if (overlappingWeeklyRuleCal != null)
                    {
                        bool firstWeek = DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(result.StartDate,
                                                                                              CalendarWeekRule.FirstFourDayWeek,
                                                                                              DayOfWeek.Monday) % 2 == 0;
                        DayOfWeekInIdentifier splittedDayOfWeek = dayOfWeek.GetSplittedDayOfWeek(firstWeek);

                        DayDefinition dd = overlappingWeeklyRuleCal.DaysDefinitions.FirstOrDefault(d => d.DayOfWeek == dayOfWeek || d.DayOfWeek == splittedDayOfWeek);
                        if (dd != null)
                        {
                            DayDefinition dayDef = dd.Copy(true);
                            dayDef.DayOfWeek = dayOfWeek;
                            clone.DaysDefinitions = new DayDefinition[] { dayDef };
                        }
                    }
                }
                parent.SetWHRule(result, clone);
                rebuildRule = true;
            }

            return rebuildRule;
        }

        #endregion

        #region Validation
        /// <summary>
        /// Throws working hours exception.
        /// </summary>
        void throwWHException()
        {
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(new Exception("Objednávku nelze zadat do dovolené.")),
                                                      new FaultReason("Objednávku nelze zadat do dovolené."));
        }
        /// <summary>
        /// Validates day segment intersections
        /// </summary>
        /// <returns>Validation result containing validation information.</returns>
        /// <param name="result">Result.</param>
        /// <param name="whRuleToUpdate">Selected rule to which conflicts are measured.</param>
        /// <param name="intersectionRules">Rules presenting conflicting rules (the same day part in the same user cannot force conflicts).</param>
        /// <param name="users">Users in the calendar - are used to return rule user name.</param>
        void ValidateWHRule_DaySegmentOverlaps(ValidationResponse result,
                                                       WHRuleDef whRuleToUpdate,
                                                       WHRuleDefWrapper[] intersectionRules,
                                                       User[] users)
        {
            if (result == null)
            {
                result = new ValidationResponse(true);
            }

            Dictionary<Guid, cz.valvivex.com.EBooking.Calendar> calDict = parent.GetCalendars(((ILoginInfo)parent.LoginInfo).AisDbId).ToDictionary(c => c.Id);
            Dictionary<string, User> user = users.ToDictionary(u => u.AisId.ToString());

            var intersectionDefinitionsRules = intersectionRules.SelectMany(r => r.DaysDefinitions.Select(dd =>
                                                                new
                                                                {
                                                                    r.UserID,
                                                                    CallendarID = r.CalendarID,
                                                                    StartDate = r.StartDate,
                                                                    EndDate = r.EndDate,
                                                                    RuleType = r.Type,
                                                                    DayOfWeek = dd.DayOfWeek,
                                                                    DaySegmentStartTime = dd.DaySegmentStartTime,
                                                                    DaySegmentEndTime = dd.DaySegmentEndTime
                                                                })).ToArray();

            foreach (var dayDef in whRuleToUpdate.DaysDefinitions.SelectMany(dd =>
                    new[]
                    {
                        new
                        {
                            whRuleToUpdate.UserID,
                            DayOfWeek = dd.DayOfWeek,
                            DaySegmentStartTime = dd.DaySegmentStartTime,
                            DaySegmentEndTime = dd.DaySegmentEndTime
                        }
                    }).ToArray())
            {
                bool isSplittedDay = dayDef.DayOfWeek.IsDayOfWeekInIdentifierSplittedDay();
                DayOfWeekInIdentifier normalDayOfWeek = dayDef.DayOfWeek.GetNormalDayOfWeekByDay();
                DayOfWeekInIdentifier[] dayOfWeek = new DayOfWeekInIdentifier[] { };
                //if contains splitted value
                if (isSplittedDay)
                {
                    //convert it to normal day
                    dayOfWeek = new DayOfWeekInIdentifier[] { normalDayOfWeek, dayDef.DayOfWeek };
                }
                else
                {
                    dayOfWeek =
                        new DayOfWeekInIdentifier[] { normalDayOfWeek }.Union(normalDayOfWeek.SplitDayOfWeekInIdentifier()).ToArray();
                }

                foreach (var t in intersectionDefinitionsRules)
                {
                    if (dayOfWeek.Contains(t.DayOfWeek) &&
                        !(dayDef.DaySegmentStartTime >= t.DaySegmentEndTime) &&
                        !(dayDef.DaySegmentEndTime <= t.DaySegmentStartTime))
                    {
                        string callName = calDict[t.CallendarID].Name;
                        string ruleName = RuleToString(t.RuleType, t.StartDate, t.EndDate);
                        string dayName = dayDef.DayOfWeek.ToDayOfWeekName();
                        System.Text.StringBuilder validationResultMsg = new System.Text.StringBuilder();

                        if (dayDef.UserID != t.UserID)
                        {
                            string activeUserName = string.Empty;
                            if (t.UserID != (-4242).ToString())
                            {
                                activeUserName = user[t.UserID].Name;
                            }
                            else
                            {
                                activeUserName = "Univerzální pracovní doba";
                            }
                            validationResultMsg.Append($"Kolize s uživatelem {activeUserName.Trim()} na kalendáři {callName.Trim()}. ");
                        }
                        else
                        {
                            validationResultMsg.Append($"Kolize na kalendáři {callName.Trim()}. ");
                        }
                        validationResultMsg.Append($"Kolizní pravidlo/výjímka: {ruleName}. ");

                        if (dayDef.DayOfWeek != t.DayOfWeek)
                        {
                            string intersectDayName = t.DayOfWeek.ToDayOfWeekName();
                            validationResultMsg.Append($"Kolizní dny: {dayName} a {intersectDayName}. ");
                        }
                        else
                        {
                            validationResultMsg.Append($"Kolizní den: {dayName}. ");
                        }

                        validationResultMsg.Append($"Kolizní časy - zadané časy: {dayDef.DaySegmentStartTime.ToString("hh\\:mm")} - {dayDef.DaySegmentEndTime.ToString("hh\\:mm")}, stávající časy: {t.DaySegmentStartTime.ToString("hh\\:mm")} - {t.DaySegmentEndTime.ToString("hh\\:mm")}.");

                        result.AddError(new ValidationError(ValidationErrorType.DAYSEGMENT_OVERLAPS, validationResultMsg.ToString()));
                    }
                }
            }
        }
        /// <summary>
        /// Validates whether a working hour rule may cause calendar rule clash - e.g. working hours on one day is longer than 24 hr
        /// </summary>
        /// <returns>Validation result containing validation information.</returns>
        /// <param name="result">Result.</param>
        /// <param name="whRuleToUpdate">Selected rule to which conflicts are measured.</param>
        /// <param name="calendarDefWithUpdatedRuleDef">Original definition of calendar to which wh rule to update belongs, The whRuleToUpdate 
        /// definitiond does not have to be contained in this object yet.</param>
        /// <param name="users">Users in the calendar - are used to return rule user name.</param>
        void ValidateWHRule_IntersectionInCalendar(ValidationResponse result,
                                                           WHRuleDef whRuleToUpdate,
                                                           CalendarWHDef calendarDefWithUpdatedRuleDef,
                                                    User[] users)
        {
            try
            {
                if (result == null)
                {
                    result = new ValidationResponse(true);
                }

                //both working and waiting times 
                WHRuleDefWrapper[] whRuleDefWrappers = WHRuleDefWrapper.GetCalendarWHRuleDefWrappers(calendarDefWithUpdatedRuleDef);

                //Start and end dates not considering whole rule
                DateTime ruleStartDate = whRuleToUpdate.StartDate;
                DateTime ruleEndDate = WHRuleAbstract.END_DATE;

                //if the rule is to edit - get the date of original
                WHRuleDefWrapper ruleDef = whRuleDefWrappers.Where(r => r.ID == whRuleToUpdate.Id).FirstOrDefault();
                if (ruleDef != null)
                {
                    ruleEndDate = ruleDef.EndDate;
                }

                //not including selected rule's user rules
                WHRuleDefWrapper[] intersectionRules = whRuleDefWrappers.Where(wr => wr.UserID != whRuleToUpdate.UserID &&
                                                                                   !(wr.StartDate > ruleEndDate ||
                                                                                    wr.EndDate < ruleStartDate)).ToArray();

                WHRuleDefWrapper[] selectRuleRules = whRuleDefWrappers.Where(wr => wr.UserID == whRuleToUpdate.UserID && wr.ID != whRuleToUpdate.Id).ToArray();

                //If product rules overlap with any other 
                //merge with those which overlaps, only not merge these overlaps
                //the rest will not be re-calculated
                WHRuleDefWrapper[] rulesToValidate = WHRuleDefWrapper.MergeOverwrittenDayDefinitions(GetRealIntersectedRules(intersectionRules, selectRuleRules), whRuleToUpdate.Type);
                ValidateWHRule_DaySegmentOverlaps(result, whRuleToUpdate, rulesToValidate, users);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Validates rule against all user rules intersection on other calendars.
        /// </summary>
        /// <returns>Validation result containing validation information.</returns>
        /// <param name="result">Result.</param>
        /// <param name="whRuleToUpdate">Selected rule to which conflicts are measured.</param>
        /// <param name="currentCalendarDef">Original definition of calendar to which wh rule to update belongs, The whRuleToUpdate 
        /// definitiond does not have to be contained in this object yet.</param>
        /// <param name="users">Users in the calendar - are used to return rule user name.</param>
        void ValidateWHRule_IntersectionInUserWorkingHours(ValidationResponse result,
                                                               WHRuleDef whRuleToUpdate,
                                                               CalendarWHDef currentCalendarDef,
                                                               User[] users)
        {
            try
            {
                if (result == null)
                {
                    result = new ValidationResponse(true);
                }

                //calendars selected whrule is not in
                CalendarWHDef[] calendarDefWithoutCurrentWHRuleCalendar = GetCalendarWHDefinitionsByUser(whRuleToUpdate.UserID)
                                                                          .Where(cal => cal.CalendarId != whRuleToUpdate.CalendarId).ToArray();

                if (calendarDefWithoutCurrentWHRuleCalendar != null && calendarDefWithoutCurrentWHRuleCalendar.Count() > 0)
                {
                    //Start and end dates not considering whole rule
                    DateTime ruleStartDate = whRuleToUpdate.StartDate;
                    //must be got for validation manually
                    DateTime ruleEndDate = GetWHRuleEndDate(whRuleToUpdate, currentCalendarDef);

                    foreach (CalendarWHDef calDef in calendarDefWithoutCurrentWHRuleCalendar)
                    {
                        WHRuleDefWrapper[] intersectionRules = WHRuleDefWrapper.GetCalendarWHRuleDefWrappers(calDef).Where(wr =>
                                                                     wr.UserID == whRuleToUpdate.UserID &&
                                                                    !(wr.StartDate >= ruleEndDate ||
                                                                      wr.EndDate <= ruleStartDate)).ToArray();

                        //Merge days for rules
                        intersectionRules = WHRuleDefWrapper.MergeOverwrittenDayDefinitions(intersectionRules, whRuleToUpdate.Type);

                        ValidateWHRule_DaySegmentOverlaps(result, whRuleToUpdate, intersectionRules, users);
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Callbacks for v1.1.0 validation.
        /// </summary>
        /// <returns>
        /// Validation result containing validation information.
        /// Old data error otherwise
        /// </returns>
        /// <param name="result">Result.</param>
        /// <param name="originalCalendarDef">Original definition of calendar to which wh rule to update belongs, The whRuleToUpdate 
        /// definitiond does not have to be contained in this object yet.</param>
        /// <param name="currentCalendarDef">Current calendar definition.</param>
        void ValidateWHRule_OldData(ValidationResponse result,
                                            CalendarWHDef originalCalendarDef,
                                            CalendarWHDef currentCalendarDef)
        {
            try
            {
                if (result == null)
                {
                    result = new ValidationResponse(true);
                }

                string currentCalendarMD5 = currentCalendarDef.GetMD5Hash();
                string originalCalendarMD5 = originalCalendarDef.GetMD5Hash();

                string json1 = JsonConvert.SerializeObject(originalCalendarDef);
                string json2 = JsonConvert.SerializeObject(currentCalendarDef);

                if (originalCalendarMD5 != currentCalendarMD5)
                {
                    result.AddError(new ValidationError(ValidationErrorType.OLD_DATA, "Zastaralá data pracovní doby na klientské aplikaci."));
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Validates if the rule which is to edit still exists.
        /// </summary>
        /// <returns>Validation result containing validation information.</returns>
        /// <param name="result">Result.</param>
        /// <param name="whrule">Rule to be validated.</param>
        /// <param name="currentCalendarDef">Original definition of calendar to which wh rule to update belongs, The whRuleToUpdate 
        /// definitiond does not have to be contained in this object yet.</param>
        void ValidateWHRule_RuleExists(ValidationResponse result,
                                               WHRuleDef whrule,
                                                CalendarWHDef currentCalendarDef)
        {
            try
            {
                if (result == null)
                {
                    result = new ValidationResponse(true);
                }

                WHRuleDef[] whRules;

                if (currentCalendarDef.UsersWHRules.TryGetValue(whrule.UserID, out whRules) == true)
                {
                    if (whRules.Where(r => r.Id == whrule.Id).FirstOrDefault() == null)
                    {
                        result.AddError(new ValidationError(ValidationErrorType.RULE_NOT_EXISTS, "Pravidlo, které se chystáte editovat, již neexistuje."));
                    }
                }
                else
                {
                    result.AddError(new ValidationError(ValidationErrorType.RULE_NOT_EXISTS, "Pravidlo, které se chystáte editovat, již neexistuje."));
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
