/*
 * Wraps a visual calendar appointment so embedded forms can read its date, time, calendar and
 * patients. Forms also drive its UI edit cycle of start edit, rearrange, save and cancel, and each
 * call passes straight to the wrapped object. Rule, user and activity values come from the
 * working-hours segment that holds the appointment. When it sits in no working time, or that
 * segment is not a working-hours segment, they fall back to empty values.
 */
using System;
using System.Collections.Generic;
using cz.valvivex.com.EBooking;
using EBooking.EmbededFormsModels;
using CalendarCntl;
using CalendarCntl.Contract;

namespace EBooking.FormsEmbeded
{
	public class VisualAppointmentStub : IVisualAppointmentStub, IAppEmbededVisualAppointment
	{
		private VisualAppointment vApp;

		public VisualAppointmentStub(VisualAppointment vApp)
		{
			this.vApp = vApp;
		}

		#region IAppEmbededVisualAppointment Members

		public TimeSpan BeginTime => this.vApp.BeginTime;

		public Guid? CalendarId => this.vApp.CalendarId;

		public DateTime Date => this.vApp.Date;

		public Guid[] GlobalActivitiesIDs
		{
			get
			{
				// Starts as an empty array rather than null, so callers can enumerate the result
				// without a null check.
				Guid[] res = new Guid[0];
				if (this.vApp.VisualWorkingTime != null)
				{
					var timeSeg = this.vApp.VisualWorkingTime.TimeSegment as IWorkingHoursSegment;
					if (timeSeg != null)
					{
						res = timeSeg.GlobalActivitiesIDs;
					}
				}
				return res;
			}
		}

		public Guid Id { get => this.vApp.Id; set => this.vApp.Id = value; }

		/// <summary>
		/// This is true whenever any working time is attached, whatever its segment type. It can
		/// therefore be true while RuleID is still Guid.Empty and UserID is still empty.
		/// </summary>
		public bool IsAppInTimeSegment => this.vApp.VisualWorkingTime != null;

		public bool IsUIActive => this.vApp.IsUIActive;

		public IList<IPatient> Patients => this.vApp.Patients;

		public Guid RuleID
		{
			get
			{
				Guid res = Guid.Empty;
				if (this.vApp.VisualWorkingTime != null)
				{
					var timeSeg = this.vApp.VisualWorkingTime.TimeSegment as IWorkingHoursSegment;
					if (timeSeg != null)
					{
						res = timeSeg.RuleID;
					}
				}
				return res;
			}
		}

		public string UserID
		{
			get
			{
				string res = string.Empty;
				if (this.vApp.VisualWorkingTime != null)
				{
					var timeSeg = this.vApp.VisualWorkingTime.TimeSegment as IWorkingHoursSegment;
					if (timeSeg != null)
					{
						res = timeSeg.UserID;
					}
				}
				return res;
			}
		}

		public void UICancel()
		{
			this.vApp.UICancel();
		}

		public bool UIReArrange(AppointmentCli app)
		{
			return this.vApp.UIReArrange(app);
		}

		public void UISaved()
		{
			this.vApp.UISaved(null);
		}

		public void UIStartEdit()
		{
			this.vApp.UIStartEdit();
		}

		#endregion IAppEmbededVisualAppointment Members
	}
}
