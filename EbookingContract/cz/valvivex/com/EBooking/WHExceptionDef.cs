/*
 * Describes an exception to working hours over a date range, either all day or between two times.
 * It converts itself to a database row whose columns GetTableDescription lists, and ToString gives
 * the whole object as JSON through Newtonsoft.Json.
 */
using System;
using System.Runtime.Serialization;
using EbookingContract;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class WHExceptionDef
    {
        [DataMember]
        public AppointmentFace Color { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public TimeSpan EndTime { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Boolean IsAllDay { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public PlanningSource[] Sources { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public TimeSpan StartTime { get; set; }

        [DataMember]
        public WHExceptionType Type { get; set; }

        /// <summary>
        /// Returns description of columns for data table for WHExceptionDef
        /// </summary>
        /// <returns></returns>
        public static string[] GetTableDescription() => new string[] { "exception_id", "exception_type", "date_from", "date_to", "is_full_day", "begin_time", "end_time", "note", "color" };


        /// <summary>
        /// Creates object array representing current instance which then can by stored to table created with table description of this class
        /// </summary>
        /// <returns></returns>
        public object[] CreateDbRecord()
        {
            object[] dbRecordValuesArray = new object[GetTableDescription().Length];

            dbRecordValuesArray[0] = Id;
            dbRecordValuesArray[1] = Type;
            dbRecordValuesArray[2] = StartDate;
            dbRecordValuesArray[3] = EndDate;
            dbRecordValuesArray[4] = IsAllDay;

            // For all-day exceptions, the begin_time and end_time columns stay null. Otherwise
            // each time is written as text with two-digit hours, so 8 h 30 min becomes 08:30:00.
            // The hh specifier shows only the hours part, so a span of one day and two hours is
            // written 02:00:00.
            if (IsAllDay == false)
            {
                dbRecordValuesArray[5] = StartTime.ToString(@"hh\:mm\:ss");
                dbRecordValuesArray[6] = EndTime.ToString(@"hh\:mm\:ss");
            }

            // Note is stored as is and may be null, unlike Color, which is written as its ToString
            // text.
            dbRecordValuesArray[7] = Note;
            dbRecordValuesArray[8] = Color.ToString();

            return dbRecordValuesArray;
        }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
