/*
 * Extends a day segment definition so it can carry several activity groups, starting with only the
 * primary group given to the constructor. The activities of all groups are merged and deduplicated
 * with GlobalActivityDefIDComparer. That merged set feeds both a comma-joined label and the
 * working-hours info of the single time segment built by ConvertToTimeSegments. A separate
 * comparer orders wrappers by start time.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EBookingServer
{
	public class DaySegmentDefWrapper : DaySegmentDef
	{
		/// <summary>
		/// Passes the definition's fields to the other constructor, so the wrapper's list starts
		/// with just dd.PrimaryActivityGroup.
		/// </summary>
		public DaySegmentDefWrapper(cz.valvivex.com.EBooking.DaySegmentDef dd)
			 : this(dd.ID, dd.StartTime, dd.EndTime, dd.PrimaryActivityGroup, dd.Type, dd.Color)
		{
		}

		public DaySegmentDefWrapper(Guid id, TimeSpan startTime, TimeSpan endTime, cz.valvivex.com.EBooking.ActivityGroup userActivityGroup, TimeSegmentType type, AppointmentFace color)
			 : base(id, startTime, endTime, userActivityGroup, type, color)
		{
			this.ActivityGroups = new List<ActivityGroup>() { userActivityGroup };
		}

		[Obsolete("V tomto wrapperi sa pouziva pole UserActivityGroups")]
		public cz.valvivex.com.EBooking.ActivityGroup UserActivityGroup { get; set; }

		public List<ActivityGroup> ActivityGroups { get; set; }

		public GlobalActivityDef[] DaySegmentActivities
		{
			get
			{
				// Recomputed on each read; Distinct keeps first occurrences, so the order follows
				// the group order, then the activity order within each group.
				return ActivityGroups.SelectMany(uag => uag.Activities).Distinct(new GlobalActivityDefIDComparer()).ToArray();
			}
		}

		/// <summary>
		/// The day segment as the working-hours time segment of the rule's user on the date and calendar of <paramref name="seg"/>.
		/// </summary>
		public static IEnumerable<TimeSegment> ConvertToTimeSegments(DaySegmentDefWrapper dsd, Guid ruleId, DateSegmentRef seg, string userId)
		{
			var whInfo = new TimeSegmentWHInfo
			{
				RuleID = ruleId,
				UserID = userId,
				Activities = dsd.DaySegmentActivities.Select(a => new ActivityInfo { ActivityID = a.ID, Duration = a.RecommendedDuration, IsNoPatEvent = a.IsNoPatEvent }).ToArray(),
			};
			// seg.Date.Date drops any time of day, and a new Guid is made on every call, so
			// repeated calls yield distinct segment IDs.
			var ts = new TimeSegment(Guid.NewGuid(), seg.CalendarId, seg.Date.Date, dsd.StartTime, dsd.EndTime, dsd.UserActivitiesLabel, whInfo)
			{
				Type = dsd.Type,
				Color = (TimeSegmentFace)dsd.Color,
			};
			return new[] { ts };
		}

		public string UserActivitiesLabel
		{
			get
			{
				var ret = String.Empty;
				var daySegmentActivities = DaySegmentActivities;
				// Returns an empty string when there are no activities; labels A and B give "A,
				// B".
				if (daySegmentActivities != null && daySegmentActivities.Count() > 0)
				{
					ret = string.Join(", ", daySegmentActivities.Select(ua => ua.Label).ToArray());
				}
				return ret;
			}
		}
	}

	public class DaySegmentDefWrapperComparer : IComparer<DaySegmentDefWrapper>
	{

		public int Compare(DaySegmentDefWrapper x, DaySegmentDefWrapper y)
		{
			return x.StartTime.CompareTo(y.StartTime);
		}
	}
}
