/*
 * Holds activity data used during migration. Its equality comparer ignores Note and Color. A
 * separate comparer sorts time segment definitions by day type, then start date, then repetition
 * in descending order.
 */
using cz.valvivex.com.EBooking;
using System.Collections.Generic;

namespace EBookingServer
{
	public class MigrationActivity
	{
		#region prop

		public string Label { get; set; }

		public bool IsEs { get; set; }

		public int UnitTime { get; set; }

		public string Note { get; set; }

		public AppointmentFace Color { get; set; }

		#endregion prop

		#region public

		public MigrationActivity(string label, int unittime, string note, bool ises, AppointmentFace color)
		{
			Label = label;
			UnitTime = unittime;
			Note = note;
			IsEs = ises;
			Color = color;
		}

		#endregion public
	}

	public class MigrationActivityComparer : IEqualityComparer<MigrationActivity>
	{
		public bool Equals(MigrationActivity x, MigrationActivity y)
		{
			return (x.UnitTime == y.UnitTime) && (x.Label == y.Label) && (x.IsEs == y.IsEs);
		}

		public int GetHashCode(MigrationActivity obj)
		{
			// Hashes the same three fields that Equals compares, so equal activities always hash
			// alike.
			return (obj.Label + obj.IsEs.ToString() + obj.UnitTime.ToString()).GetHashCode();
		}
	}

	internal class MigrationTimeSegmentDefComparer : IComparer<TimeSegmentDef>
	{
		public int Compare(TimeSegmentDef x, TimeSegmentDef y)
		{
			if (x.DayType == y.DayType)
			{
				if (x.StartDate == y.StartDate)
				{
					if (x.Repetition == y.Repetition)
					{
						return 0;
					}
					else
					{
						// The comparison is negated so that, for equal day type and start date,
						// the larger Repetition sorts first.
						return -1 * x.Repetition.CompareTo(y.Repetition);
					}
				}
				else
				{
					return x.StartDate.CompareTo(y.StartDate);
				}
			}
			else
			{
				return x.DayType.CompareTo(y.DayType);
			}
		}
	}
}
