/*
 * Bundles one request to the calendar control: the dates to refresh, a cursor, an optional date,
 * an appointment and an extension kind. It also holds a CalendarControlSnapshot frozen from the
 * parent when the command is built. The display settings exposed as properties are not frozen:
 * each read goes back to the parent, so they can differ from the snapshot's fields if the parent
 * changes after construction.
 */
namespace EBooking
{
	using CalendarCntl.Contract;
	using cz.valvivex.com.EBooking;
	using System;
	using System.Collections.Generic;

	public class CalendarControlCommand
	{
		public readonly CalendarControlCommandExtension ExtensionType;
		public readonly IAppointment Appointment;
		public readonly CalendarControlSnapshot CalendarControlSnapshot;
		public readonly IDateTimeSegmentRef Cursor;
		public readonly Nullable<DateTime> Date;
		public readonly IEnumerable<DateSegmentRef> RefreshCalenControlDates;

		private readonly ICalendarControlCommandParent parent;

		/// <summary>
		/// The extension kind defaults to None when the caller omits it.
		/// </summary>
		public CalendarControlCommand(ICalendarControlCommandParent parent, IEnumerable<DateSegmentRef> refreshCalenControlDates, IDateTimeSegmentRef cursor, Nullable<DateTime> date, IAppointment iapp
			, CalendarControlCommandExtension extensionType = CalendarControlCommandExtension.None
			)
		{
			this.parent = parent;
			// The snapshot is taken once here, so it keeps the parent's view state as of
			// construction.
			this.CalendarControlSnapshot = new CalendarControlSnapshot(parent);
			this.RefreshCalenControlDates = refreshCalenControlDates;
			this.Cursor = cursor;
			this.Date = date;
			this.Appointment = iapp;
			this.ExtensionType = extensionType;
		}

		/// <summary>
		/// This and the following properties delegate to the parent on every read instead of using
		/// the snapshot.
		/// </summary>
		public System.Double AnimationDropTime => this.parent.AnimationDropTime;

		public System.Double AnimationScrollTime => this.parent.AnimationScrollTime;

		public Nullable<System.Int32> CellsPerHour => this.parent.CellsPerHour;

		public Nullable<System.Boolean> DontViewAppInCalendarCenter => this.parent.DontViewAppInCalendarCenter;

		public Nullable<System.Boolean> DontViewCurrentTime => this.parent.DontViewCurrentTime;

		public Nullable<System.Int32> HoursPerView => this.parent.HoursPerView;

		public Nullable<System.Boolean> Overlap => this.parent.Overlap;

		public Nullable<System.Int32> StyleTextSize => this.parent.StyleTextSize;

		public Nullable<System.Int32> ViewHourMax => this.parent.ViewHourMax;

		public Nullable<System.Int32> ViewHourMin => this.parent.ViewHourMin;

		public Nullable<System.TimeSpan> ViewTopTime => this.parent.ViewTopTime;

		public Nullable<System.Boolean> WorkingTimeOnly => this.parent.WorkingTimeOnly;

		public override System.String ToString()
		{
			return $"$CalendarControlCommand|{this.CalendarControlSnapshot}|{this.RefreshCalenControlDates}|{this.Cursor}|{this.Date}|{this.Appointment}";
		}
	}
}
