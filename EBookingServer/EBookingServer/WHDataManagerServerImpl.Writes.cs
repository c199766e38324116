/*
 * Implements the write side of the working-hours service: computing concrete time segments from
 * calendar rules, a one-time migration from the old working-hours model, seeding default
 * activities, and saving rules, exceptions and activities with validation and cache revocation.
 * Most writes are forwarded to `parent`, which owns storage, the manifest and the cache. Manifest
 * flags make migration and activity seeding run once: `GetWorkingHoursInfo` and `Migrate` share
 * the migrated flag and the stored list of invalid ES rules. Rule saves go through validation on a
 * serialized clone of the calendar, so the caller's calendar object is not changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cz.valvivex.com.EBooking;
using System.Data;
using System.ServiceModel;
using valvivex.lib;
using EbookingContract;
using EBooking.EServices;
using System.Xml;
using System.Xml.Linq;
using valvivex.lib.service;
using System.Diagnostics;
using EbookingContract.ESERVICES;

namespace EBookingServer
{
    /// <summary>
    /// Implementace serveru
    /// </summary>
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        #region Interface IEServicesWHDataManager
        /// <summary>
        /// Z daných DateSegmentů vypočítá TimeSegmenty pro uživatele podle WH pravidel a metpod
        /// </summary>
        /// <param name="dateSegments"></param>
        /// <returns></returns>
        public TimeSegment[] GetWorkingHours2(DateSegmentRef[] dateSegments)
        {
            // Each distinct calendar is loaded and wrapped once, keyed by calendar id, so segments
            // that share a calendar reuse the same compiled rules.
            var compiledWHData = (from calD in dateSegments.Select(dsr => dsr.CalendarId).Distinct().Select(calenId => GetCalendarWHDefinition(calenId)).ToArray()
                                  select new KeyValuePair<Guid, WHRuleDefWrapper[]>(calD.CalendarId, WHRuleDefWrapper.GetCalendarWHRuleDefWrappers(calD))).ToDictionary(kv => kv.Key, kv => kv.Value);
            var userActivities = new Dictionary<string, UserActivityDef[]>();
            List<TimeSegment> tslist = new List<TimeSegment>();
            foreach (var seg in dateSegments)
            {
                //vezmu z hashovací tabulky všechna pravidla pro daný kalendář a uživatele a vyfiltruju pouze ta pro daný datum
                //V případě, že je načítána směna Custom - tizn. UserID = NO_USERID, pak brutu všechna pravidlá ke které je user přiřazen
                //navíc je nutné vzít posledné kouzelné pravidlo- smazané ale reprezentující poslední směnu před odchodem si příkazi/externistu/..
                var rules = compiledWHData[seg.CalendarId].Where(r => (seg.UserID == UserWHInfoDef.NO_USERID || r.UserID == seg.UserID) && (r.FilterDateRange(seg.Date) || r.IsLastShiftBeforeLeave)).GroupBy(r => r.UserID).Select(g => g.OrderBy(r => r.Type).FirstOrDefault()).ToArray();
                var dow = seg.Date.DayOfWeek.ConvertFromDayOfWeek();
                // Week parity uses week numbers starting on Monday where the first week holds at
                // least four days; for example week 2 counts as even and week 3 as odd. Parity
                // selects between even-week and odd-week day definitions.
                bool isEvenWeek = System.Globalization.DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(seg.Date,System.Globalization.CalendarWeekRule.FirstFourDayWeek,DayOfWeek.Monday) % 2 == 0;
                var splittedDayOfWeek = dow.GetSplittedDayOfWeek(isEvenWeek);
                // Users whose rule has no day definition for this day are dropped. The remaining
                // day segments are wrapped, expanded into time segments with the definition's Guid
                // and the user id, and filtered to the segment's user when one is given.
                var timeSegments = (from kv in (from kv in (from r in rules select new KeyValuePair<string, Tuple<Guid, cz.valvivex.com.EBooking.DayDefinition>>(r.UserID, r.GetDayDefinitionsByDayOfWeeks(splittedDayOfWeek))).ToArray() where kv.Value != null select kv).ToArray().Select(kv => new KeyValuePair<string, Tuple<Guid, DaySegmentDefWrapper[]>>(kv.Key, new Tuple<Guid, DaySegmentDefWrapper[]>(kv.Value.Item1, kv.Value.Item2.DaySegments.Select(dsd => new DaySegmentDefWrapper(dsd)).ToArray()))).ToArray()
                                    from ts in kv.Value.Item2.SelectMany(dsd => DaySegmentDefWrapper.ConvertToTimeSegments(dsd, kv.Value.Item1, seg, kv.Key)) 
                                    where (string.IsNullOrEmpty(seg.UserID) || ts.UserID == seg.UserID) 
                                    select ts).ToArray();
                // Exceptions are applied per date segment after expansion, so a removed segment
                // never reaches the combined result.
                timeSegments = RemoveTSByWHExceptions(timeSegments, seg);
                tslist.AddRange(timeSegments);
            }
            return tslist.ToArray();
        }

        public WorkingHoursInfo GetWorkingHoursInfo()
        {
            var result = new WorkingHoursInfo();
            // Only the exact string "true" counts as migrated; any other value, including a
            // missing one, triggers the checks below.
            var whMigratedValue = parent.GetValueFromManifest(WH_MIGRATED, false);
            if (string.IsNullOrEmpty(whMigratedValue) || whMigratedValue != "true")
            {
                var now = DateTime.Now;
                // Migration is needed if the old model still has segments active at this moment or
                // if any activity types exist. Otherwise there is nothing to move, and the flag is
                // set here, so this read call can also write the manifest.
                var activeTimeSegmentsFromOldWH = GetActiveTimeSegmentsFromOldWH(now);
                if (activeTimeSegmentsFromOldWH.Length > 0)
                {
                    result.MigrationNeeded = true;
                }
                else
                {
                    var activitiesFromDB = parent.GetAllActivityTypes(false);
                    if (activitiesFromDB.Length > 0)
                    {
                        result.MigrationNeeded = true;
                    }
                    else
                    {
                        parent.SetValueInManifest(WH_MIGRATED, "true");
                    }
                }
            }

            // This XML is written by `Migrate` when some ES rules could not be mapped
            // unambiguously to an activity.
            var problematicTimeSegmentsXml = parent.GetValueFromManifest(WH_MIGRATION_ES_INVALID, false);
            if (!string.IsNullOrEmpty(problematicTimeSegmentsXml))
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(problematicTimeSegmentsXml);
                    result.EsInvalidRules = xmlDocument.DocumentElement;
                }
                catch (Exception ex)
                {
                    // Malformed XML is only traced, and `EsInvalidRules` stays unset in the
                    // returned info.
                    Trace.TraceError(ex.Message);
                }
            }

            return result;
        }

        public ValidationResponse Migrate(bool onlyMarkAsMigrated)
        {
            if (parent.GetValueFromManifest(WH_MIGRATED, false) == "true")
            {
                return new ValidationResponse(true);
            }
            else if (onlyMarkAsMigrated)
            {
                parent.SetValueInManifest(WH_MIGRATED, "true");
            }
            else
            {
                var now = DateTime.Now.Date;
                // Old segments are read before `DeleteWholeWorkingHours` runs, and `.Date`
                // evaluates them at midnight of today.
                var tsDefsGivenOld = GetActiveTimeSegmentsFromOldWH(now);
                try
                {
                    parent.DeleteWholeWorkingHours();
                    var activities = MigrateActivitiesFromTSs(tsDefsGivenOld);
                    // The order matters: activities taken from old segments feed the per-calendar
                    // activities, and both feed the rule migration.
                    var activitiesPerCal = MigrateActivitiesFromCals(activities);
                    var esInvalidRules = MigrateWorkingHours(tsDefsGivenOld, activities, activitiesPerCal);

                    /// uložíme do manifestu všechny ES směny, nad nimiž se nedá aktivita nejednozačně jednoznačně určit, tedy existují v reálné pracovní době více směn zabíraících jednu aktivitu.
                    if (esInvalidRules.Length > 0)
                    {
                        XDocument xEsInvalidRules = XDocument.Parse("<invalidrules></invalidrules>");
                        var root = xEsInvalidRules.Root;
                        // Each invalid rule becomes one child of the `invalidrules` root, which
                        // `GetWorkingHoursInfo` later reads back as `EsInvalidRules`.
                        root.Add(esInvalidRules.Select(r => r.ToXelement()).ToArray());
                        parent.SetValueInManifest(WH_MIGRATION_ES_INVALID, xEsInvalidRules.ToString());
                    }

                    // The flag is set last, so an exception in any earlier step leaves it unset,
                    // and `GetWorkingHoursInfo` keeps reporting that migration is needed.
                    parent.SetValueInManifest(WH_MIGRATED, "true");
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.Message);
                    return new ValidationResponse(false);
                }
            }

            return new ValidationResponse(true);
        }

        public void RemoveCalendarFromUserCalendars(string userid, Guid calenid)
        {
            //Nejprve odsratii vsechny pravidla
            WHRuleDef[] userRules = GetCalendarWHDefinition(calenid).UsersWHRules[userid];
            // The user's rules in the calendar are deleted one by one before the calendar link
            // itself is removed.
            if (userRules != null && userRules.Length > 0)
            {
                foreach (var rule in userRules)
                {
                    parent.DeleteWHRule(rule.Id);
                }
            }
            //a nakonec vlastni kalendar
            parent.RemoveCalendarFromUserCalendars(userid, calenid);

        }

        public void SetClickDocActivity(ClickDocActivityDef clickDocActivity)
        {
            parent.SetClickDocActivity(clickDocActivity);
        }

        public void SetDefaultActivitiesIfNeeded(User[] result)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SetDefaultActivitiesIfNeeded|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            // The comparison is case-insensitive, so "True" also counts as initialized.
            var activitiesInitializedStr = parent.GetValueFromManifest(WH_ACTIVITIES_INITIALIZED, true).ToLower();
            if (activitiesInitializedStr != "true")
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SetDefaultActivitiesIfNeeded - !activitiesInitialized|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), activitiesInitializedStr));
                GlobalActivityDef[] activitiesFromDB = GetGlobalActivities();
                // Defaults are seeded only into an empty activity store. The flag below is set
                // either way, so seeding is attempted once.
                if (activitiesFromDB == null || activitiesFromDB.Length == 0)
                {
                    //Získám všechny speciality

                    string[] specialities = result.Select(u => u.Specialty).Where(spec => !string.IsNullOrEmpty(spec)).Distinct().ToArray();
                    // "universal" is always added, so universal defaults are loaded even when no
                    // user has a specialty. For example, users with specialties A, A and B give {
                    // A, B, universal }.
                    specialities = specialities.Union(new string[] { "universal" }).ToArray();

                    var xdoc = LoadDefaultActivitiesXDoc();
                    if (xdoc != null)
                    {
                        // Top-level XML elements are matched by local name against the
                        // specialties, and their child elements become activities. An activity
                        // listed under several specialties is kept once, as decided by
                        // `XElementActivityComaparer`.
                        var activities = xdoc.Root.Elements().Where(xel => specialities.Contains(xel.Name.LocalName)).SelectMany(xel => xel.Elements()).ToArray().Distinct(new XElementActivityComaparer()).Select(xt => ActivityConvertor.ConvertStringToActivityDef(xt.ToString())).ToArray();
                        foreach (var act in activities)
                        {
                            if (act.EsActivity != null)
                            {
                                // The ES activity is saved before the global activity that
                                // references it.
                                SetEsActivity(act.EsActivity);
                            }
                            SetGlobalActivity(act);
                        }
                    }
                }
                parent.SetValueInManifest(WH_ACTIVITIES_INITIALIZED, "true");
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SetDefaultActivitiesIfNeeded|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        public void SetEsActivity(EsActivityDef esActivityDef)
        {
            parent.SetEsActivity(esActivityDef);
        }

        public void SetGlobalActivity(GlobalActivityDef activity)
        {
            parent.SetGlobalActivity(activity);
        }

        public void SetUserActivity(UserActivityDef activity)
        {
            parent.SetUserActivity(activity);
            ((IEBookingCacheRevoke)parent.Cache).RevokeUserActivities(this.parent.LoginInfo.AisDbId, activity.OwnerUserID);
        }

        public ActivityGroup SetUserActivityGroup(ActivityGroup userActivity)
        {
            return parent.SetActivityGroup(userActivity);
        }

        public void SetUserWHInfo(UserWHInfoDef userinfo)
        {
            parent.SetUserWHInfo(userinfo);
        }

        public void SetWHException(WHExceptionDef whexception)
        {
            // The planning sources are passed along with the exception to the parent's save.
            var esActivityIdsArr = GetPlanningSources();
            parent.SetWHException(whexception, esActivityIdsArr);
        }

        public ValidationResponse SetWHRule(CalendarWHDef originalCalendarDef, WHRuleDef whRuleToUpdate, User[] users)
        {
            if (whRuleToUpdate.CalendarId != originalCalendarDef.CalendarId)
            {
                throw new ArgumentException("Pravidlo patří do jiného kalendáře.");
            }
            // Validation runs against a serialized clone, so `originalCalendarDef` is not modified
            // by the rule substitution inside the validator.
            var isValid = ValidateWHRule(originalCalendarDef, whRuleToUpdate, users);
            if (isValid.IsValid)
            {

                // The stored version of the rule is looked up by Id among the user's rules. It is
                // null when the rule is not yet stored, and the parent receives both versions.
                var originalWHruleDefinitionFromDB = originalCalendarDef.UsersWHRules[whRuleToUpdate.UserID].FirstOrDefault(r => r.Id == whRuleToUpdate.Id);
                parent.SetWHRule(originalWHruleDefinitionFromDB, whRuleToUpdate);
            }
            return isValid;
        }

        public void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs, int aisUserId, string compName, string clientId)
        {
            #region revoke cache for dates of calendarDefID
            // Calendar ids come from both the new and the original definitions, so calendars that
            // lose all definitions are revoked too. A null list is treated as empty, and each id
            // is revoked once.
            foreach (var calendarDefId in Enumerable.Distinct(Enumerable.Union((from def in (listDefs ?? new List<TimeSegmentDef>()) select def.CalendarId).ToArray(), (from def in (origListDefs ?? new List<TimeSegmentDef>()) select def.CalendarId).ToArray())))
            {
                // Every calendar gets one cache revocation per date in the cached range starting
                // today. For example, 2 calendars over a 180-day range give 360 revocations.
                foreach (DateTime date in generateGetWorkingHoursDateInCacheRange())
                {
                    DateSegmentRef dsr = new DateSegmentRef(calendarDefId, date);
                    ((IEBookingCacheRevoke)parent.Cache).RevokeWorkingHours(dsr);
                }
            }
            #endregion
            //při ukládání již provedeno ověření, že jsou pravidla validní
            //takže jídu na save
            parent.SetWorkingHoursDefs(listDefs, origListDefs, parent.LoginInfo.AisDbId, aisUserId, compName, clientId);
        }

        public ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate, User[] users)
        {
            if (whRuleToUpdate.CalendarId != calendarDefForValidation.CalendarId)
            {
                throw new ArgumentException("Pravidlo patří do jiného kalendáře.");
            }
            var validationResponse = new ValidationResponse
            {
                IsValid = true
            };
            var userID = whRuleToUpdate.UserID;
            ///načetst nejsvežjší datumy z DB.
            /////Vsechny pravidla uživatele
            var djustOnUser = GetCalendarWHDefinitionsByUser(userID).Where(cal => cal.CalendarId == originalCalendarDef.CalendarId).FirstOrDefault();

            ValidateWHRule_OldData(validationResponse, originalCalendarDef, djustOnUser);
            ValidateWHRule_RuleExists(validationResponse, whRuleToUpdate, calendarDefForValidation);
            WHRuleDef[] uwhrs;
            // The rule under validation replaces the one with the same Id in the user's rule list,
            // or is appended to it. This mutates `calendarDefForValidation`. If the user has no
            // entry in the dictionary, the rule is not inserted.
            if (calendarDefForValidation.UsersWHRules.TryGetValue(userID, out uwhrs))
            {
                calendarDefForValidation.UsersWHRules.Remove(userID);
                var newUserRuleList = new List<WHRuleDef>(uwhrs.Where(r => r.Id != whRuleToUpdate.Id));
                newUserRuleList.Add(whRuleToUpdate);
                calendarDefForValidation.UsersWHRules.Add(userID, newUserRuleList.ToArray());
            }
            //1) inentity v TimeSegments
            ValidateWHRule_IntersectionInCalendar(validationResponse, whRuleToUpdate, calendarDefForValidation, users);
            //2) inetrsekci v pracovní době dle aktualních dat uživatele (nikoliv aktualizovaných)
            //Otestovat , v jakém stavu je pracovní doba aktuálního uživatele
            if (userID != (-4242).ToString())
                ValidateWHRule_IntersectionInUserWorkingHours(validationResponse, whRuleToUpdate, calendarDefForValidation, users);
            return validationResponse;
        }

        public ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, WHRuleDef whRuleToUpdate, User[] users)
        {
            // The clone is a data-contract round trip, so the substitution in the four-argument
            // overload touches only the copy.
            var cloneCalendar = originalCalendarDef.CloneUsingDataContractSerializer();
            return ValidateWHRule(originalCalendarDef, cloneCalendar, whRuleToUpdate, users);
        }
        #endregion Interface IEServicesWHDataManager

        #region Private Support Methods

        private static void addHolidaysForMoreDaysWHDefinitions(Queue<Holiday> result, WHExceptionDef whexc, Holiday whExcHoliday, DateTime startDt)
        {
            // `Duration()` makes the day count absolute, and the loop is inclusive. For example,
            // an exception from the 1st to the 3rd gives a difference of 2 and produces 3 daily
            // holidays.
            int whexcDiffDays = (int)((whexc.EndDate.Date - whexc.StartDate.Date).Duration()).TotalDays;
            for (int i = 0; i <= whexcDiffDays; i++)
            {
                Holiday dayHoliday = whExcHoliday.Clone();
                string startDateStr = startDt.AddDays(i).ToString("yyyyMMddHHmmss");
                // Each day's end is built from the exception's start date plus its end time,
                // shifted by i days. The start is `startDt` shifted by i days, and both are
                // formatted as yyyyMMddHHmmss.
                string endDateStr = new DateTime(whexc.StartDate.Year, whexc.StartDate.Month, whexc.StartDate.Day, whexc.EndTime.Hours, whexc.EndTime.Minutes, whexc.EndTime.Seconds).AddDays(i).ToString("yyyyMMddHHmmss");
                dayHoliday.StartDate = startDateStr;
                dayHoliday.EndDate = endDateStr;

                result.Enqueue(dayHoliday);
            }
        }

        private void CheckProblematicRule(Queue<MigrationEsInvalidRuleInfo> problematicEsTimeSegments, bool checkProblematicTimeSegments, bool isCalEsActive, WHRuleDef newRule, Calendar calendar)
        {
            /// nemá cenu, provádět tuto kontrolu, pokud není kalendář ES a nebudeme ji posílat dál klientovi
            if (checkProblematicTimeSegments && isCalEsActive)
            {
                //zjistím, jestli je v daném pravidle nějaký ES dayDefinition
                var daysToCheck = newRule.DaysDefinitions.Where(dd => dd.DaySegments.Where(ds => ds.Type == TimeSegmentType.Web).Count() > 0);
                if (daysToCheck.Count() > 0)
                {
                    problematicEsTimeSegments.Enqueue(new MigrationEsInvalidRuleInfo
                    {
                        Calendar = calendar,
                        RuleType = newRule.Type,
                        RuleStartDate = newRule.StartDate,
                        DayOfWeeks = daysToCheck.Select(dd => dd.DayOfWeek).ToArray()
                    });
                }
            }
        }

        /// <summary>
        /// Generuje GUID, který je výsledekm operace xor nad jednotlivými guidy
        /// 
        /// predpokladame, ze dany calendar se vyskytuje na dane wh vyjimce pouze jednou, tudiz neni potreba si ukladat jeho ID.
        /// takze pocitame z whexceptionid, dnes a calendar id ID pro novy timeSegment
        /// </summary>
        /// <param name="whexcID"></param>
        /// <param name="calendarID"></param>
        /// <param name="appDate"></param>
        /// <returns></returns>
        private Guid GenerateAppID(Guid whexcID, Guid calendarID, DateTime appDate)
        {
            //datum vlozime do GUID jako year, month, day a zbytek nechame nulovy
            byte[] whexcIDArray = whexcID.ToByteArray();
            byte[] calendarArray = calendarID.ToByteArray();
            // The date is packed into the Guid's first three fields from year, month and day, with
            // eight zero bytes. Because XOR with zero leaves a byte unchanged, the last eight
            // result bytes depend only on the two ids.
            byte[] dateArray = new Guid(appDate.Year, (short)appDate.Month, (short)appDate.Day, new byte[8]).ToByteArray();

            byte[] result = new byte[whexcIDArray.Length];
            for (int i = 0; i < result.Length; i++)
            {
                // XOR is deterministic and order-independent, so the same exception, calendar and
                // date always give the same Guid, and recomputing the id finds the same segment.
                result[i] = (byte)(whexcIDArray[i] ^ calendarArray[i] ^ dateArray[i]);
            }

            return new Guid(result);
        }

        /// <summary>
        /// Generuje daný počet datumů počínaje dnešním datumen - [DateTime.Now.Date]
        /// </summary>
        /// <returns></returns>
        private DateTime[] generateGetWorkingHoursDateInCacheRange()
        {
            var result = new DateTime[GETWORKINGHOURS_DATE_IN_CACHE_RANGE_DAYS]; //Cachovat jenom hlavní pracovní dobu na 1/2 roku, stále je to lepší, jak 50 let
            for (int i = 0; i < result.Length; i++)
            {
                // The dates are consecutive local days starting at midnight today, with the count
                // set by `GETWORKINGHOURS_DATE_IN_CACHE_RANGE_DAYS`.
                result[i] = (DateTime.Today).AddDays(i);
            }
            return result;
        }
        #endregion Private Support Methods
    }
}
