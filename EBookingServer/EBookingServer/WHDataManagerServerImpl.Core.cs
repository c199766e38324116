using System;
using System.Collections.Generic;
using System.Linq;
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EbookingContract;

namespace EBookingServer
{
    /// <summary>
    /// Core of the working-hours manager: construction, constants and the calendar WH definitions (rules per user).
    /// </summary>
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        /// <summary>Days from today for which computed working hours are cached (half a year, see isGetWorkingHoursDateInCacheRange).</summary>
        private const int GETWORKINGHOURS_DATE_IN_CACHE_RANGE_DAYS = 6 * 31;

        /// <summary>Manifest key: default activities were loaded into the database.</summary>
        private const string WH_ACTIVITIES_INITIALIZED = "wh_activities_initialized";

        /// <summary>Manifest key: the old working hours (table working_hours) were migrated to the WH rules.</summary>
        private const string WH_MIGRATED = "wh_migrated";

        /// <summary>Manifest key: XML of the eServices rules the migration could not map to one activity.</summary>
        private const string WH_MIGRATION_ES_INVALID = "wh_migration_es_invalid";

        private readonly IWHDataManagerParent parent;
        private readonly G2WHDataManager g2parent;

        public WHDataManagerServerImpl(IWHDataManagerParent parent, G2WHDataManager g2parent)
        {
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));
            this.g2parent = g2parent ?? throw new ArgumentNullException(nameof(g2parent));
        }

        public CalendarWHDef GetCalendarWHDefinition(Guid calendarId)
        {
            var result = parent.Cache.GetCalendarWHDefinition(calendarId);
            if (result == null)
            {
                result = parent.GetCalendarWHDefinition(calendarId);
                parent.Cache.SetCalendarWHDefinition(calendarId, result);
            }
            return result;
        }

        public CalendarWHDef[] GetCalendarWHDefinitions(Guid[] calendarIds)
        {
            return (calendarIds ?? new Guid[0]).Select(GetCalendarWHDefinition).ToArray();
        }

        public CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid)
        {
            return GetCalendarWHDefinitions(parent.GetCalendarWHDefinitionIDsByUser(userid));
        }

        /// <summary>Loads the WH definitions of all calendars into the cache.</summary>
        public void PrepareCalendarsWHDefinitions()
        {
            foreach (var calendar in parent.GetCalendars(parent.LoginInfo.AisDbId))
            {
                GetCalendarWHDefinition(calendar.Id);
            }
        }

        /// <summary>
        /// The working-hours exceptions (holidays, absences) of the segments as appointments (source WhBlockedException), one per
        /// exception and day, with a stable id; used where blocked times are shown among appointments (printed plans).
        /// </summary>
        public Appointment[] GetWHBlockedFakeAppointments(DateSegmentRef[] dateSegments)
        {
            var result = new List<Appointment>();
            foreach (var dsr in dateSegments)
            {
                foreach (var exception in GetWHExceptionsByDsRef(dsr))
                {
                    var begin = exception.IsAllDay ? TimeSpan.Zero : exception.StartTime;
                    var end = exception.IsAllDay || exception.EndTime <= begin ? new TimeSpan(23, 59, 0) : exception.EndTime;
                    result.Add(new Appointment
                    {
                        Id = GenerateAppID(exception.Id, dsr.CalendarId, dsr.Date),
                        CalendarId = dsr.CalendarId,
                        Date = dsr.Date.Date,
                        BeginTime = begin,
                        EndTime = end,
                        Duration = (int)(end - begin).TotalMinutes,
                        Label = exception.Note ?? string.Empty,
                        Activity = string.Empty,
                        Color = exception.Color,
                        MaxPatientNum = 0,
                        Patients = new List<Patient>(),
                        Canceled = false,
                        Source = AppointmentSource.WhBlockedException,
                        PresenceState = PresenceState.Unknown,
                    });
                }
            }
            return result.ToArray();
        }

        public void AddCalendarToUserCalendars(string userid, Guid calenid)
        {
            parent.AddCalendarToUserCalendars(userid, calenid);
        }

        public WHRuleDef CreateWHRule(Guid calenidarID, string userID, DateTime startDate, WHRuleType type)
        {
            // a user gets rules only in calendars assigned to him
            if (!parent.GetCalendarWHDefinitionIDsByUser(userID).Contains(calenidarID))
            {
                parent.AddCalendarToUserCalendars(userID, calenidarID);
            }
            return parent.CreateWHRule(calenidarID, userID, startDate, type);
        }

        public ValidationResponse DeleteWHRule(Guid ruleid)
        {
            var result = new ValidationResponse(true);
            var rule = parent.GetWHRule(ruleid);
            if (rule == null)
            {
                result.AddError(new ValidationError(ValidationErrorType.RULE_NOT_EXISTS, "Pravidlo, které se chystáte smazat, již neexistuje."));
            }
            else
            {
                parent.DeleteWHRule(ruleid);
            }
            return result;
        }

        /// <summary>
        /// Replaces the day definitions of rule <paramref name="whRuleToId"/> by copies of those of rule <paramref name="whRuleFromId"/>,
        /// validated and saved like any rule change.
        /// </summary>
        public ValidationResponse CopyRuleDefinitionToAnotherRule(CalendarWHDef originalCalendarDef, Guid whRuleFromId, Guid whRuleToId, User[] users)
        {
            var ruleFrom = parent.GetWHRule(whRuleFromId);
            var ruleTo = parent.GetWHRule(whRuleToId);
            if (ruleFrom == null || ruleTo == null)
            {
                var result = new ValidationResponse(true);
                result.AddError(new ValidationError(ValidationErrorType.RULE_NOT_EXISTS, "Pravidlo, které se chystáte editovat, již neexistuje."));
                return result;
            }

            var newRule = ruleTo.CloneUsingDataContractSerializer();
            // stored as new day definitions, segments and activity groups of the target rule (the source keeps its own)
            newRule.DaysDefinitions = ruleFrom.DaysDefinitions.Select(dd => dd.Copy(true)).ToArray();

            return SetWHRule(originalCalendarDef, newRule, users);
        }
    }
}
