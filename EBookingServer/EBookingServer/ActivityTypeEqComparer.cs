/*
 * Activity types count as equal when label and duration match, and the hash of label plus duration
 * text agrees with that.
 */
using System.Collections.Generic;
using cz.valvivex.com.EBooking;

namespace EBookingServer
{
	public class ActivityTypeEqComparer : IEqualityComparer<ActivityType>
	{
		public bool Equals(ActivityType x, ActivityType y)
		{
			return (x.Label  == y.Label) && (x.Duration == y.Duration);
		}

		public int GetHashCode(ActivityType obj)
		{
			return (obj.Label + obj.Duration.ToString()).GetHashCode();
		}
	}


}
