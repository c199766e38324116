/*
 * Activity type record exchanged as a data contract and stored as a row. Its row layout is shared
 * by the object[] constructor, GetTableDescription and CreateDbRecord, which all use the same
 * ten-column order. CrearteChangeRec records previous values for change tracking, and
 * GetDefaultActivity supplies a starter activity.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CalendarCntl.Contract;

namespace cz.valvivex.com.EBooking
{
	[DataContract(Namespace = "http://cz.valvivex.com/")]
	public class ActivityType : IActivityType
	{
		/// <summary>
		/// The other constructors chain here, so these defaults hold for any field they leave
		/// unset.
		/// </summary>
		public ActivityType()
		{
			MaxPatientNum = 1;
			Canceled = false;
			PrivateEvent = false;
		}
		/// <summary>
		/// Canceled is not copied and stays false.
		/// </summary>
		public ActivityType(IActivityType act) : this()
		{
			Id = act.Id;
			CalendarId = act.CalendarId;
			Label = act.Label;
			Duration = act.Duration;
			Color = act.Color;
			Note = act.Note;
			EnableFreeAppointment = act.EnableFreeAppointment;
			MaxPatientNum = act.MaxPatientNum;
			PrivateEvent = act.PrivateEvent;
			IsFavourite = act.IsFavourite;
		}
		/// <summary>
		/// rec[0..9] follow GetTableDescription. Color is parsed from the enum name, and cells 6 to
		/// 9 are cast directly, so they must already hold a bool or int. IsFavourite has no column
		/// and stays false.
		/// </summary>
		public ActivityType(object[] rec) : this()
		{
			Id = System.Guid.Parse(rec[0].ToString());
			CalendarId = System.Guid.Parse(rec[1].ToString());
			Label = rec[2].ToString();
			Duration = int.Parse(rec[3].ToString());
			Color = ((AppointmentFace)(Enum.Parse(typeof(AppointmentFace), rec[4].ToString())));
			Note = rec[5].ToString();
			EnableFreeAppointment = ((bool)(rec[6]));
			MaxPatientNum = ((int)(rec[7]));
			PrivateEvent = ((bool)(rec[8]));
			Canceled = ((bool)(rec[9]));
		}
		[DataMember]
		public System.Guid CalendarId { get; set; }
		[DataMember]
		public bool Canceled { get; set; }
		[DataMember]
		public AppointmentFace Color { get; set; }
		[DataMember]
		public int Duration { get; set; }
		[DataMember]
		public bool EnableFreeAppointment { get; set; }
		[DataMember]
		public System.Guid Id { get; set; }
		[DataMember]
		public string Label { get; set; }
		[DataMember]
		public int MaxPatientNum { get; set; }
		[DataMember]
		public string Note { get; set; }
		[DataMember]
		public bool PrivateEvent { get; set; }
		[DataMember]
		public bool IsFavourite { get; set; }
		public static string[] GetTableDescription()
		{
			return new string[] {
									"id",
									"calendar_id",
									"label",
									"duration",
									"color",
									"note",
									"enable_free_appointment",
									"max_patient_number",
									"private_event",
									"canceled"};
		}
		/// <summary>
		/// Lists the previous value of each changed field as "Name=old|"; for example, a Duration
		/// change from 15 to 30 gives "Duration=15|". Id and Canceled are not compared, and an
		/// empty string means no change.
		/// </summary>
		public string CrearteChangeRec(ActivityType prev)
		{
			string res = "";
			if (CalendarId!=prev.CalendarId)
			{
				res = (res + ("CalendarId="+(prev.CalendarId.ToString()+"|")));
			}
			if (Label!=prev.Label)
			{
				res = (res + ("Label="+(prev.Label+"|")));
			}
			if (Duration!=prev.Duration)
			{
				res = (res + ("Duration="+(prev.Duration.ToString()+"|")));
			}
			if (Color!=prev.Color)
			{
				res = (res + ("Color="+(prev.Color.ToString()+"|")));
			}
			if (Note!=prev.Note)
			{
				res = (res + ("Note="+(prev.Note+"|")));
			}
			if (EnableFreeAppointment!=prev.EnableFreeAppointment)
			{
				res = (res + ("FreeAppointment="+(prev.EnableFreeAppointment.ToString()+"|")));
			}
			if (MaxPatientNum!=prev.MaxPatientNum)
			{
				res = (res + ("MaxPatientNum="+(prev.MaxPatientNum.ToString()+"|")));
			}
			if (PrivateEvent!=prev.PrivateEvent)
			{
				res = (res + ("PrivateEvent="+(prev.PrivateEvent.ToString()+"|")));
			}
			if (IsFavourite!=prev.IsFavourite)
			{
				res = res + "IsFavourite=" + (prev.IsFavourite.ToString() + "|");
			}
			return res;
		}
		/// <summary>
		/// Values follow GetTableDescription order; a null Label or Note is stored as an empty
		/// string, and Label is trimmed.
		/// </summary>
		public object[] CreateDbRecord()
		{
			return new object[] {
									Id.ToString(),
									CalendarId.ToString(),
									((Label==null) ? "" : Label.Trim()),
									Duration,
									Color.ToString(),
									((Note==null) ? "" : Note),
									EnableFreeAppointment,
									MaxPatientNum.ToString(),
									PrivateEvent,
									Canceled};
		}
		/// <summary>
		/// Gives a 15-minute, single-patient favourite activity; Id and CalendarId are left for the
		/// caller to set.
		/// </summary>
		public static ActivityType GetDefaultActivity()
		{
			ActivityType res = new ActivityType();
			res.Label = "Vyšetření";
			res.Duration = 15;
			res.Color = AppointmentFace.Info;
			res.Note = "";
			res.EnableFreeAppointment = false;
			res.MaxPatientNum = 1;
			res.PrivateEvent = false;
			res.Canceled = false;
			res.IsFavourite = true;
			return res;
		}
	}
}
