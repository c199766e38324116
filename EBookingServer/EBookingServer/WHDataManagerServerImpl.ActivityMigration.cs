/*
 * Turns older per-calendar activity types and time segments into global activity definitions and
 * saves them. For calendars, it gathers each calendar's activity types that no current global
 * activity already matches by label and duration. It then creates and saves one global definition
 * per distinct type and maps each calendar id to the new definitions for its types. For time
 * segments, it collapses them into distinct migration entries. For each entry it saves an ES
 * activity first, then a global activity that references it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using cz.valvivex.com.EBooking;
using EBooking.EServices;

namespace EBookingServer
{
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager
    {
        private Dictionary<Guid, GlobalActivityDef[]> MigrateActivitiesFromCals(GlobalActivityDef[] currentGlobalActivities)
        {
            var charts = parent.GetCalendars(parent.LoginInfo.AisDbId);
            // This query is lazy, so GetActivityTypes runs again for every calendar each time the
            // query is enumerated: once here for the distinct set, once when building the result.
            var activityChartMapping = charts.Select(cal =>
                new KeyValuePair<Guid, ActivityType[]>(cal.Id,
                    parent.GetActivityTypes(cal.Id, false).Where(
                        a => currentGlobalActivities.FirstOrDefault(
                            currentAct => currentAct.Label == a.Label && currentAct.RecommendedDuration == a.Duration) == null
                        ).ToArray())
            );
            // Types shared by several calendars are merged by ActivityTypeEqComparer, so each gets
            // one global definition.
            var actsToMigrate =
                activityChartMapping.SelectMany(kv => kv.Value).Distinct(new ActivityTypeEqComparer()).ToArray();

            var globalActivities = actsToMigrate.Select(act =>
            {
                // A color whose integer value is -1 becomes White; any other color is copied
                // unchanged.
                var def = new GlobalActivityDef
                          {
                              ID = Guid.NewGuid(),
                              Label = act.Label,
                              RecommendedDuration = act.Duration,
                              State = ActivityState.ENABLED,
                              Color = (int)act.Color == -1 ? AppointmentFace.White : act.Color,
                          };
                // ToArray forces this save to run once per distinct type before the mapping below
                // looks them up.
                parent.SetGlobalActivity(def);
                return def;
            }).ToArray();

            return activityChartMapping.Select(kv =>
            {
                // Each calendar's types are matched to new definitions by label and duration;
                // types with no match are dropped.
                var acts = kv.Value.Select(activity => globalActivities.FirstOrDefault(ga => ga.Label == activity.Label && ga.RecommendedDuration == activity.Duration))
                    .Where(ga => ga != null).ToArray();
                return new KeyValuePair<Guid, GlobalActivityDef[]>(kv.Key, acts);
            }).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        private GlobalActivityDef[] MigrateActivitiesFromTSs(TimeSegmentDef[] timeSegmentsToMigrate)
        {
            var resultDefs = new Queue<GlobalActivityDef>();
            // Web segments are flagged as ES, and the comparer removes duplicate entries before
            // anything is saved.
            foreach (var timeSegment in timeSegmentsToMigrate.Select(ts => new MigrationActivity(ts.Label, ts.UnitTime, ts.Note, ts.Type == TimeSegmentType.Web, (AppointmentFace)ts.Color)).Distinct(new MigrationActivityComparer()))
            {
                // Only web segments get an enabled ES activity with a label; the others get a
                // disabled one with an empty label.
                var esAct = new EsActivityDef
                {
                    ID = Guid.NewGuid(),
                    IsEnabled = timeSegment.IsEs,
                    Label = timeSegment.IsEs ? timeSegment.Label : string.Empty
                };
                SetEsActivity(esAct);

                var label = timeSegment.Label;
                if (string.IsNullOrEmpty(label))
                {
                    // Empty or null labels are replaced by one GetActivityLabel builds from the
                    // label and unit time.
                    label = GetActivityLabel(timeSegment.Label, timeSegment.UnitTime);
                }

                var actDef = new GlobalActivityDef
                {
                    ID = Guid.NewGuid(),
                    EsActivity = esAct,
                    Label = label,
                    RecommendedDuration = timeSegment.UnitTime,
                    Color = timeSegment.Color
                };
                // Saved after its ES activity, which it references.
                SetGlobalActivity(actDef);

                resultDefs.Enqueue(actDef);
            }

            return resultDefs.ToArray();
        }
    }
}
