/*
 * Resolves which working-hours rule applies to each user on a given date and turns that rule's day
 * segments into time segments or default day segments. It also provides the migration and
 * administration entry points. Most calculations flatten a user-to-dates map into (user, date)
 * pairs, resolve rules through EBookingServerLightUtilities or the rule services, and group the
 * results back by user. The migration runners visit every user-calendar pair and add up the
 * per-phase counters. They then fill an admin message template, acknowledge the run when anything
 * migrated, and log the result. An XML check compares requested speciality activities with the
 * current ones and reports rules whose segment activities do not survive the EService filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cz.valvivex.com.Cent;
using cz.valvivex.com.EBooking;
using cz.valvivex.com.ControlSystem;
using System.ServiceModel.Channels;
using System.ServiceModel;
using EBooking.EServices;
using cz.valvivex.internals.ControlSystem;
using System.IO;
using System.Xml.Linq;
using cz.valvivex.com.SessionMgmt;
using System.ServiceModel.Web;
using System.Net.Http;
using Dapper;
using Npgsql;

namespace EBookingServer
{
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        public DaySegmentDefWrapper GetDaySegment(Guid daySegmentId)
        {
            // A definition that is missing or has an empty ID both give null, so callers only need
            // one null check.
            DaySegmentDefWrapper ds = this.GetDaySegmentDef(daySegmentId);
            if ((ds != null) && (ds.ID != Guid.Empty))
                return ds;
            else
                return null;
        }

        /// <summary>
        /// Builds one day of time segments per user: the user's rules for the calendar are filtered
        /// by date and ranked, and the winning rule's day definition is expanded into TimeSegment
        /// objects with resolved activity durations.
        /// </summary>
        public IDictionary<string, TimeSegment[]> GetUserTimeSegments(States state, DateSegmentRef seg)
        {
            Dictionary<string, WHRuleDef[]> whs = GetUserWHRules(state, seg);

            // The date's weekday is matched in two forms, the converted value and the one produced
            // by Split, so a day definition stored in either form is accepted.
            var dayOfWeek = seg.Date.DayOfWeek.ToDayOfWeek();
            var splittedDayOfWeek = dayOfWeek.Split().ToDayOfWeek();

            // Both date bounds are inclusive, so a rule whose EndDate equals seg.Date still
            // applies. Ordering is by Type as an integer, highest first, and then by insertion
            // date, earliest first.
            var ruleDaysDefinitions = 
                from r in whs.Values.SelectMany(r => r)
                where r.StartDate <= seg.Date && r.EndDate >= seg.Date
                orderby (int)r.Type descending, r.RecordInsertDate
                select new KeyValuePair<string, Tuple<Guid, DayDefinition>>(r.UserID, Tuple.Create(r.ID, r.DaysDefinitions.Where(dd => dd.DayOfWeek == dayOfWeek || dd.DayOfWeek == splittedDayOfWeek).FirstOrDefault()));

            // Per-user cache filled lazily inside the projection below, so GetUserActivities runs
            // at most once per user however many segments and activities that user has.
            var userActivities = new Dictionary<String, UserActivityDef[]>();

            // GroupBy keeps source order within each group, so First() is the top-ranked rule. For
            // example, with a Type 2 rule and a Type 1 rule for the same user, the Type 2 rule
            // wins. Between two Type 2 rules, the one inserted earlier wins. Only users with at
            // least one rule covering the date get an entry.
            var userTimeSegments = ruleDaysDefinitions.GroupBy(kv => kv.Key).Select(g => g.First()).ToDictionary(kv => kv.Key, kv => Tuple.Create(kv.Value.Item1, GetUserDaySegsReadyToBeTimeSegments(kv.Value.Item2).ToArray()))
                              .Select(kv =>
                              {
                                  var userid = kv.Key;
                                  var ruleid = kv.Value.Item1;
                                  return new KeyValuePair<string, TimeSegment[]>(userid, kv.Value.Item2.Select(ds =>
                                  {
                                      var acts = ds.DaySegmentActivities.Select(a =>
                                      {
                                          // Loaded on first use for this user; later activities of
                                          // the same user read the cached array.
                                          if (!userActivities.ContainsKey(userid))
                                              userActivities.Add(userid, this.GetUserActivities(userid));
                                          // A user-specific duration overrides the activity's
                                          // recommended one only when it exists and is zero or
                                          // more. For example, a user duration of -1 with a
                                          // recommended 20 gives 20, and a user duration of 0
                                          // gives 0.
                                          var ua = userActivities[userid].FirstOrDefault(u => u.GlobalActivityID == a.ID);
                                          return new ActivityInfo()
                                          {
                                              ActivityID = a.ID,
                                              Duration = ua != null && ua.Duration >= 0 ? ua.Duration : a.RecommendedDuration,
                                              IsNoPatEvent = a.IsNoPatEvent
                                          };
                                      }).ToArray();

                                      // The segment carries Guid.Empty as its ID. It records the
                                      // owning user and rule, so later steps can trace which rule
                                      // produced it.
                                      return new TimeSegment(Guid.Empty, seg.CalendarId, seg.Date, ds.StartTime, ds.EndTime, ds.UserActivitiesLabel, new TimeSegmentWHInfo() { UserID = userid, RuleID = ruleid, Activities = acts })
                                      {
                                          // UnitTime is the shortest activity duration in the
                                          // segment. Durations 10 and 30 give 10, and a segment
                                          // without activities falls back to 15.
                                          Color = ds.Color,
                                          Type = ds.Type,
                                          UnitTime = acts.Count() > 0 ? acts.Min(a => a.Duration) : 15
                                      };
                                  }).ToArray());
                              })
                              .ToDictionary(kv => kv.Key, kv => kv.Value);
                return userTimeSegments;
        }

        /// <summary>
        /// Each user gets exactly one entry, possibly an empty array. Rules are filtered by
        /// calendar only; the date is checked by callers. Dictionary.Add throws if two users share
        /// an ID.
        /// </summary>
        public Dictionary<string, WHRuleDef[]> GetUserWHRules(States state, DateSegmentRef seg)
        {
            var whs = new Dictionary<String, WHRuleDef[]>();
            var users = this.GetUser(GMEnv.EmptyArray<cz.valvivex.com.EBooking.UserIdent>());
            foreach (User user in users)
            {
                // Rules are requested for the given state, with an empty ID filter and no other
                // criteria apart from the user ID.
                WHRuleDefWrapper[] userwhrules = this.GetWorkingHoursRules(state, GMEnv.EmptyGuidArray, null, null, user.ID);
                var acts = from r in userwhrules where r.CalendarID == seg.CalendarId select r;
                whs.Add(user.ID, acts.ToArray());
            }
            return whs;
        }

        /// <summary>
        /// Produces default time segments per user by resolving, for every (user, date) pair, the
        /// user's mirrored rules, the relevant day definitions and their day segments, and then
        /// dividing those with TimeSegmentDefDiviser.
        /// </summary>
        public IDictionary<string, TimeSegment[]> DivideCalendarTimesToDefaultSegments(IDictionary<string, DateSegmentRef[]> userSegments)
        {
            var util = new EBookingServerLightUtilities(this);
            // Flattens the map into pairs; {"u1": [d1, d2], "u2": [d3]} becomes (u1, d1), (u1,
            // d2), (u2, d3). A user with an empty array produces no pair and so no key in the
            // result.
            var inputs = userSegments.SelectMany(s => s.Value.Select(d => new { userId = s.Key, dateSeg = d })).ToArray();
            // Day definitions are ordered by Ordinal, highest first, before the day segments are
            // resolved.
            var outputs =
                from i in inputs
                let rules = util.GetUserWHRules(States.Mirrored, i.dateSeg).Where(kv => kv.Key == i.userId).SelectMany(kv => kv.Value)
                let sortedRules = rules.OrderByDescending(r => (int)r.Type).ThenBy(r => r.RecordInsertDate)
                let rdd = util
                    .GetRelevantDaysDefinitions(rules.ToArray(), i.dateSeg)
                    .OrderByDescending(rdd1 => rdd1.Ordinal)
                let dsr = util.GetRelevantDaySegments(rdd.ToArray(), i.dateSeg)
                select new
                {
                    daySegmentRef = dsr,
                    userId = i.userId,
                };
            // The query runs here. ToLookup groups the divided segment collections by user, and
            // SelectMany concatenates them in input date order into one array per user.
            return outputs.ToLookup(el => el.userId, el => TimeSegmentDefDiviser.Divide(this, el.daySegmentRef)).ToDictionary(g => g.Key, g => g.SelectMany(ts => ts).ToArray());
        }

        /// <summary>
        /// Loads users, their AIS identifiers as strings, global activities and grouped calendar
        /// segments from today, then calls ModifyCalendarsTimeSegments for those user IDs with an
        /// empty GUID array. The result is true whenever no call throws.
        /// </summary>
        public bool MigrateCalendarToUserWorkingHours(Guid calendarId, string calendarName, DateTime migrateFromDate)
        {
            User[] users = this.GetUser();
            string[] userIds = users.Select(u => u.AisId.ToString()).ToArray();

            GlobalActivityDef[] oldWHActivities = this.GetGlobalActivities(true);

            var timeSegmentsGrouped = this.GetCalendarsTimeSegmentsGrouped(dateFrom: DateTime.Today);

            this.ModifyCalendarsTimeSegments(Globals.EmptyGuidArray, userIds);
                    
            return true;
        }

        public bool MigrateCalendarToUserWorkingHoursDeprecated(Guid calendarId, string calendarName, DateTime migrateFromDateBoundary)
        {
            string[] specialities = this.GetSpecialityList();
            // Only users whose trimmed speciality appears in the speciality list take part; null
            // users and blank specialities are excluded before the comparison.
            User[] users = this.GetUser().Where(u => u != null && !string.IsNullOrWhiteSpace(u.Specialty) && specialities.Contains(u.Specialty.Trim())).ToArray();
            
            Dictionary<string, cz.valvivex.com.EBooking.UserActivityDef[]> userActivities = new Dictionary<string, cz.valvivex.com.EBooking.UserActivityDef[]>();
            
            // Dictionary.Add throws if two selected users have the same AIS identifier.
            foreach (var user in users)
                userActivities.Add(user.AisId.ToString(), this.GetUserActivities(user.AisId.ToString()));

            GlobalActivityDef[] oldWHActivities = this.GetGlobalActivities(true);
                        
            var timeSegments = this.GetCalendarsTimeSegments(dateFrom: DateTime.Today).SelectMany(kv => kv.Value); 
            // Custom-repetition segments starting on or after the boundary are taken one by one.
            var timeSegmentsForMigration =      
                from ts in timeSegments
                where ts.Repetition == RepeatPeriod.Custom && ts.StartDate >= migrateFromDateBoundary
                select ts;

            // Repeating segments are grouped by repetition and start date. The anonymous key
            // compares by value, so segments sharing both values fall into one group and only the
            // first of each group is kept.
            var timeSegmentsCopyForMigration =
                from ts in timeSegments
                where ts.Repetition != RepeatPeriod.Custom && ts.StartDate >= migrateFromDateBoundary
                group ts by new { ts.Repetition, ts.StartDate };

            var copiedTimeSegmentsToMigration = from copyTs in timeSegmentsCopyForMigration select copyTs.First();
            // The two sets cannot overlap, because one holds only Custom segments and the other
            // only non-Custom ones, so Union here just concatenates them.
            var timeSegmentsForMigrationBounded = timeSegmentsForMigration.Union(copiedTimeSegmentsToMigration);
            
            // Each selected segment maps to a new DaySegmentDef with fresh IDs, the segment's
            // times, type and color. Its primary group combines the old working-hours activities
            // with the activities of the segment's own calendar.
            var tsgroupsMigration =
                from ts in timeSegmentsForMigrationBounded
                let currentCalendarActs = this.GetCalendarActivities(this.GetCalendar(ts.CalendarId))
                let usrWhActs = oldWHActivities.Union(currentCalendarActs)
                let dss = new DaySegmentDef(Guid.NewGuid(), ts.BeginTime, ts.EndTime, ts.Type, ts.Color)
                {
                    PrimaryActivityGroup = new ActivityGroup(Guid.NewGuid(), string.Empty, usrWhActs.ToArray())
                }
                select dss;        

            return true;
        }

        /// <summary>
        /// Uses the message's own text when its ID matches the fixed identifier, and otherwise
        /// returns the built-in English text.
        /// </summary>
        private string AutomMigrateFinishedMessage(Message messageItem)
        {
            const string MigrateFinishedID = "65a9d528-6335-4514-921c-afb77b879b80";
            return (messageItem.ID == MigrateFinishedID) ? messageItem.MsgText : "A online migration has been finished when no migration is neccessery. ";
        }

        /// <summary>
        /// Numbers the distinct first values of the arrays from 1, in order of first appearance.
        /// For example, {"a":["x"], "b":["y"], "c":["x"]} gives {"x":1, "y":2}. An empty array
        /// makes First() throw.
        /// </summary>
        private static Dictionary<string, int> InstallLogTranslatePara(Dictionary<string, String[]> result)
        {
            return result.GroupBy(kv => kv.Value.First()).Select((VG, i) => new KeyValuePair<string, int>(VG.Key, ++i)).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public bool MigrateAuto(string userid)
        {
            var util = new EBookingServerLightUtilities(this);

            // Cross product of every user with each of that user's calendars; one migration call
            // is made per pair.
            var inputs =
                from u in util.GetUserIds(EmptyGuidArray, EmptyGuidArray)
                from c in util.GetCalendarIds(u, EmptyGuidArray)
                select new { Calendar = c, User = u };
            
            // The export runs before any migration, so the backup zip and the XML passed to every
            // pair reflect the state before changes.
            var result = ExportWHModel(userid);
            
            // ToArray forces every pair to migrate now, before any counting.
            var results =
                (from inp in inputs
                let res = this.MigrateSingleUserCalendar(result, userid, inp.Calendar, inp.User)
                select res).ToArray();

            var counttotal = 0;
            var countphase01 = 0;
            var countphase02 = 0;
            var countphase03 = 0;
            var countphase04 = 0;
            foreach (var item in results)
            {
                counttotal += item.Total;
                countphase01 += item.Phase01;
                countphase02 += item.Phase02;
                countphase03 += item.Phase03;
                countphase04 += item.Phase04;
            }

            // Counts pairs rather than adding them up. Totals [3, 0, 5] give counttotal 8 and
            // migratedRules 2.
            int migratedRules = (from migenumer in results
                                 let migSum = migenumer.Total
                                 where migSum > 0
                                 select migSum).Count();

            // The report template is the first message whose text starts with the admin prefix.
            // Without one the template is empty, so the formatted text is empty too.
            Message processMes = this.GetMessage().FirstOrDefault(m => m.MsgText.StartsWith("<ADMIN/> <<< Working Hours migration", StringComparison.Ordinal));
            string processMesText = (processMes == null) ? string.Empty : processMes.MsgText;

            // Placeholders: {0} "ok", {1} total, {2} pairs with work done, {3} sum of the four
            // phases, and {4} to {7} each phase. Phases 1, 2, 0, 4 give {3} = 7.
            string messText = string.Format(processMesText, "ok", counttotal, migratedRules, countphase01 + countphase02 + countphase03 + countphase04, countphase01, countphase02, countphase03, countphase04);
            
            // Acknowledgement happens only when something was migrated; the log entry below is
            // written in every case. The method then returns false in every case.
            if(counttotal > 0)
                this.AcknowledgeAutoMigration(counttotal, Guid.NewGuid(), AutomMigrateFinishedMessage(this.GetMessage(EmptyGuidArray)), userid);

            this.LogHostWHMigrationFinished(messText, User.EmptyStringValue);

            return false;
        }

        public MigrationStarter GetMigrationStarter(string userid)
        {
            // Only non-null users with a non-empty speciality are listed. Unlike the deprecated
            // migration, a speciality made of whitespace counts here.
            var migrationStarter = new MigrationStarter() { Users = this.GetUser().Where(u => u != null && !string.IsNullOrEmpty(u.Specialty)).ToArray() };
            // All connected clients are notified on the information channel with the same object
            // that is returned.
            CentServer.Instance.NotifyAllClients(InformationChannelID, PersistentServerConnection.Event.Other, migrationStarter);
           
            return migrationStarter;
        }

        /// <summary>
        /// Runs the same per-pair loop, counting, templating, acknowledgement and logging as
        /// MigrateAuto, but with CompelSingleUserCalendar and without a prior export.
        /// </summary>
        public MigrationCompelled CompelMigration(string userid)
        {
            var util = new EBookingServerLightUtilities(this);

            var inputs =
                from u in util.GetUserIds(EmptyGuidArray, EmptyGuidArray)
                from c in util.GetCalendarIds(u, EmptyGuidArray)
                select new { Calendar = c, User = u };
            var results =
                (from inp in inputs
                let res = this.CompelSingleUserCalendar(userid, inp.Calendar, inp.User)
                select res).ToArray();

            var counttotal = 0;
            var countphase01 = 0;
            var countphase02 = 0;
            var countphase03 = 0;
            var countphase04 = 0;
            foreach (var item in results)
            {
                counttotal += item.Total;
                countphase01 += item.Phase01;
                countphase02 += item.Phase02;
                countphase03 += item.Phase03;
                countphase04 += item.Phase04;
            }

            int migratedRules = (from migenumer in results
                                 let migSum = migenumer.Total
                                 where migSum > 0
                                 select migSum).Count();
            Message processMes = this.GetMessage().FirstOrDefault(m => m.MsgText.StartsWith("<ADMIN/> <<< Working Hours migration", StringComparison.Ordinal));
            string processMesText = (processMes == null) ? string.Empty : processMes.MsgText;

            string messText = string.Format(processMesText, "ok", counttotal, migratedRules, countphase01 + countphase02 + countphase03 + countphase04, countphase01, countphase02, countphase03, countphase04);

            if(counttotal > 0)
                this.AcknowledgeAutoMigration(counttotal, Guid.NewGuid(), AutomMigrateFinishedMessage(this.GetMessage(EmptyGuidArray)), userid);

            this.LogHostWHMigrationFinished(messText, User.EmptyStringValue);
            
            // The returned summary lists phases 1 to 3 only; phase 4 appears only in the logged
            // text.
            return new MigrationCompelled() { ResultMsg = "phase1:" + countphase01 + "; phase2:" + countphase02 + "; phase3:" + countphase03};
            }

        /// <summary>
        /// Writes the zipped export to a temp file and moves it into an ExportBackup folder under
        /// the application base directory. It returns the embedded XML model together with the
        /// backup path.
        /// </summary>
        private Tuple<byte[], string> ExportWHModel(string userid)
        {
            var exportResult = this.ExportCalendarsUsersRules(false);

            string temp = Path.GetTempFileName();
            File.WriteAllBytes(temp, exportResult.ZippedExcelFile);
            // The file name uses the yyyyMMdd-HHmmss pattern, so it is unique only to the second,
            // and File.Move throws if the target already exists.
            string exportSavePath = string.Format(@"{0}ExportBackup\ExportWH_{1}.zip", AppDomain.CurrentDomain.BaseDirectory, DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            // Creates the backup folder when it is absent; File.Move needs the target directory to
            // exist.
            if (!Directory.Exists(Path.GetDirectoryName(exportSavePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(exportSavePath));

            File.Move(temp, exportSavePath);

            return new Tuple<byte[], string>(exportResult.EmbeddedWHModelXML, exportSavePath);
        }

        /// <summary>
        /// Names used to read the speciality XML. "id" is an attribute on each speciality block,
        /// and the rest are child elements of each activity element.
        /// </summary>
        private const string IDString = "id";
        private const string LabelString = "label";
        private const string DurationString = "duration";
        private const string ColorString = "color";
        private const string IsEventString = "isevent";
        private const string ColorEventString = "eventcolor";
        private const string EsIsActive = "esactive";
        private const string ESLabelString = "eslabel";

        /// <summary>
        /// Checks a speciality activity specification against current activities and rules. It
        /// returns the first comparison error or "0", followed by ";0" or an XML list of rules
        /// whose segment activities fail the EService filter. With nothing to report the result is
        /// "0;0".
        /// </summary>
        public string SetLogHostMigrationXML(string xml)
        {
            var doc = XDocument.Parse(xml);
            // Document.Element only finds the root, so the root element itself must be named
            // "specialities".
            var specialitiesElement =  doc.Element("specialities");

            if(specialitiesElement == null)
                return "No specialities are managed there";

            // Specialities are trimmed and blanks dropped; the Contains match against block ids is
            // exact and case-sensitive.
            string[] specialities = this.GetUser().Select(u => (u.Specialty ?? string.Empty).Trim()).Where(spec => !string.IsNullOrEmpty(spec)).ToArray();
            var specialityBlocks = specialitiesElement.Elements().Where(e => e.Attribute(IDString) != null && specialities.Contains(e.Attribute(IDString).Value));
            var necessaryActivities = new Dictionary<string, GlobalActivityDef[]>();
            var whActivities = this.GetGlobalActivities(false);

            // Reaching here with no matching block gives the same reply as a missing root.
            if (specialityBlocks.Count() <= 0)
                return "No specialities are managed there";

            foreach (var spec in specialityBlocks)
            {
                var specName = spec.Attribute(IDString).Value;
                // Every child of a block is one activity, and each listed child element must
                // exist. A missing one throws NullReferenceException, and int.Parse and Enum.Parse
                // throw on bad text. Flags count as set only for the exact lowercase "true".
                var demandedActs = spec.Elements().Select(e => new GlobalActivityDef()
                {
                    Label = e.Element(LabelString).Value,
                    RecommendedDuration = int.Parse(e.Element(DurationString).Value),
                    Color = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), e.Element(ColorString).Value),
                    IsNoPatEvent = e.Element(IsEventString).Value == "true",
                    ColorEvent = (AppointmentFace)Enum.Parse(typeof(AppointmentFace), e.Element(ColorEventString).Value),
                    EsActivity = (e.Element(EsIsActive).Value != "true") ? null : 
                        new EsActivityDef()
                        { 
                            ID = Guid.NewGuid(),
                            Label = e.Element(ESLabelString).Value 
                        }
                }).ToArray();

                // Add throws if two blocks share the same id.
                necessaryActivities.Add(specName, demandedActs);
            }

            var errors = this.CompareActivitySet(necessaryActivities, whActivities);

            var ess = new EService(this);
            // The allowed set is the EService view of every global activity. A segment is compared
            // against it below.
            var eservicesAct = this.GetGlobalActivities(false).Select(a => ess.GetActivity(a.ID)).ToArray();
            var wActivities = this.GetGlobalActivities(false);

            // Walks every mirrored rule, day definition and segment. A segment is invalid when
            // filtering changes its activity list, in content or in order.
            var invalidRules = from r in ess.GetWorkingHoursRules(States.Mirrored, ids: new cz.valvivex.com.EBooking.WorkingHoursRulesGroup(), calendarIdentifier: null, userId: EmptyStringValue, equalsProp: false)
                               from dd in r.DaysDefinitions
                               from ds in dd.DaySegments
                               let acts = ds.PrimaryActivityGroup.Activities
                               let filtered = ess.JoinAndFilterGlobAct(ds.PrimaryActivityGroup.Activities, eservicesAct)
                               where !acts.SequenceEqual(filtered)
                               select new MigrationEsInvalidRuleInfo()
                               {
                                   // First() throws if no user matches the rule's user ID.
                                   UserName = ess.GetUser(new UserIdent(r.UserID)).First().UserFullName,
                                   CalendarName = ess.GetCalendar(r.CalendarID).Label,
                                   RuleTypeInfo = r.Type.ToString(),
                                   InvalidActivitiesLabels = string.Join(", ", acts.Where(aId => !filtered.Any(f => f.ID == aId.ID)).Select(aId => wActivities.FirstOrDefault(wa => wa.ID == aId.ID)?.Label ?? aId.ID.ToString())),
                               };

            // One error element per user, calendar and rule type, each holding one name entry per
            // invalid segment of that group.
            var elements = from ir in invalidRules
                           group ir by new
                           {
                               ir.UserName,
                               ir.CalendarName,
                               ir.RuleTypeInfo
                           };

            var resxml = new XElement("esactivites",
                from e in elements
                select new XElement("error",
                    new XElement("user", e.Key.UserName),
                    new XElement("calendar", e.Key.CalendarName),
                    new XElement("ruletype", e.Key.RuleTypeInfo),
                    new XElement("activities", 
                        from i in e
                        select new XElement("name", i.InvalidActivitiesLabels))));
            // invalidRules is deferred, so building resxml and calling Count each run the whole
            // query, including the EService calls. A non-empty result is appended directly after
            // the error part, without a semicolon.
            return (errors.Length == 0 ? "0" : errors[0]) 
                + (invalidRules.Count() == 0 ? ";0" : resxml.ToString());
        }

        public bool ImportWHModelFromXmlInString(Guid calendarId, string xml)
        {
            // Malformed XML throws here, and a root not named "wholedocument" makes the next lines
            // throw NullReferenceException.
            var doc = XDocument.Parse(xml);

            var wholedocument = doc.Element("wholedocument");
            // Calendar nodes are matched by parsing their ID attribute; Guid.Parse throws when
            // that attribute holds no valid GUID.
            var calendarNodes = wholedocument.Elements("calendars").Where(node => Guid.Parse(node.Attribute(IDCalendar).Value) == calendarId);
            var userNodes = wholedocument.Elements("users");


            return true;
        }

        /// <summary>
        /// Same pairing as DivideCalendarTimesToDefaultSegments, but rules come from the XML
        /// document. Each pair yields its evaluated default day segments together with the
        /// evaluation error text.
        /// </summary>
        public IDictionary<String, Tuple<DaySegmentDef[], string>[]> DivideCalendarTimesToDefaultSegmentsFromDocument(IDictionary<string, DateSegmentRef[]> userSegments, XDocument document)
        {
            var util = new EBookingServerLightUtilities(this);
            // Maps user IDs to entries whose Item2 holds that user's rules from the document.
            var userRuleSegs = util.ExtractRulesFromDocument(document);
            var inputs = userSegments.SelectMany(s => s.Value.Select(d => new { userId = s.Key, dateSeg = d })).ToArray();
            var outputs =
                from i in inputs
                let rules = from ur in userRuleSegs where ur.Key == i.userId from r in ur.Value.Item2 select r 
                let sortedRules = rules.OrderByDescending(r => (int)r.Type).ThenBy(r => r.RecordInsertDate)
                let rdd = util
                    .GetRelevantDaysDefinitionsFromDocument(rules.ToArray(), i.dateSeg)
                let dsr = util.GetRelevantDaySegmentsFromDocument(rdd.ToArray(), i.dateSeg)
                select new
                {
                    daySegmentRef = util.EvaluateDefaultTimeSegments(dsr.ToArray(), out var error),
                    userId = i.userId,
                    error = error
                    
                };
            var ouf = outputs.ToLookup(el => el.userId, el => Tuple.Create(el.daySegmentRef, el.error));
            // Each user gets one tuple per date, in input order. A null error becomes an empty
            // string, so a caller can test for errors with string.IsNullOrEmpty.
            return ouf.ToDictionary(el => el.Key, el => (from d in el select Tuple.Create(d.Item1.ToArray(), d.Item2 == null ? string.Empty : d.Item2.ToString())).ToArray());
        }

        /// <summary>
        /// Rules come from in-memory data keyed by state instead of storage. Each pair is produced
        /// once per state key, and only rows for the Modified key are kept and divided.
        /// </summary>
        public IDictionary<string, TimeSegment[]> DivideCalendarTimesToDefaultSegmentsFromData(IDictionary<States, UserRulesGroup> ruledata, IDictionary<string, DateSegmentRef[]> userSegments)
        {
            var util = new EBookingServerLightUtilities(this);
            // Re-keys the data by user. ToDictionary throws if two state entries belong to the
            // same user.
            var userRuleSegs = ruledata.ToDictionary(kv => kv.Value.User.ToString(), kv => new KeyValuePair<States, IList<WHRuleDef>>(kv.Key, kv.Value.WhRules));
            var inputs = userSegments.SelectMany(s => s.Value.Select(d => new { userId = s.Key, dateSeg = d })).ToArray();
            // Crossing with the state keys repeats every pair once per key. With keys {Mirrored,
            // Modified} each pair gives two rows, one survives the Modified filter, and without a
            // Modified key the result is empty.
            var outputs =
                from i in inputs
                from state in ruledata.Keys
                let rules = from ur in userRuleSegs where ur.Key == i.userId from r in ur.Value.Value where r != null select r 
                let sortedRules = rules.OrderByDescending(r => (int)r.Type).ThenBy(r => r.RecordInsertDate)
                let rdd = util
                    .GetRelevantDaysDefinitionsFromData(rules.ToArray(), i.dateSeg)
                let dsr = util.GetRelevantDaySegmentsFromData(rdd, i.dateSeg)
                select new
                {
                    daySegmentRef = dsr,
                    userId = i.userId,
                    state = state
                };
            return outputs.Where(el => el.state == States.Modified).ToLookup(el => el.userId, el => TimeSegmentDefDiviser.Divide(this, el.daySegmentRef)).ToDictionary(g => g.Key, g => g.SelectMany(ts => ts).ToArray());
        }

        /// <summary>
        /// Unlike the divide variants, only one rule per pair is used: the highest Type, with ties
        /// going to the earliest inserted.
        /// </summary>
        public IDictionary<string, DaySegmentDef[]> EvaluateDefaultTimeSegments(IDictionary<string, DateSegmentRef[]> userSegments)
        {
            var util = new EBookingServerLightUtilities(this);
            var inputs = userSegments.SelectMany(s => s.Value.Select(d => new { userId = s.Key, dateSeg = d })).ToArray();
            var outputs =
                from input in inputs
                let rules = util.GetUserWHRules(States.Mirrored, input.dateSeg).Where(kv => kv.Key == input.userId).SelectMany(kv => kv.Value)
                let relevantRule = rules.OrderByDescending(r => (int)r.Type).ThenBy(r => r.RecordInsertDate).FirstOrDefault()
                let rdd = util
                    .GetRelevantDaysDefinitions(new WHRuleDef[] { relevantRule }, input.dateSeg)
                    .OrderByDescending(rdd1 => rdd1.Ordinal)
                let dsr = util.GetRelevantDaySegments(rdd.ToArray(), input.dateSeg)
                select new
                {
                    daySegmentRef = util.EvaluateDefaultTimeSegments(dsr.ToArray(), out var error),
                    userId = input.userId,
                    error = error
                };

            var ouf = outputs.ToLookup(el => el.userId, el => el.daySegmentRef);
            // Each user's default day segments for all their dates are concatenated into one
            // array, in input date order.
            return ouf.ToDictionary(el => el.Key, el => el.SelectMany(e => e).ToArray());
        }

        /// <summary>
        /// In-memory counterpart of EvaluateDefaultTimeSegments, which also takes just the single
        /// top-ranked non-null rule per user.
        /// </summary>
        public IDictionary<string, DaySegmentDef[]> EvaluateDefaultTimeSegmentsFromData(IDictionary<States, UserRulesGroup> ruledata, IDictionary<string, DateSegmentRef[]> userSegments)
        {
            var util = new EBookingServerLightUtilities(this);
            var userRuleSegs = ruledata.ToDictionary(kv => kv.Value.User.ToString(), kv => new KeyValuePair<States, IList<WHRuleDef>>(kv.Key, kv.Value.WhRules));
            var inputs = userSegments.SelectMany(s => s.Value.Select(d => new { userId = s.Key, dateSeg = d })).ToArray();
            var outputs =
                from input in inputs
                let state = userRuleSegs.Where(ur => ur.Key == input.userId).Select(ur => ur.Value.Key).FirstOrDefault()
                let rules = from ur in userRuleSegs where ur.Key == input.userId from r in ur.Value.Value where r != null select r 
                let relevantRule = rules.OrderByDescending(r => (int)r.Type).ThenBy(r => r.RecordInsertDate).FirstOrDefault()
                let rdd = util
                    .GetRelevantDaysDefinitionsFromData(new WHRuleDef[] { relevantRule }, input.dateSeg)
                    .OrderByDescending(rdd1 => rdd1.Ordinal)
                let dsr = util.GetRelevantDaySegmentsFromData(rdd, input.dateSeg)
                select new
                {
                    daySegmentRef = util.EvaluateDefaultTimeSegments(dsr.ToArray(), out var error),
                    userId = input.userId,
                    error = error,
                    state = state                   
                };

            var ouf = outputs.ToLookup(el => el.userId, el => el.daySegmentRef);
            return ouf.ToDictionary(el => el.Key, el => el.SelectMany(e => e).ToArray());
        }
        
    }

    /// <summary>
    /// Doprovazi migraci. Proto, kvuli z jeji konstrukce, aby sem vkladal pro migraci potrebne informace, ktere v ruznych etapach vznikaji.
    /// </summary>
    class MigrationActivity
    {
        public string Label { get; private set; }

        public int UnitTime { get; private set; }

        public string Note { get; private set; }

        public bool IsEvent { get; private set; }

        public AppointmentFace Color { get; private set; }

        /// <summary>
        /// Values are set only here; the private setters keep an instance fixed after construction.
        /// </summary>
        public MigrationActivity(string label, int unitTime, string note, bool isEvent, AppointmentFace color)
        {
            this.Label = label;
            this.UnitTime = unitTime;
            this.Note = note;
            this.IsEvent = isEvent;
            this.Color = color;
        }
    }

    /// <summary>
    /// Ties a date to its time segment definitions. Items keeps the sequence it is given, so a
    /// deferred query passed in is re-run on every enumeration.
    /// </summary>
    class MigrationTSGroup
    {
        public DateTime Date { get; private set; }

        public IEnumerable<TimeSegmentDef> Items { get; private set; }

        public MigrationTSGroup(DateTime date, IEnumerable<TimeSegmentDef> segments)
        {
            this.Date = date;
            this.Items = segments;
        }
    }
}
