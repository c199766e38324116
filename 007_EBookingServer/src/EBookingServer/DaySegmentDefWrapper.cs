using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EBookingServer
{
	public class DaySegmentDefWrapper : DaySegmentDef
	{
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
				return ActivityGroups.SelectMany(uag => uag.Activities).Distinct(new GlobalActivityDefIDComparer()).ToArray();
			}
		}

		public string UserActivitiesLabel
		{
			get
			{
				var ret = String.Empty;
				var daySegmentActivities = DaySegmentActivities;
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
