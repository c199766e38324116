/*
 * Maps a row of ebooking.appointments for Dapper.Contrib and converts it to and from the contract
 * types. The constructor from IAppointment stores the begin and end times as TimeSpan text,
 * derives Label from the first patient when there is one, and copies each patient.
 * AppointmentBuilder turns a row back into an Appointment. Equals compares a row with a contract
 * Appointment field by field.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Linq;
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.appointments")]
	public class AppointmentDB
	{
		public IList<XmlElement> EsAppointments;
		public static string TableName = "ebooking.appointments";
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(Appointment).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(Appointment).ToString(), "0");
		private static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(Appointment).Name.ToLowerInvariant() + "Data", "Protokoluje rozhranni " + typeof(Appointment).ToString() + " Data", "1");
		public string Activity { get; set; }
		/// <summary>
		/// [Computed] makes Dapper.Contrib leave AuthorUserID out of inserts and updates;
		/// PresenceState carries the same attribute.
		/// </summary>
		[Computed]
		public int AuthorUserID { get; set; }
		private string beginTime;
		/// <summary>
		/// BeginTime and EndTime hold TimeSpan text such as "08:30:00", which AppointmentBuilder
		/// parses back with TimeSpan.Parse.
		/// </summary>
		public string BeginTime
		{
			get { return beginTime; }
			set
			{
				beginTime = value;
			}
		}
		public Guid CalendarId { get; set; }
		public bool Canceled { get; set; }
		public AppointmentFace Color { get; set; }
		public DateTime Date { get; set; }
		public int Duration { get; set; }
		public string EndTime { get; set; }
		public bool FreeAppointment { get; set; }

		[Key]
		public Guid Id { get; set; }

		private string label;
		public string Label
		{
			get { return label; }
			set
			{
				label = value;
			}
		}

		public int MaxPatientNum { get; set; }
		public string Note { get; set; }

		private IList<IPatient> patients;
		/// <summary>
		/// Returns a new array copied from the private list, so changes to the result do not reach
		/// the row. Both constructors set the list.
		/// </summary>
		public IList<IPatient> Patients
		{
			get
			{
				IPatient[] res = new IPatient[patients.Count];
				for (int idx = 0; idx < patients.Count; idx++)
				{
					res[idx] = patients[idx];
				}
				return res;
			}
		}

		public bool PreAppointment { get; set; }
		public bool ClickDocNotifyOff { get; set; }
		[Computed]
		public PresenceState PresenceState { get; set; }
		public DateTime PresenceStateDate { get; internal set; }

		public Guid? PrimaryAppointment { get; set; }
		public bool PrivateEvent { get; set; }
		public AppointmentSource Source { get; set; }
		public bool WebSynchronized
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

		public AppointmentDB()
		{
			patients = new List<IPatient>();
			MaxPatientNum = 1;
		}

		public AppointmentDB(IAppointment app)
		{
			Id = app.Id;
			CalendarId = app.CalendarId;
			Date = app.Date;
			BeginTime = app.BeginTime.ToString();
			EndTime = app.EndTime.ToString();

			if (app.Patients != null && app.Patients.Count > 0)
			{

				// With patients, the label is the first patient's trimmed Name and Rc joined by a
				// space, e.g. "A" and "B" give "A B". Without patients, app.Label is kept.
				Label = string.Format("{0} {1}", app.Patients.First().Name.Trim(), app.Patients.First().Rc.Trim());
			}
			else
			{
				Label = app.Label;
			}
			Activity = app.Activity;
			// Color and Source are converted between enum types by name, so each value's name must
			// exist in the target enum or Enum.Parse throws.
			Color = (AppointmentFace)System.Enum.Parse(typeof(AppointmentFace), app.Color.ToString());
			Note = app.Note;
			FreeAppointment = app.FreeAppointment;
			Source = (AppointmentSource)System.Enum.Parse(typeof(AppointmentSource),app.Source.ToString());
			MaxPatientNum = app.MaxPatientNum;
			PreAppointment = app.PreAppointment;
			ClickDocNotifyOff = app.ClickDocNotifyOff;
			PrivateEvent = app.PrivateEvent;
			WebSynchronized = app.WebSynchronized;
			Duration = app.Duration;
			PresenceState = app.PresenceState;
			PresenceStateDate = app.PresenceStateDate;

			// Each patient is wrapped in a new Patient built from it, so the row holds its own
			// list.
			patients = new List<IPatient>();
			if (app.Patients != null && app.Patients.Count > 0)
			{
				foreach (var pat in app.Patients)
				{
					patients.Add(new Patient(pat));
				}
			}
		}

		public static string[] GetTableDescription()
		{
			// Column names of the table, spelled differently from the property names, e.g.
			// begin_time for BeginTime.
			return new[] { "id", "calendar_id", "date", "begin_time", "end_time", "label", "activity", "color", "note",
			"free_appointment", "source", "max_patient_num", "private_event", "pre_appointment", "web_synchronized",
			"primary_appointment", "duration", "canceled" , "clickdoc_notify_off"};
		}

		/// <summary>
		/// Compares with a contract Appointment, not with another AppointmentDB; null or any other
		/// object is unequal. Times are compared as text against the appointment's
		/// TimeSpan.ToString(), and Color by its name. Patients and PresenceStateDate take no part.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == default(object)) { return false; }
			Appointment a = obj as Appointment;
			if (a == null) { return false; }

			if (Activity != a.Activity) { return false; }
			if (BeginTime != a.BeginTime.ToString()) { return false; }
			if (CalendarId != a.CalendarId) { return false; }
			if (Canceled != a.Canceled) { return false; }
			if (Color.ToString() != a.Color.ToString()) { return false; }
			if (Date != a.Date) { return false; }
			if (Duration != a.Duration) { return false; }
			if (EndTime != a.EndTime.ToString()) { return false; }
			if (FreeAppointment != a.FreeAppointment) { return false; }
			if (Id != a.Id) { return false; }
			if (Label != a.Label) { return false; }
			if (MaxPatientNum != a.MaxPatientNum) { return false; }
			if (Note != a.Note) { return false; }
			if (PreAppointment != a.PreAppointment) { return false; }
			if (ClickDocNotifyOff != a.ClickDocNotifyOff) { return false; }
			if (PrimaryAppointment != a.PrimaryAppointment) { return false; }
			if (PrivateEvent != a.PrivateEvent) { return false; }
			if (Source != a.Source) { return false; }
			if (WebSynchronized != a.WebSynchronized) { return false; }
			if (PresenceState != a.PresenceState) { return false; }

			return true;
		}

		public override string ToString()
		{
			return String.Format("{0}|{1}|{2}|{3}|{4}|{5}", this.Id, this.Canceled, this.CalendarId, this.Date, this.BeginTime, this.Label);
		}
	}
}
