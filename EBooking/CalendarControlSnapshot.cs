/*
 * Captures a fixed copy of the calendar control's view settings and selected calendars so that two
 * states can be compared by value. The constructor reads every value from the parent once. Equals
 * checks all fourteen fields, with calendars compared in order. GetHashCode uses a subset of those
 * fields, so equal snapshots still produce equal hashes.
 */
namespace EBooking
{
	using CalendarCntl.Contract;
	using cz.valvivex.com.EBooking;
	using System;
	using System.Linq;

	public class CalendarControlSnapshot
	{
		public readonly Double AnimationScrollTime;
		public readonly OrientationSwitchItemType CalendarControlOrientation;
		public readonly Nullable<Int32> CellsPerHour;
		public readonly DisplayRangeTypeEx DisplayRangeEx;
		public readonly Nullable<Boolean> DontViewAppInCalendarCenter;
		public readonly Nullable<Boolean> DontViewCurrentTime;
		public readonly Boolean EventIcons;
		public readonly Boolean GroupByCalen;
		public readonly Nullable<Boolean> HighLightingEnabled;
		public readonly Calendar[] SelCalens;
		public readonly Nullable<Int32> StyleTextSize;
		public readonly Nullable<Int32> ViewHourMax;
		public readonly Nullable<Int32> ViewHourMin;
		public readonly Nullable<TimeSpan> ViewTopTime;

		public CalendarControlSnapshot(ICalendarControlSnapshot parent)
		{
			this.DisplayRangeEx = parent.DisplayRangeEx;
			this.GroupByCalen = parent.GroupByCalen;
			this.CalendarControlOrientation = parent.CalendarControlOrientation;
			// The calendars are copied into a new array, so the snapshot does not share the
			// parent's array and later changes to that array leave it untouched.
			var c = parent.SelCalens;
			this.SelCalens = new Calendar[c.Length];
			c.CopyTo(this.SelCalens, 0);
			this.CellsPerHour = parent.CellsPerHour;
			this.ViewHourMax = parent.ViewHourMax;
			this.ViewHourMin = parent.ViewHourMin;
			this.DontViewAppInCalendarCenter = parent.DontViewAppInCalendarCenter;
			this.DontViewCurrentTime = parent.DontViewCurrentTime;
			this.ViewTopTime = parent.ViewTopTime;
			this.AnimationScrollTime = parent.AnimationScrollTime;
			this.StyleTextSize = parent.StyleTextSize;
			this.HighLightingEnabled = parent.HighLightingEnabled;
			this.EventIcons = parent.EventIcons;
		}

		/// <summary>
		/// Returns false for null or for any other type. Each test runs only while every earlier
		/// one matched, so the first difference decides the result.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			var snapshot = obj as CalendarControlSnapshot;

			Boolean ret = snapshot != null;
			if (ret) ret = this.DisplayRangeEx.Equals(snapshot.DisplayRangeEx);
			if (ret) ret = this.GroupByCalen.Equals(snapshot.GroupByCalen);
			if (ret) ret = this.CalendarControlOrientation.Equals(snapshot.CalendarControlOrientation);
			// Nullable Equals treats two nulls as equal and treats null compared with a value as
			// unequal.
			if (ret) ret = this.CellsPerHour.Equals(snapshot.CellsPerHour);
			if (ret) ret = this.ViewHourMin.Equals(snapshot.ViewHourMin);
			if (ret) ret = this.ViewHourMax.Equals(snapshot.ViewHourMax);
			if (ret) ret = this.DontViewAppInCalendarCenter.Equals(snapshot.DontViewAppInCalendarCenter);
			if (ret) ret = this.DontViewCurrentTime.Equals(snapshot.DontViewCurrentTime);
			if (ret) ret = this.ViewTopTime.Equals(snapshot.ViewTopTime);
			if (ret) ret = this.AnimationScrollTime.Equals(snapshot.AnimationScrollTime);
			if (ret) ret = this.StyleTextSize.Equals(snapshot.StyleTextSize);
			if (ret) ret = this.EventIcons.Equals(snapshot.EventIcons);
			// The lengths are checked before the loop so that indexing snapshot.SelCalens cannot
			// run past its end. The order matters: [A,B] and [B,A] are unequal.
			if (ret) ret = this.SelCalens.Length.Equals(snapshot.SelCalens.Length);
			if (ret) for (var i = 0; i < this.SelCalens.Length; i++)
			{
				if (!this.SelCalens[i].Equals(snapshot.SelCalens[i]))
				{
					ret = false;
					break;
				}
			}
			if (ret) ret = this.HighLightingEnabled.Equals(snapshot.HighLightingEnabled);

			return ret;
		}

		/// <summary>
		/// Sums the hashes of display range, grouping, orientation and each calendar. Overflow
		/// wraps in the default unchecked context. Because a sum ignores order, [A,B] and [B,A]
		/// hash alike, which is allowed for unequal objects.
		/// </summary>
		public override Int32 GetHashCode()
		{
			var ret = this.DisplayRangeEx.GetHashCode() + this.GroupByCalen.GetHashCode() + this.CalendarControlOrientation.GetHashCode();
			for (int i = 0; i < this.SelCalens.Length; i++)
			{
				ret += this.SelCalens[i].GetHashCode();
			}
			return ret;
		}

		public override String ToString()
		{
			// Prints only the range, grouping and orientation, followed by the calendars joined
			// with commas.
			return $"$CalendarControlSnapshot|{this.DisplayRangeEx}|{this.GroupByCalen}|{this.CalendarControlOrientation}|{String.Join<object>(",", this.SelCalens)}";
		}
	}
}
