/*
 * Builds the XML payload for calendar synchronisation with an e-Services booking system by
 * appending child elements to an element the caller supplies. CreateDocument picks one of two
 * paths. When a working-hours manager is available, it derives calendars, physicians, appointment
 * types, allowances and bookable time groups from working-hour rules. Otherwise it rebuilds
 * similar elements from generated time segments over a 300-day window. Every insert method writes
 * into the shared element field, so that field must be set before any of them runs, and the
 * output's child order follows the call order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using cz.valvivex.com.EBooking;
using EBooking;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking.EServices
{
    /// <summary>
    /// Dokument pro existujiciho e-Services. (0.13.7.7)
    /// </summary>
    internal class CalendarSynchroDocument : IXmlDocument
    {
        /// <summary>
        /// Switch (Boolean), jenž ovládá výpis z třídy. Switch je zaveden jako
        /// globální ve sdíleném prostoru tzn. ovládá stejně nastavený switch
        /// v jiné instanci této třídy.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(CalendarSynchroDocument).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(CalendarSynchroDocument).ToString(), "0");

        #region pomocne struktury
        /// <summary>
        /// One flattened row per combination of calendar, user, working-hour rule, day definition,
        /// ESERVICES_PAUSE segment and eServices-enabled activity. Rows are built in
        /// NewCalendarSynchro and then grouped by user, by calendar or by UserActivityID to produce
        /// the different XML elements.
        /// </summary>
        private class AggregatedWHData
        {
            public AggregatedWHData() { }
            /// <summary>
            /// Copies every settable property so a row can be cloned with a different DayOfWeek
            /// when a day identifier is split into its week-parity variants. UserActivityID needs
            /// no copy because it is recomputed from ActivityID and UserID.
            /// </summary>
            public AggregatedWHData(AggregatedWHData agd)
            {
                this.ActivityID = agd.ActivityID;
                this.CalendarID = agd.CalendarID;
                this.DayDefinitionID = agd.DayDefinitionID;
                this.DayOfWeek = agd.DayOfWeek;
                this.DaySegmentEndTime = agd.DaySegmentEndTime;
                this.DaySegmentStartTime = agd.DaySegmentStartTime;
                this.DaySegmentID = agd.DaySegmentID;
                this.RuleID = agd.RuleID;
                this.UserID = agd.UserID;
            }

            public Guid ActivityID { get; set; }
            public Guid CalendarID { get; set; }
            public Guid DayDefinitionID { get; set; }
            /// <summary>
            /// Besides plain days, this value can be a split-day identifier whose text ends in "_S"
            /// or "_L"; the bookable-time methods test those suffixes to choose the week parity.
            /// </summary>
            public DayOfWeekInIdentifier DayOfWeek { get; set; }
            public TimeSpan DaySegmentEndTime { get; set; }
            public Guid DaySegmentID { get; set; }
            public TimeSpan DaySegmentStartTime { get; set; }
            public Guid RuleID { get; set; }
            /// <summary>
            /// Combines activity and user as "{ActivityID}_{UserID}", so the same activity yields a
            /// distinct appointment type id for each user. It is the grouping key for bookable time
            /// groups and the value written as appointmenttypeid in allowances and relations.
            /// </summary>
            public string UserActivityID { get { return String.Format("{0}_{1}", ActivityID.ToString(), UserID); } }
            public string UserID { get; set; }
        }
        #endregion

        #region vlastnosti, konstruktory
        /// <summary>
        /// Target element that all insert methods append to; its OwnerDocument is used to create
        /// every new node.
        /// </summary>
        private XmlElement element;

        public CalendarSynchroDocument() { }
        #endregion

        #region IXmlDocument interface
        /// <summary>
        /// Exposes the element after CreateDocument has filled it; it is null before the first
        /// call.
        /// </summary>
        public XmlElement Element
        {
            get { return this.element; }
        }
        #endregion

        #region metody

        /// <summary>
        /// Fills the given element in place. The element must already belong to an XmlDocument,
        /// because every insert method creates nodes through element.OwnerDocument. A null whInner
        /// is the only thing that selects the rule-free path.
        /// </summary>
        public void CreateDocument(IEServicesDataManager inner, IEServicesWHDataManager whInner, IG2Connector g2Connector, Guid dbid, XmlElement element)
        {
            this.element = element;
            // The choice depends only on whether a working-hours data manager was passed in, not
            // on any property of the calendars.
            if (whInner != null)// pracovni doba existuje
            {
                NewCalendarSynchro(inner, whInner, g2Connector, dbid);
            }
            else // pracovni doba neexistuje/ nelze ji ze serveru z nejakeho duvodu zjistit
            {
                OldCalendarSynchro(inner, g2Connector, dbid, element);
            }
            // Serialises the finished element for logging; the element itself is left as built.
            EBookingServer.JsonTools.SafeSerializeXmlNode(this.element); // serializace do logu
            this.element = element;
        }

        /// <summary>
        /// Writes the document sections in a fixed order: institution info, admin settings,
        /// calendars, physicians, appointment types, allowances, calendar to appointment-type
        /// relations, then bookable time groups with their relations. The aggregated rows built
        /// here feed the last three steps, so they must exist before those calls.
        /// </summary>
        private void NewCalendarSynchro(IEServicesDataManager inner, IEServicesWHDataManager whInner, IG2Connector g2Connector, Guid dbid)
        {
            this.InsertEserviceInfo(g2Connector);
            this.InsertEsAdminSettings();
            this.InsertEsCalendars(inner);
            this.InsertPhysicians(g2Connector, dbid, whInner);

            // Only calendars with EServicesActive set get working-hour definitions, while
            // InsertEsCalendars above lists every calendar. Inactive calendars therefore appear as
            // escalendar elements but get no appointment types or bookable times.
            CalendarWHDef[] esCalendarsWHDefs = inner.GetCalendars()
                .Where(cal => cal.EServicesActive == true)
                .Select(cal => whInner.GetCalendarWHDefinition(cal.Id))
                .ToArray();

            // Flattens each calendar definition through users, their rules, day definitions,
            // ESERVICES_PAUSE segments and eServices-enabled activities into AggregatedWHData
            // rows. For example, one user with one rule whose Monday definition has two such
            // segments, each offering two enabled activities, produces four rows, each carrying
            // the segment's start and end times.
            AggregatedWHData[] aggregatedData = esCalendarsWHDefs.SelectMany(caldef => caldef.UsersWHRules.SelectMany(kv => kv.Value.SelectMany(r => r.DaysDefinitions.SelectMany(dd =>
                       dd.DaySegments.Where(ds => ds.Type == TimeSegmentType.ESERVICES_PAUSE).
                                      SelectMany(ds => ds.PrimaryActivityGroup.Activities.
                                                                   Where(ga => ga.IsEservicesEnabled == true).
                                                                   Select(a => new AggregatedWHData
                                                                   {
                                                                       CalendarID = caldef.CalendarId,
                                                                       UserID = kv.Key,
                                                                       RuleID = r.Id,
                                                                       DayDefinitionID = dd.ID,
                                                                       DayOfWeek = dd.DayOfWeek,
                                                                       DaySegmentID = ds.ID,
                                                                       DaySegmentStartTime = ds.StartTime,
                                                                       DaySegmentEndTime = ds.EndTime,
                                                                       ActivityID = a.ID,
                                                                   })))))).ToArray();

            // Appointment types come from the global activity list for the users seen in the
            // definitions. Allowances and relations instead come only from activities that
            // actually appear in ESERVICES_PAUSE segments.
            this.InsertAppointmentType(whInner, esCalendarsWHDefs);
            this.InsertAppointmentTypeAllowance(aggregatedData, dbid);
            this.InsertCalendarActivityRelation(aggregatedData);

            // Local calendar date without time. Rules ending before this day are ignored for
            // NORMAL and ONE_WEEK rules; ONE_DAY rules are ignored when they start before it.
            DateTime dateFrom = DateTime.Now.Date;

            this.InsertEsBookableTimeGroups(esCalendarsWHDefs, aggregatedData, dateFrom);
        }

        /// <summary>
        /// Writes the institution identifier returned by the connector and a fixed application
        /// identifier as direct children of the root element.
        /// </summary>
        private void InsertEserviceInfo(IG2Connector g2Connector)
        {
            XmlDocument document = this.element.OwnerDocument;
            EServicesInfo eServicesInfo = g2Connector.GetEServicesInfo();
            this.element.AppendChild(document.CreateElement("vxinstitutionuid")).InnerText = eServicesInfo.VxInstitutionId; // GUID
            this.element.AppendChild(document.CreateElement("netid")).InnerText = "AIS.eServices"; // Serverova konstanta - Aplikace
        }

        /// <summary>
        /// Writes five flags that are all "false"; OldCalendarSynchro writes the same block inline.
        /// </summary>
        private void InsertEsAdminSettings()
        {
            XmlDocument document = this.element.OwnerDocument;
            XmlNode esAdminSetting = this.element.AppendChild(document.CreateElement("esadminsetting"));
            esAdminSetting.AppendChild(document.CreateElement("allowmanualappointmenttypeconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("allowmanualbookabletimesconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("allowmanualcalendarconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("allowmanualphysicianconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("sharedcalendarconfiguration")).InnerText = "false";
        }

        /// <summary>
        /// Lists every calendar from GetAllCalendars. A calendar is reported online only when it is
        /// not canceled and EServicesActive is true; every other combination gives "false".
        /// </summary>
        private void InsertEsCalendars(IEServicesDataManager inner)
        {
            XmlDocument document = this.element.OwnerDocument;
            foreach (Calendar calendar in inner.GetAllCalendars())
            {
                XmlNode esCalendarNode = this.element.AppendChild(document.CreateElement("escalendar"));
                esCalendarNode.AppendChild(document.CreateElement("calendarid")).InnerText = calendar.Id.ToString(); // GUID
                esCalendarNode.AppendChild(document.CreateElement("name")).InnerText = calendar.Name;
                string isOnline = "false"; // default
                if (calendar.Canceled == false && calendar.EServicesActive == true) isOnline = "true";
                esCalendarNode.AppendChild(document.CreateElement("online")).InnerText = isOnline; // true, false
            }
        }

        /// <summary>
        /// Emits one physicianidentifier per user returned by the connector. The id has the form
        /// "{dbid}_{AisId}", the same dbid prefix used for physicianidentifierid in
        /// InsertAppointmentTypeAllowance.
        /// </summary>
        private void InsertPhysicians(IG2Connector g2Connector, Guid dbid, IEServicesWHDataManager whInner)
        {
            User[] users = g2Connector.GetUsers();
            UserWHInfoDef[] userDefinitions = whInner.GetUserWHInfo(users);
            XmlDocument document = this.element.OwnerDocument;
            foreach (User user in users)
            {
                XmlNode phisIdentNode = this.element.AppendChild(document.CreateElement("physicianidentifier"));
                phisIdentNode.AppendChild(document.CreateElement("id")).InnerText = dbid.ToString() + "_" + user.AisId.ToString();
                string name = user.Name;
                // Matches working-hours info to users by AisId. The first match supplies
                // RealEsName as the published name; without a match the user's own Name is kept.
                var item = userDefinitions.FirstOrDefault(uwhi => uwhi.User.AisId == user.AisId);
                if (item != null)
                {
                    name = item.RealEsName;
                }
                phisIdentNode.AppendChild(document.CreateElement("name")).InnerText = name;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}${1}", user.Name, user.AisId)); // trasovaci zprava
            }
        }

        #region hledani vhodnych aktivit (na obnovu kalendare) na serveru
        /// <summary>
        /// Builds a map from e-Services activity id to the global activity and the user's own
        /// activity settings. Only globally eServices-enabled activities are considered. The group
        /// join with DefaultIfEmpty acts as a left join, so every enabled global activity is listed
        /// for every user, and UserActivityDef is null when the user has no matching entry.
        /// </summary>
        private Dictionary<string, Tuple<GlobalActivityDef, UserActivityDef>> GetActivitiesWithEsIds(IEServicesWHDataManager whInner, string[] usersIDs)
        {
            var activitiesInGlobalList = (from ga in whInner.GetGlobalActivities()
                                          where ga.IsEservicesEnabled == true
                                          select ga).ToArray();

            var result = new Dictionary<string, Tuple<GlobalActivityDef, UserActivityDef>>();

            foreach (var userId in usersIDs)
            {
                var userActivities = whInner.GetUserActivities(userId);

                // Results are ordered by the global activity label before the per-user entries are
                // expanded.
                var query = (from ga in activitiesInGlobalList
                             join uact in userActivities on ga.ID equals uact.GlobalActivityID into globUser
                             orderby ga.Label
                             from item in globUser.DefaultIfEmpty()
                             select new { GlobAct = ga, UserAct = item })
                             .ToArray();

                foreach (var item in query)
                {
                    string esActivity = EsActivityIdHelper.GetEsActivityId(item.GlobAct, userId);
                    // When the same id is produced more than once, the first pair added is kept;
                    // later ones are skipped rather than throwing on a duplicate key.
                    if (result.ContainsKey(esActivity) == false)
                    {
                        result.Add(esActivity, Tuple.Create(item.GlobAct, item.UserAct));
                    }
                }
            }

            return result;
        }
        #endregion

        #region metody pro vkladani prvku
        /// <summary>
        /// Emits one appointmenttype per entry of GetActivitiesWithEsIds, for the distinct user ids
        /// taken from the UsersWHRules keys of all calendar definitions.
        /// </summary>
        private void InsertAppointmentType(IEServicesWHDataManager whInner, CalendarWHDef[] esCalendarsWHDefs)
        {
            XmlDocument document = this.element.OwnerDocument;

            string[] usersIDs = esCalendarsWHDefs.SelectMany(caldef => caldef.UsersWHRules.Keys).Distinct().ToArray(); // zkompletuj vsechna userID vsude

            foreach (var activityWithEsIdPair in GetActivitiesWithEsIds(whInner, usersIDs))
            {
                XmlNode esAppointmentType = this.element.AppendChild(document.CreateElement("appointmenttype"));
                esAppointmentType.AppendChild(document.CreateElement("color")).InnerText = "black"; // color
                // The global RecommendedDuration is the default. A user-level Duration overrides
                // it only when a user activity exists and its Duration is not below zero. For
                // example, a recommended 20 and a user value of 15 give 15, while a user value of
                // -1 keeps 20.
                int duration = activityWithEsIdPair.Value.Item1.RecommendedDuration; // duration
                if (activityWithEsIdPair.Value.Item2 != null && activityWithEsIdPair.Value.Item2.Duration > -1)
                {
                    duration = activityWithEsIdPair.Value.Item2.Duration;
                }
                esAppointmentType.AppendChild(document.CreateElement("duration")).InnerText = duration.ToString(CultureInfo.InvariantCulture); // duration v minutach,
                esAppointmentType.AppendChild(document.CreateElement("id")).InnerText = activityWithEsIdPair.Key;// primarni identifikacni klic
                // The e-Services label is preferred; if it is null, empty or whitespace, the
                // global activity label is used instead.
                if (String.IsNullOrWhiteSpace(activityWithEsIdPair.Value.Item1.EsActivity.Label))
                {
                    esAppointmentType.AppendChild(document.CreateElement("name")).InnerText = activityWithEsIdPair.Value.Item1.Label;
                }
                else
                {
                    esAppointmentType.AppendChild(document.CreateElement("name")).InnerText = activityWithEsIdPair.Value.Item1.EsActivity.Label;
                }
            }
        }

        /// <summary>
        /// Emits one appointmenttypeallowance per distinct user-activity id per user. For example,
        /// a user offering the same activity in three segments gets a single allowance, whose
        /// physician reference is "{dbid}_{UserID}".
        /// </summary>
        private void InsertAppointmentTypeAllowance(AggregatedWHData[] aggregatedData, Guid dbid)
        {
            XmlDocument document = this.element.OwnerDocument;

            var appType = from aD in aggregatedData
                          group aD by aD.UserID into g
                          select g;
            foreach (var uActs in appType)
            {
                string userID = uActs.Key;
                foreach (string userActId in uActs.Select(a => a.UserActivityID).Distinct().ToArray())
                {
                    XmlNode allowance = this.element.AppendChild(document.CreateElement("appointmenttypeallowance"));
                    allowance.AppendChild(document.CreateElement("appointmenttypeid")).InnerText = userActId;
                    allowance.AppendChild(document.CreateElement("physicianidentifierid")).InnerText = dbid.ToString() + "_" + userID;
                }
            }
        }

        /// <summary>
        /// Emits one escalendarappointmenttyperelation per distinct user-activity id within each
        /// calendar. The same user-activity id can appear under several calendars when rows from
        /// several calendars carry it.
        /// </summary>
        private void InsertCalendarActivityRelation(AggregatedWHData[] aggregatedData)
        {
            XmlDocument document = this.element.OwnerDocument;
            var calActRelData = from aD in aggregatedData
                                group aD by aD.CalendarID into g
                                select g;
            foreach (var agD in calActRelData)
            {
                string calID = agD.Key.ToString();
                foreach (string esAppointmentTypeId in agD.Select(x => x.UserActivityID).Distinct().ToArray())
                {
                    XmlNode esCalendarAppointmentTypeRelation = this.element.AppendChild(document.CreateElement("escalendarappointmenttyperelation"));
                    esCalendarAppointmentTypeRelation.AppendChild(document.CreateElement("calendarid")).InnerText = calID;
                    esCalendarAppointmentTypeRelation.AppendChild(document.CreateElement("appointmenttypeid")).InnerText = esAppointmentTypeId;
                }
            }
        }

        /// <summary>
        /// Creates one empty bookable time group per id, with Weekly parity, "|EMPTY" appended to
        /// its description and no esbookabletime children, and links it to the calendar and
        /// appointment type. The callers remove duplicate ids before passing them in.
        /// </summary>
        private void InsertEmptyEsBookableTimeGroups(Guid calendarID, DateTime startdate, DateTime enddate, WHRuleType wHRuleType, IEnumerable<string> useractivitiesID)
        {
            XmlDocument document = this.element.OwnerDocument;
            foreach (string activityId in useractivitiesID)
            {
                // Passing null as the data is what marks the group empty; it also selects the
                // higher of the two priorities for the rule type.
                string esGroupDescription = InsertEsBookableTimeGroups_ByActivity(null, wHRuleType, activityId, calendarID, startdate, enddate, RepeatPeriod.Weekly);
                XmlNode esBookableTimeGroupRelation = this.element.AppendChild(document.CreateElement("esbookabletimerelation"));
                esBookableTimeGroupRelation.AppendChild(document.CreateElement("appointmenttypeid")).InnerText = activityId;
                esBookableTimeGroupRelation.AppendChild(document.CreateElement("calendarid")).InnerText = calendarID.ToString();
                esBookableTimeGroupRelation.AppendChild(document.CreateElement("esbookabletimegroupid")).InnerText = esGroupDescription;
            }
        }

        /// <summary>
        /// For each calendar, writes the bookable time groups in three passes: NORMAL rules split
        /// into date intervals, ONE_WEEK rules as 7-day windows, and ONE_DAY rules as 1-day
        /// windows. The week and day passes also add empty groups for activities of NORMAL rules
        /// that overlap the override period.
        /// </summary>
        private void InsertEsBookableTimeGroups(CalendarWHDef[] esCalendarsWHDefs, AggregatedWHData[] aggregatedData, DateTime dateFrom)
        {
            XmlDocument document = this.element.OwnerDocument;

            // populace
            foreach (var calDef in esCalendarsWHDefs)
            {
                // Rule wrappers are grouped per user, but every pass below flattens all users
                // together, so intervals are computed across all users of the calendar.
                Dictionary<string, WHRuleDefWrapper[]> WHRulesInCalendarGroupByUser = WHRuleDefWrapper.GetCalendarWHRuleDefWrappersGroupByUser(calDef);

                // DAILY PART - kazdy den je start datem pravidla ruleType == 3 (30)
                var normalTypeValidRules = WHRulesInCalendarGroupByUser.SelectMany(kv => kv.Value).Where(r => r.Type == WHRuleType.NORMAL && r.EndDate >= dateFrom);
                // Each NORMAL rule contributes its start date and the day after its end, so the
                // sorted distinct dates are the boundaries where the set of active rules changes.
                // For example, rules A on days 1-31 and B on days 15-59 give boundaries 1, 15, 32,
                // 60.
                DateTime[] danyDatum = normalTypeValidRules.SelectMany(r => new[] { r.StartDate, r.EndDate.AddDays(1.0) }).Distinct().OrderBy(date => date).ToArray();
                // Drops the boundary produced by rules that run to END_DATE, so no interval starts
                // after the open-ended limit.
                danyDatum = danyDatum.Except(new DateTime[] { WHRuleAbstract.END_DATE.AddDays(1.0) }).ToArray();
                // Interval idx runs from boundary idx up to, but not including, the next boundary;
                // the last one ends at END_DATE. In the A/B example the intervals [1,15), [15,32),
                // [32,60) and [60,END) hold rules A, A+B, B and none.
                for (int idx = 0; idx < danyDatum.Length; idx++)
                {
                    DateTime startdate = danyDatum[idx];
                    DateTime enddate = WHRuleAbstract.END_DATE;
                    if (idx + 1 < danyDatum.Length)
                    {
                        enddate = danyDatum[idx + 1];
                    }
                    // A rule belongs to the interval unless it ends before the start or starts
                    // after the last included day. An interval with no rules matches no aggregated
                    // rows and writes nothing.
                    Guid[] rulesInInterval = normalTypeValidRules.Where(r => !(r.EndDate < startdate) && !(r.StartDate > enddate.AddDays(-1))).Select(r => r.ID).ToArray();
                    InsertEsBookableTimeGroups_ByRulesType(aggregatedData, calDef.CalendarId, startdate, enddate, rulesInInterval, WHRuleType.NORMAL);
                }

                // WEEKLY PART - datum pondeli, stredy pro sudy tyden, pondeli pro lichy tyden
                var weeklyRuleWrapper = WHRulesInCalendarGroupByUser.SelectMany(kv => kv.Value).Where(r => r.Type == WHRuleType.ONE_WEEK && r.EndDate >= dateFrom);
                // Each distinct start date of a ONE_WEEK rule defines one window of exactly seven
                // days; the rule's own end date does not shorten it.
                DateTime[] weeklyStartDates = weeklyRuleWrapper.Select(r => r.StartDate).Distinct().ToArray();
                for (int i = 0; i < weeklyStartDates.Length; i += 1)
                {
                    DateTime startdate = weeklyStartDates[i];
                    DateTime enddate = startdate.AddDays(7.0);
                    // All week rules sharing this start date, from any user, are combined into one
                    // call.
                    var rulesWrps = weeklyRuleWrapper.Where(r => r.StartDate == startdate).ToArray();
                    var weekRules = rulesWrps.Select(r => r.ID).ToArray();
                    InsertEsBookableTimeGroups_ByRulesType(aggregatedData, calDef.CalendarId, startdate, enddate, weekRules, WHRuleType.ONE_WEEK);

                    // Finds the user-activity ids of NORMAL rules whose date range overlaps the
                    // week rule's range. They are passed as empty groups, with a different
                    // priority from the filled ones, for the same week window.
                    var usersActivityId = rulesWrps.
                           SelectMany(rule =>
                           {
                               var normalRulesUnderWeekRuleIDS = normalTypeValidRules.
                                                Where(r => !(r.StartDate > rule.EndDate || r.EndDate < rule.StartDate)).
                                                Select(r => r.ID).ToArray();
                               return aggregatedData.Where(a => normalRulesUnderWeekRuleIDS.Contains(a.RuleID)).Select(a => a.UserActivityID).ToArray();

                           }).Distinct().ToArray();
                    InsertEmptyEsBookableTimeGroups(calDef.CalendarId, startdate, enddate, WHRuleType.ONE_WEEK, usersActivityId);
                }

                // DAY PART - konkretni datum so - lichy, so - sudy
                var dayRuleWrapper = WHRulesInCalendarGroupByUser.SelectMany(kv => kv.Value).Where(r => r.Type == WHRuleType.ONE_DAY && r.StartDate >= dateFrom);
                // ONE_DAY rules are filtered on StartDate, not EndDate, and each distinct start
                // date becomes a window of one day.
                DateTime[] specDay = dayRuleWrapper.Select(r => r.StartDate).Distinct().ToArray();
                for (int i = 0; i < specDay.Length; i++)
                {
                    DateTime startdate = specDay[i];
                    DateTime enddate = startdate.AddDays(1.0);

                    var rulesWrps = dayRuleWrapper.Where(r => r.StartDate == startdate).ToArray();
                    var dayRules = rulesWrps.Select(r => r.ID).ToArray();
                    InsertEsBookableTimeGroups_ByRulesType(aggregatedData, calDef.CalendarId, startdate, enddate, dayRules, WHRuleType.ONE_DAY);

                    var usersActivityId = rulesWrps.
                                  SelectMany(rule =>
                                  {
                                      // Selects NORMAL rules that are active on the exact day of
                                      // the day rule; their activities receive empty groups for
                                      // that day.
                                      var normalRulesUnderDayRuleIDS = normalTypeValidRules.
                                                        Where(r => r.StartDate <= rule.StartDate && r.EndDate >= rule.StartDate).
                                                        Select(r => r.ID).ToArray();
                                      return aggregatedData.Where(a => normalRulesUnderDayRuleIDS.Contains(a.RuleID)).Select(a => a.UserActivityID).ToArray();

                                  }).Distinct().ToArray();
                    InsertEmptyEsBookableTimeGroups(calDef.CalendarId, startdate, enddate, WHRuleType.ONE_DAY, usersActivityId);
                }
            }
        }

        /// <summary>
        /// Appends one esbookabletimegroup and returns its description string, which callers reuse
        /// as the esbookabletimegroupid of the relation. Fields are joined by "|" in this order:
        /// rule type, parity, calendar id, start and end date as yyyyMMdd, activity id, and
        /// "|EMPTY" when the data is null. Because the text is written as name, description and
        /// exid, it must stay unique per group.
        /// </summary>
        private string InsertEsBookableTimeGroups_ByActivity(AggregatedWHData[] aggregatedDataWithSameActivity, WHRuleType type, string activityID, Guid calendarId, DateTime startdate, DateTime enddate, RepeatPeriod weekParity)
        {
            XmlDocument document = this.element.OwnerDocument;
            bool isEmptyBookableTime = aggregatedDataWithSameActivity == null;
            string tailMark = isEmptyBookableTime ? "|EMPTY" : String.Empty;
            string esGroupDescription = $"{type.ToString()}|{weekParity.ToString()}|{calendarId.ToString()}|{startdate.ToString("yyyyMMdd")}|{enddate.ToString("yyyyMMdd")}|{activityID}{tailMark}";

            XmlNode esBookableTimeGroup = this.element.AppendChild(document.CreateElement("esbookabletimegroup"));
            esBookableTimeGroup.AppendChild(document.CreateElement("description")).InnerText = esGroupDescription; // description popisny text, neni nikde mimo na serveru pouzit
            esBookableTimeGroup.AppendChild(document.CreateElement("name")).InnerText = esGroupDescription; // rulename je popisny, referencne se pomoci exid (jako ve fabric
            XmlNode priority = esBookableTimeGroup.AppendChild(document.CreateElement("priority"));// neni nikde mimo na serveru pouzito
            int priorityValue = GetRuleTypePriority(type, isEmptyBookableTime);
            priority.InnerText = priorityValue.ToString();
            // ONE_DAY maps to "DAILY"; NORMAL and ONE_WEEK both map to "WEEKLY".
            esBookableTimeGroup.AppendChild(document.CreateElement("type")).InnerText = type == WHRuleType.ONE_DAY ? "DAILY" : "WEEKLY"; // neni nikde mimo na serveru pouzito
            esBookableTimeGroup.AppendChild(document.CreateElement("exid")).InnerText = esGroupDescription; // description popisny text, exid = reference
            esBookableTimeGroup.AppendChild(document.CreateElement("from")).InnerText = startdate.ToString("yyyyMMdd", CultureInfo.InvariantCulture); // PB rozepsany dle PR pro dané období od
            // enddate is exclusive, so the written until is one day earlier. For example, a
            // one-day window starting on day 10 with enddate day 11 writes day 10 for both from
            // and until.
            esBookableTimeGroup.AppendChild(document.CreateElement("until")).InnerText = enddate.AddDays(-1.0).ToString("yyyyMMdd", CultureInfo.InvariantCulture); // PB rozepsany dle PR pro dané období do

            // Only NORMAL groups restricted to one parity get a validon list. Even gives "2, 4, …,
            // 52" and Odd gives "1, 3, …, 51", always a fixed 52-week range regardless of the
            // year.
            if (type == WHRuleType.NORMAL && weekParity != RepeatPeriod.Weekly)
            {
                var array = Enumerable.Range(1, 52).Where(weekNumber => weekParity == RepeatPeriod.Even ? weekNumber % 2 == 0 : weekNumber % 2 == 1).ToArray();
                esBookableTimeGroup.AppendChild(document.CreateElement("validon")).InnerText = string.Join<int>(", ", array);

            }

            if (type == WHRuleType.ONE_WEEK)
            {
                // currentLocaleWeekNumber ? tohle patri na hranici systemu DSV32 a jeho rozhrani
                System.Globalization.Calendar cal = DateTimeFormatInfo.CurrentInfo.Calendar;
                // Week number comes from the current culture's calendar with weeks that start on
                // Monday and count from the first week holding at least four days of the year.
                int weekNumber = cal.GetWeekOfYear(startdate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

                esBookableTimeGroup.AppendChild(document.CreateElement("validon")).InnerText = weekNumber.ToString(); // neni nikde mimo na serveru pouzito
            }

            if (type == WHRuleType.ONE_DAY)
            {
                esBookableTimeGroup.AppendChild(document.CreateElement("validon")).InnerText = startdate.ToString("yyyyMMdd", CultureInfo.InvariantCulture); // neni nikde mimo na serveru pouzito
            }

            if (isEmptyBookableTime == false)
            {
                // Each row becomes one esbookabletime with a day of week and a start and end time.
                foreach (AggregatedWHData fEl in aggregatedDataWithSameActivity)
                {
                    // For parity groups, split-day rows whose suffix does not match the parity are
                    // skipped: Even keeps "_S" rows and Odd keeps "_L" rows. Rows that are not
                    // split-day identifiers pass through unchanged.
                    if (weekParity != RepeatPeriod.Weekly && fEl.DayOfWeek.IsDayOfWeekInIdentifierSplittedDay())
                    {
                        if (weekParity == RepeatPeriod.Even && fEl.DayOfWeek.ToString().EndsWith("_S") == false)
                        {
                            continue;
                        }
                        if (weekParity == RepeatPeriod.Odd && fEl.DayOfWeek.ToString().EndsWith("_L") == false)
                        {
                            continue;
                        }
                    }

                    XmlNode esBookableTime = esBookableTimeGroup.AppendChild(document.CreateElement("esbookabletime"));
                    if (type == WHRuleType.ONE_DAY)
                    {
                        // ONE_DAY groups write -1 instead of a weekday, because the group's single
                        // date already fixes the day.
                        esBookableTime.AppendChild(document.CreateElement("dayofweek")).InnerText = "-1"; // treba kdyz mam jiny pondeli tak systemove pondeli n+1
                    }
                    else
                    {
                        esBookableTime.AppendChild(document.CreateElement("dayofweek")).InnerText = ((int)fEl.DayOfWeek.ConvertToDayOfWeek()).ToString();
                    }

                    // Custom TimeSpan format without separators and without the days part, e.g. 7
                    // h 30 min is written as "073000".
                    esBookableTime.AppendChild(document.CreateElement("endtime")).InnerText = fEl.DaySegmentEndTime.ToString("hhmmss"); // PB 09
                    esBookableTime.AppendChild(document.CreateElement("starttime")).InnerText = fEl.DaySegmentStartTime.ToString("hhmmss"); // PB 07
                }
            }

            return esGroupDescription;
        }

        /// <summary>
        /// Groups the rows of the given rules by UserActivityID and writes one or more bookable
        /// time groups per activity, each followed by a relation element linking activity, calendar
        /// and group id. Rows of other rules are ignored, so an empty rule list writes nothing.
        /// </summary>
        private void InsertEsBookableTimeGroups_ByRulesType(AggregatedWHData[] aggregatedData, Guid calendarId, DateTime startdate, DateTime enddate, Guid[] rulesInInterval, WHRuleType rulesType)
        {
            XmlDocument document = this.element.OwnerDocument;

            var dayDataGroupedByActivity = from a in aggregatedData
                                           where rulesInInterval.Contains(a.RuleID)
                                           group a by a.UserActivityID;

            foreach (var acttivityDataGroup in dayDataGroupedByActivity)
            {
                Queue<string> esGroupDescriptions = new Queue<string>();

                // rozdelni pondeli / utery / streda  , na -L pondeli / utery , -S streda

                if (rulesType == WHRuleType.NORMAL && acttivityDataGroup.Any(a => a.DayOfWeek.IsDayOfWeekInIdentifierSplittedDay() == true))
                {
                    // Runs only for NORMAL rules when at least one row of the activity already
                    // carries a split-day identifier. All rows are then expressed in split form so
                    // they can be divided between the two parity groups.
                    AggregatedWHData[] dataToSplit = acttivityDataGroup.ToArray();
                    AggregatedWHData[] dataForShorterWeek = dataToSplit.Where(a => a.DayOfWeek.IsDayOfWeekInIdentifierSplittedDay() == false).ToArray();
                    AggregatedWHData[] dataForCompleteWeekWithConcreteDayOfWeek = dataToSplit.Where(a => a.DayOfWeek.IsDayOfWeekInIdentifierSplittedDay() == true).ToArray();

                    // Each plain-day row is cloned once per split variant returned by
                    // SplitDayOfWeekInIdentifier and merged with the rows that were already split.
                    // AggregatedWHData does not override equality, so Union removes only identical
                    // references, and rows with equal content all stay.
                    dataForCompleteWeekWithConcreteDayOfWeek = dataForCompleteWeekWithConcreteDayOfWeek
                                                               .Union(dataForShorterWeek.SelectMany(agd => DayOfWeekInIdentifierExtension.
                                                               SplitDayOfWeekInIdentifier(agd.DayOfWeek).Select(d => new AggregatedWHData(agd) { DayOfWeek = d }))).ToArray();

                    if (dataForCompleteWeekWithConcreteDayOfWeek != null && dataForCompleteWeekWithConcreteDayOfWeek.Count() > 0)
                    {
                        // existujou nejaky data pro patrany/suchy tyden
                        AggregatedWHData[] oddWeek = dataForCompleteWeekWithConcreteDayOfWeek.Where(a => a.DayOfWeek.ToString().EndsWith("_S") == true).ToArray();
                        // Rows ending in "_S" go to the group built with RepeatPeriod.Even, and
                        // rows ending in "_L" below go to RepeatPeriod.Odd. A side with no rows
                        // creates no group and no relation.
                        if (oddWeek.Length > 0)
                        {
                            esGroupDescriptions.Enqueue(this.InsertEsBookableTimeGroups_ByActivity(oddWeek, WHRuleType.NORMAL, acttivityDataGroup.Key, calendarId, startdate, enddate, RepeatPeriod.Even));
                        }

                        AggregatedWHData[] evenWeek = dataForCompleteWeekWithConcreteDayOfWeek.Where(a => a.DayOfWeek.ToString().EndsWith("_L") == true).ToArray();
                        if (evenWeek.Length > 0)
                        {
                            esGroupDescriptions.Enqueue(this.InsertEsBookableTimeGroups_ByActivity(evenWeek, WHRuleType.NORMAL, acttivityDataGroup.Key, calendarId, startdate, enddate, RepeatPeriod.Odd));
                        }
                    }
                }
                else // normalni rules
                {
                    // Without split-day rows, or for ONE_WEEK and ONE_DAY rules, a single group
                    // with Weekly parity holds all rows of the activity.
                    esGroupDescriptions.Enqueue(this.InsertEsBookableTimeGroups_ByActivity(acttivityDataGroup.ToArray(), rulesType, acttivityDataGroup.Key, calendarId, startdate, enddate, RepeatPeriod.Weekly));
                }

                // The queue holds one or two descriptions in insertion order, and each gets its
                // own relation element.
                foreach (string tSEl in esGroupDescriptions)
                {
                    XmlNode esBookableTimeGroupRelation = this.element.AppendChild(document.CreateElement("esbookabletimerelation"));
                    esBookableTimeGroupRelation.AppendChild(document.CreateElement("appointmenttypeid")).InnerText = acttivityDataGroup.Key.ToString();
                    esBookableTimeGroupRelation.AppendChild(document.CreateElement("calendarid")).InnerText = calendarId.ToString();
                    esBookableTimeGroupRelation.AppendChild(document.CreateElement("esbookabletimegroupid")).InnerText = tSEl;
                }
            }
        }

        /// <summary>
        /// Fixed priority per rule type: NORMAL 100; ONE_WEEK 50 with data or 75 when empty;
        /// ONE_DAY 10 with data or 25 when empty; any other type 1000. Empty override groups
        /// therefore rank between their filled counterpart and NORMAL.
        /// </summary>
        private int GetRuleTypePriority(WHRuleType type, bool isEmptyBookableTime)
        {
            int priorityValue = 1000;
            switch (type)
            {
                case WHRuleType.NORMAL: priorityValue = 100; break;
                case WHRuleType.ONE_WEEK: priorityValue = isEmptyBookableTime ? 75 : 50; break;
                case WHRuleType.ONE_DAY: priorityValue = isEmptyBookableTime ? 25 : 10; break;
                default: break;
            }
            return priorityValue;
        }
        #endregion

        #region metody pro starou verzi (wh server != wh v PACS)
        /// <summary>
        /// Calendars that are not native to e-Booking are identified by their owner's AIS id,
        /// native ones by their own GUID. This value serves both as the physicianidentifier id and
        /// as the physicianidentifierid of allowances, so the two stay consistent.
        /// </summary>
        private string generatePhysicianIdentifier(Calendar calendar)
        {
            string physicianId;
            if (EBookingServer.EBookingToolbox.IsEbookingNativeCalendar(calendar.OwnerAisId) == false)
            {
                physicianId = calendar.OwnerAisId;
            }
            else
            {
                physicianId = calendar.Id.ToString();
            }
            return physicianId;
        }

        /// <summary>
        /// For each column definition generated up to the end date, builds an interval over the
        /// window and loads the working hours of its date segments. Only segments whose Id equals
        /// the interval's TimeSegmentId are kept, wrapped with the interval's repeat period and day
        /// type. The result is returned as a read-only list.
        /// </summary>
        private IList<TimeSegmentEntry> GenerateTimeSegments(IEServicesDataManager inner, Guid dbid, DateTime from, DateTime until)
        {
            List<TimeSegmentEntry> list = new List<TimeSegmentEntry>();
            TimeSegmentDefInfo[] generatetedDef = inner.GenerateInfoForColumnDefinition(until).ToArray();
            foreach (TimeSegmentDefInfo timeSegmentDefInfo in generatetedDef)
            {
                var interval = new Interval(timeSegmentDefInfo, from, until);
                DateSegmentRef[] ixguidArray = interval.GetDataSegmentRefs();
                TimeSegment[] workingHours = inner.GetWorkingHours(ixguidArray);
                foreach (TimeSegment timeSegment in workingHours)
                {
                    if (timeSegment.Id.Equals(interval.TimeSegmentId))
                    {
                        var timeSegmentEntry = new TimeSegmentEntry(timeSegment, interval.repeatPeriod, interval.dayType);
                        list.Add(timeSegmentEntry);
                    }
                }
            }
            return list.AsReadOnly();
        }

        /// <summary>
        /// Rebuilds the document from generated time segments over a window from today to 300 days
        /// later. The output order differs from the rule-based path: until, institution data, admin
        /// settings, appointment types, bookable time relations, allowances, calendar relations,
        /// calendars, physicians and finally the bookable time groups.
        /// </summary>
        private void OldCalendarSynchro(IEServicesDataManager inner, IG2Connector g2Connector, Guid dbid, XmlElement element)
        {
            this.element = element;
            DateTime from = DateTime.Today;
            DateTime until = from.AddDays(300);
            EServicesInfo eServicesInfo = g2Connector.GetEServicesInfo();
            Calendar[] allCalendars = inner.GetCalendars();
            IList<TimeSegmentEntry> timeSegments = GenerateTimeSegments(inner, dbid, from, until);
            foreach (TimeSegmentEntry timeSegmentEntry in timeSegments)
            {
                // With tracing enabled, every generated segment is written to the trace before any
                // XML is built.
                Trace.WriteLineIf(ssIntf.Enabled, timeSegmentEntry.ToString());
            }
            XmlDocument document = this.element.OwnerDocument;
            // Only this path writes a top-level until element, holding the end of the 300-day
            // window.
            element.AppendChild(document.CreateElement("until")).InnerText = until.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            element.AppendChild(document.CreateElement("vxinstitutionuid")).InnerText = eServicesInfo.VxInstitutionId; // GUID
            element.AppendChild(document.CreateElement("netid")).InnerText = "AIS.eServices"; // Serverova konstanta - Aplikace
            XmlNode esAdminSetting = element.AppendChild(document.CreateElement("esadminsetting"));
            esAdminSetting.AppendChild(document.CreateElement("allowmanualappointmenttypeconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("allowmanualbookabletimesconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("allowmanualcalendarconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("allowmanualphysicianconfig")).InnerText = "false";
            esAdminSetting.AppendChild(document.CreateElement("sharedcalendarconfiguration")).InnerText = "false";
            // Appointment types come from distinct templates built from the segments. Templates
            // with the same GroupKey form one type, whose id, unit time and label supply the
            // element values.
            List<EsAppointmentType> esAppointmentTypes = timeSegments.Select(dbo => new EsAppointmentTypeTemplate(dbo)).Distinct().GroupBy(x => x.GroupKey).Select(g => new EsAppointmentType(g.Key, g.ToArray())).ToList();
            foreach (EsAppointmentType esType in esAppointmentTypes)
            {
                XmlNode esAppointmentType = element.AppendChild(document.CreateElement("appointmenttype"));
                esAppointmentType.AppendChild(document.CreateElement("color")).InnerText = "black"; // color
                esAppointmentType.AppendChild(document.CreateElement("duration")).InnerText = esType.UnitTime.ToString(CultureInfo.InvariantCulture); // duration v minutach,
                esAppointmentType.AppendChild(document.CreateElement("id")).InnerText = esType.Id;// primarni identifikacni klic
                // A blank label falls back to the fixed name "Obecná návštěva".
                if (String.IsNullOrWhiteSpace(esType.Label))
                {
                    esAppointmentType.AppendChild(document.CreateElement("name")).InnerText = "Obecná návštěva";
                }
                else
                {
                    esAppointmentType.AppendChild(document.CreateElement("name")).InnerText = esType.Label;
                }
            }
            // Segments are grouped by calendar and appointment type through BookableTimeGroupKey.
            // Each group yields one relation pointing at its EsBookableTimeGroupKey id, and that
            // id is emitted as a group further below.
            List<TimeSegmentEntryList> timeSegmentEntryLists = timeSegments.GroupBy(info => new BookableTimeGroupKey(info, esAppointmentTypes)).Select(group => new TimeSegmentEntryList(group.Key, group.ToArray())).ToList();
            Trace.WriteLineIf(ssIntf.Enabled, "+timeSegmentEntryLists");
            foreach (TimeSegmentEntryList tSEList in timeSegmentEntryLists)
            {
                XmlNode esBookableTimeGroupRelation = element.AppendChild(document.CreateElement("esbookabletimerelation"));
                esBookableTimeGroupRelation.AppendChild(document.CreateElement("appointmenttypeid")).InnerText = tSEList.BookableTimeGroupKey.esAppointmentType.Id;
                esBookableTimeGroupRelation.AppendChild(document.CreateElement("calendarid")).InnerText = tSEList.BookableTimeGroupKey.calendarId.ToString();
                esBookableTimeGroupRelation.AppendChild(document.CreateElement("esbookabletimegroupid")).InnerText = tSEList.EsBookableTimeGroupKey.Id;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}${1}${2}", tSEList.BookableTimeGroupKey.calendarId, tSEList.BookableTimeGroupKey.esAppointmentType.Id, tSEList.EsBookableTimeGroupKey));
            }
            Trace.WriteLineIf(ssIntf.Enabled, "-timeSegmentEntryLists");
            // Each bookable time group contributes one pair of appointment type and calendar,
            // loaded again with GetCalendar; duplicates are removed by Distinct. The same list
            // drives both the allowance and the calendar relation loops.
            List<appointmenttypeallowance> appointmenttypeallowances = timeSegmentEntryLists.Select(tse => new appointmenttypeallowance(tse.BookableTimeGroupKey.esAppointmentType, inner.GetCalendar(tse.BookableTimeGroupKey.calendarId))).Distinct().ToList();
            Trace.WriteLineIf(ssIntf.Enabled, "+allowence");
            foreach (appointmenttypeallowance allowance in appointmenttypeallowances)
            {
                XmlNode appointmenttypeallowance = element.AppendChild(document.CreateElement("appointmenttypeallowance"));
                appointmenttypeallowance.AppendChild(document.CreateElement("appointmenttypeid")).InnerText = allowance.AppointmentType.Id;
                // Physician references use generatePhysicianIdentifier, so they match the ids
                // emitted by the physician loop below only for calendars that are
                // eServices-active.
                appointmenttypeallowance.AppendChild(document.CreateElement("physicianidentifierid")).InnerText = this.generatePhysicianIdentifier(allowance.Calendar);
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}${1}", allowance.AppointmentType, allowance.Calendar));
            }

            foreach (appointmenttypeallowance allowance in appointmenttypeallowances)
            {
                XmlNode esCalendarAppointmentTypeRelation = element.AppendChild(document.CreateElement("escalendarappointmenttyperelation"));
                esCalendarAppointmentTypeRelation.AppendChild(document.CreateElement("calendarid")).InnerText = allowance.Calendar.Id.ToString();
                esCalendarAppointmentTypeRelation.AppendChild(document.CreateElement("appointmenttypeid")).InnerText = allowance.AppointmentType.Id;

                Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}${1}", allowance.AppointmentType, allowance.Calendar));
            }

            Trace.WriteLineIf(ssIntf.Enabled, "-allowence");
            // nekonistujici kalendare, online
            List<Calendar> calendarsWithAllowance = appointmenttypeallowances.Select(tse => tse.Calendar).Distinct(new CalendarCmp()).Where(cal => cal.EServicesActive == true).ToList();
            Trace.WriteLineIf(ssIntf.Enabled, "+calendars");
            foreach (Calendar calendarAllowance in calendarsWithAllowance)
            {
                XmlNode esCalendar = element.AppendChild(document.CreateElement("escalendar"));
                esCalendar.AppendChild(document.CreateElement("calendarid")).InnerText = calendarAllowance.Id.ToString(); // GUID
                esCalendar.AppendChild(document.CreateElement("name")).InnerText = calendarAllowance.Name;
                esCalendar.AppendChild(document.CreateElement("online")).InnerText = "true"; // true, false
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}${1}${2}", calendarAllowance.Name, calendarAllowance.OwnerAisId, calendarAllowance.Id));
            }

            // Every remaining calendar from GetCalendars that is not in the online list is written
            // with online "false", so each of them appears exactly once.
            foreach (Calendar allCal in allCalendars)
            {
                if (calendarsWithAllowance.Find(cal => cal.Id.Equals(allCal.Id)) == null)
                {
                    XmlNode esCalendar = element.AppendChild(document.CreateElement("escalendar"));
                    esCalendar.AppendChild(document.CreateElement("calendarid")).InnerText = allCal.Id.ToString(); // GUID
                    esCalendar.AppendChild(document.CreateElement("name")).InnerText = allCal.Name;
                    esCalendar.AppendChild(document.CreateElement("online")).InnerText = "false"; // true, false
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}${1}${2}", allCal.Name, allCal.OwnerAisId, allCal.Id));
                }
            }
            // Physician identifiers are written only for calendars in the online list; the
            // calendar name is used as the physician name.
            foreach (Calendar curCalendar in calendarsWithAllowance) // vsechny kalendare - pouze pro allowance
            {
                XmlNode phisIdentNode = element.AppendChild(document.CreateElement("physicianidentifier"));
                phisIdentNode.AppendChild(document.CreateElement("id")).InnerText = this.generatePhysicianIdentifier(curCalendar);// primni identifikacni klic
                phisIdentNode.AppendChild(document.CreateElement("name")).InnerText = curCalendar.Name;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}${1}${2}", curCalendar.Name, curCalendar.OwnerAisId, curCalendar.Id));
            }
            Trace.WriteLineIf(ssIntf.Enabled, "-calendars");
            // One bookable time group is written per distinct EsBookableTimeGroupKey, even when
            // several relations point at it.
            var esBookableTimeGroupKeys = timeSegmentEntryLists.GroupBy(list => list.EsBookableTimeGroupKey).Distinct().Select(g2 => g2.Key);
            Trace.WriteLineIf(ssIntf.Enabled, "+esBookableTimeGroupKeys");
            foreach (TimeSegmentEntryListKey key in esBookableTimeGroupKeys)
            {
                XmlNode esBookableTimeGroup = element.AppendChild(document.CreateElement("esbookabletimegroup"));
                esBookableTimeGroup.AppendChild(document.CreateElement("description")).InnerText = key.Id; // description popisny text
                // Each group here holds exactly one esbookabletime, taken from the key.
                XmlNode esBookableTime = esBookableTimeGroup.AppendChild(document.CreateElement("esbookabletime"));
                if ("DAILY".Equals(key.TimeGroupType))
                {
                    esBookableTime.AppendChild(document.CreateElement("dayofweek")).InnerText = "-1"; // treba kdyz mam jiny pondeli tak systemove pondeli n+1
                }
                else
                {
                    esBookableTime.AppendChild(document.CreateElement("dayofweek")).InnerText = key.EsBookableTime.DayOfWeek.ToString(CultureInfo.InvariantCulture);
                }
                esBookableTime.AppendChild(document.CreateElement("endtime")).InnerText = key.EsBookableTime.EndTime; // PB 09
                esBookableTime.AppendChild(document.CreateElement("starttime")).InnerText = key.EsBookableTime.StartTime; // PB 07
                esBookableTimeGroup.AppendChild(document.CreateElement("name")).InnerText = key.Id; // rulename je popisny, referencne se pomoci exid (jako ve fabric
                // Priority is fixed at "100", and from/until cover the whole 300-day window rather
                // than a per-rule interval.
                esBookableTimeGroup.AppendChild(document.CreateElement("priority")).InnerText = "100"; // neni nikde mimo na serveru pouzito
                esBookableTimeGroup.AppendChild(document.CreateElement("type")).InnerText = key.TimeGroupType; // neni nikde mimo na serveru pouzito
                esBookableTimeGroup.AppendChild(document.CreateElement("exid")).InnerText = key.Id; // description popisny text, exid = reference
                esBookableTimeGroup.AppendChild(document.CreateElement("from")).InnerText = from.ToString("yyyyMMdd", CultureInfo.InvariantCulture); // PB rozepsany dle PR pro dané období od
                esBookableTimeGroup.AppendChild(document.CreateElement("until")).InnerText = until.ToString("yyyyMMdd", CultureInfo.InvariantCulture); // PB rozepsany dle PR pro dané období do
                // One validon element is written per value in the key, unlike the rule-based path,
                // which joins its values into a single comma-separated element.
                foreach (int validOn in key.ValidOn)
                {
                    esBookableTimeGroup.AppendChild(document.CreateElement("validon")).InnerText = validOn.ToString(CultureInfo.InvariantCulture); // neni nikde mimo na serveru pouzito
                }
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("{0}", key));
            }
            Trace.WriteLineIf(ssIntf.Enabled, "-esBookableTimeGroupKeys");
            Trace.WriteLineIf(ssIntf.Enabled, "end");
            // With tracing enabled, the whole owner document is written at the end, including
            // nodes outside this element.
            Trace.WriteLineIf(ssIntf.Enabled, document.OuterXml);
        }
        #endregion

        #endregion
    }
}
