using System;
using System.Collections.Generic;

namespace EbookingContract.ClickDoc
{
    public class ClickDocHoliday
    {
        public ClickDocHoliday()
        {
        }
        public ClickDocHoliday(object[] rec) : this()
        {
            //E*.Id AS holiday_id, ED.Id AS holiday_exception_id, ED.ClickDocId AS holidayexc_clickdoc_id, E*.CalendarId AS holidayexc_calendar_id, 
            //E*.BeginDate AS holidayexc_begin_date, E*.BeginTime AS holidayexc_begin_time, E*.EndDate AS holidayexc_end_date, E*.EndTime AS holidayexc_end_time, 
            //E*.Canceled AS holidayexc_canceled, ED.IsSync AS holiday_is_sync
            Id = Guid.Parse(rec[0].ToString());
            ClickDocId = rec[2].ToString();
            CalendarId = Guid.Parse(rec[3].ToString());
            BeginDate = DateTime.Parse(rec[4].ToString());
            BeginTime = TimeSpan.Parse(rec[5].ToString());
            EndDate = DateTime.Parse(rec[6].ToString());
            EndTime = TimeSpan.Parse(rec[7].ToString());
            Canceled = (bool)rec[8];
            IsSync = (bool)rec[9];
        }

        public DateTime BeginDate { get; set; }
        public TimeSpan BeginTime { get; set; }
        public Guid CalendarId { get; set; }
        public bool Canceled { get; set; }
        public string ClickDocId { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan EndTime { get; set; }
        public Guid Id { get; set; }
        public bool IsSync { get; set; }
        /// <summary>
        /// Needed for getting exception color
        /// </summary>
        public cz.valvivex.com.EBooking.WHExceptionDef WHException { get; set; }
        /// <summary>
        /// Property WHExceptionId gets Id from WHException structure or Guid.Empty if structure is null or not valid.
        /// </summary>
        public Guid WHExceptionId => WHException != null ? WHException.Id : Guid.Empty;
        
        public static string ClickDocHoliday_NotePrefix()
        {
            return "*** internal use - holiday ***";
        }
        public static string[] GetTableDescription()
        {
            //New item will be added as NULL to older records
            //Any delete or change in order is not allowed
            return new string[] { 
                "id", 
                "exception_id", 
                "clickdoc_id", 
                "calendar_id", 
                "begin_date", 
                "begin_time", 
                "end_date", 
                "end_time", 
                "canceled", 
                "is_sync" 
            };
        }
        /// <summary>
        /// Creates a copy of this ClickDocHoliday instance.
        /// </summary>
        /// <returns></returns>
        public ClickDocHoliday Clone()
        {
            var chds = new ClickDocHoliday()
            {
                Id = Id,
                WHException = WHException,
                ClickDocId = ClickDocId,
                CalendarId = CalendarId,
                BeginDate = BeginDate,
                BeginTime = BeginTime,
                EndDate = EndDate,
                EndTime = EndTime,
                Canceled = Canceled,
                IsSync = IsSync
            };
            return chds;
        }
        public Object[] CreateDbRecord()
        {
            var rec = new Object[GetTableDescription().Length];
            rec[0] = Id;
            rec[1] = WHExceptionId;
            rec[2] = ClickDocId ?? string.Empty;
            rec[3] = CalendarId;
            rec[4] = BeginDate;
            rec[5] = BeginTime.ToString();
            rec[6] = EndDate;
            rec[7] = EndTime.ToString();
            rec[8] = Canceled;
            rec[9] = IsSync;
            return rec;
        }
        public bool Equals(ClickDocHoliday other)
        {
            if (other == null)
                return false;
            return (BeginDate == other.BeginDate)
                && (BeginTime == other.BeginTime)
                && (EndDate == other.EndDate)
                && (EndTime == other.EndTime)
                && (Canceled == other.Canceled);
        }
        /// <summary>
        /// Create List of Tuples (key, value) for parameters of request like.
        /// These key-value pairs are then converted to url parameter.
        /// </summary>
        /// <returns>List of key-value pairs, value can be null</returns>
        public List<Tuple<string, string>> GenerateClickDocParamsRequest()
        {
            var parParams = new List<Tuple<string, string>>();

            //Normal appointment is 1, appointment type 2 is block and can't by selected for reservation
            string APPOINTMENTTYPE_WORKING = 2.ToString();
            parParams.Add(new Tuple<string, string>("appointments[0][type]", APPOINTMENTTYPE_WORKING));
            //Simple approach - always empty
            parParams.Add(new Tuple<string, string>("appointments[0][remote_agenda_id]", string.Empty));
            parParams.Add(new Tuple<string, string>("appointments[0][local_agenda_id]", CalendarId.ToString()));
            //On create - always empty
            parParams.Add(new Tuple<string, string>("appointments[0][remote_appointment_id]", string.Empty));
            parParams.Add(new Tuple<string, string>("appointments[0][local_appointment_id]", Id.ToString()));
            //Simple approach - always empty
            parParams.Add(new Tuple<string, string>("appointments[0][remote_resource_id]", string.Empty));
            //Simple approach - only one resource
            parParams.Add(new Tuple<string, string>("appointments[0][local_resource_id]", "eBooking"));
            //Simple approach - only one resource (way to go is to use service funcionality or empty for automatic selection)
            parParams.Add(new Tuple<string, string>("appointments[0][remote_person_id]", string.Empty));
            //Simple approach - always empty
            parParams.Add(new Tuple<string, string>("appointments[0][local_person_id]", string.Empty));

            var start = BeginDate.Add(BeginTime).ToString("yyyy-MM-ddTHH:mm:ss");
            var end = EndDate.Add(EndTime).ToString("yyyy-MM-ddTHH:mm:ss");
            parParams.Add(new Tuple<string, string>("appointments[0][start_time]", start));
            parParams.Add(new Tuple<string, string>("appointments[0][end_time]", end));
            //Always empty
            parParams.Add(new Tuple<string, string>("appointments[0][first_name]", string.Empty));
            parParams.Add(new Tuple<string, string>("appointments[0][last_name]", string.Empty));
            parParams.Add(new Tuple<string, string>("appointments[0][birthday]", string.Empty));
            string note = ClickDocHoliday_NotePrefix();
            parParams.Add(new Tuple<string, string>("appointments[0][note]", note));
            parParams.Add(new Tuple<string, string>("appointments[0][phone]", string.Empty));
            parParams.Add(new Tuple<string, string>("appointments[0][email]", string.Empty));
            //Zero or one
            parParams.Add(new Tuple<string, string>("appointments[0][deleted]", "0"));
            //Label is shown below appointment in ClickDoc, language specific
            string title = "Dovolená";
            parParams.Add(new Tuple<string, string>("appointments[0][subject]", title));
            //ClickDoc can have unset background color
            EBooking.ClickDoc.AppointmentTypeFaceConverter converter = new EBooking.ClickDoc.AppointmentTypeFaceConverter();
            string backColorHex = converter.GetClickDocColorByEBAppColor(cz.valvivex.com.EBooking.AppointmentFace.Default);
            if (WHException != null)
            {
                backColorHex = converter.GetClickDocColorByEBAppColor(WHException.Color);
            }
            //ClickDoc can have unset font color
            string fontColorHex = converter.GetClickDocFakeColorByEBAppTextColor(cz.valvivex.com.EBooking.AppointmentFace.Default);
            if (WHException != null)
            {
                fontColorHex = converter.GetClickDocFakeColorByEBAppTextColor(WHException.Color);
            }
            parParams.Add(new Tuple<string, string>("appointments[0][label_background_color]", backColorHex));
            parParams.Add(new Tuple<string, string>("appointments[0][label_text_color]", fontColorHex));
            parParams.Add(new Tuple<string, string>("appointments[0][local_label_id]", string.Empty));
            //Simple approach - always empty
            parParams.Add(new Tuple<string, string>("appointments[0][remote_label_id]", string.Empty));

            return parParams;
        }
    }
}
