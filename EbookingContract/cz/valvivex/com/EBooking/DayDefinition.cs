/*
 * Describes one day type of a schedule as a set of DaySegmentDef items and derives the day's
 * overall span from them. Copy rebuilds the definition with copied segments. The two comparers let
 * collections treat definitions as equal either by day type or by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DayDefinition
    {
        public DayDefinition()
        {
        }

        public DayDefinition(Guid guid, DayOfWeekInIdentifier dayOfWeek, DaySegmentDef[] daySegmentDef)
        {
            ID = guid;
            DayOfWeek = dayOfWeek;
            DaySegments = daySegmentDef;
        }

        /// <summary>
        /// Creates a definition with Guid.Empty as its id and an empty, non-null segment array.
        /// </summary>
        public DayDefinition(DayOfWeekInIdentifier dayOfWeekInIdentifier)
        {
            ID = Guid.Empty;
            DayOfWeek = dayOfWeekInIdentifier;
            DaySegments = new DaySegmentDef[] { };
        }

        [DataMember]
        public DayOfWeekInIdentifier DayOfWeek { get; set; }

        /// <summary>Start of the first day segment (zero without segments).</summary>
        public TimeSpan DaySegmentStartTime => DaySegments != null && DaySegments.Length > 0 ? DaySegments.Min(ds => ds.StartTime) : TimeSpan.Zero;

        /// <summary>End of the last day segment (zero without segments).</summary>
        public TimeSpan DaySegmentEndTime => DaySegments != null && DaySegments.Length > 0 ? DaySegments.Max(ds => ds.EndTime) : TimeSpan.Zero;

        [DataMember]
        public DaySegmentDef[] DaySegments { get; set; }

        [DataMember]
        public Guid ID { get; set; }

        public static string[] GetTableDescription()
        {
            return new string[] { "id", "rule_id", "day_type" };
        }

        public DayDefinition Copy(bool emptyGuid)
        {
            // DaySegments must not be null here. Each segment is copied through DaySegmentDef.Copy
            // with the same emptyGuid choice passed down.
            var daysegments = DaySegments.Select(ds => ds.Copy(emptyGuid)).ToArray();

            return new DayDefinition(emptyGuid ? Guid.Empty : ID, DayOfWeek, daysegments);
        }
    }

    public class DayDefinitionDayTypeComparer : IEqualityComparer<DayDefinition>
    {
        public bool Equals(DayDefinition x, DayDefinition y)
        {
            // Only the day type counts. Distinct with this comparer keeps one definition per
            // DayOfWeek value; for example, two PONDELI entries with different segments collapse
            // into the first one.
            return x.DayOfWeek == y.DayOfWeek;
        }

        public int GetHashCode(DayDefinition obj)
        {
            return obj.DayOfWeek.GetHashCode();
        }
    }

    public class DayDefinitionIDComparer : IEqualityComparer<DayDefinition>
    {
        public bool Equals(DayDefinition x, DayDefinition y)
        {
            // Matches by ID alone, ignoring day type and segments.
            return x.ID == y.ID;
        }

        public int GetHashCode(DayDefinition obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}
