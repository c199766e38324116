using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ToDoTask : IEquatable<ToDoTask>
    {
        public const string DATE_PASSED = "DATE_PASSED";
        public const string DELETED = "DELETED";
        public const string DONE_AUTO = "DONE_AUTO";
        public const string DONE_MANUAL = "DONE_MANUAL";
        public const string NONE = "NONE";

        
        /// <summary>
        /// Copies every property. The two Guid arrays are copied by reference, so the copy and the
        /// original share the same array instances.
        /// </summary>
        public ToDoTask(ToDoTask orig)
        {
            this.EndDate = orig.EndDate;
            this.Id = orig.Id;
            this.Label = orig.Label;
            this.Note = orig.Note;
            this.PatientId = orig.PatientId;
            this.PatientName = orig.PatientName;
            this.PatientNameDate = orig.PatientNameDate;
            this.ResolutionType = orig.ResolutionType;
            this.ResolutionDate = orig.ResolutionDate;
            this.StartDate = orig.StartDate;
            this.UserIdAuthor = orig.UserIdAuthor;
            this.UserIdResolved = orig.UserIdResolved;
            this.AppointmentId = orig.AppointmentId;
            this.ResolutionAppointmentId = orig.ResolutionAppointmentId;
            this.ResolutionNote = orig.ResolutionNote;
            this.Priority = orig.Priority;
            this.Repetition = orig.Repetition;
            this.Calendars = orig.Calendars;
            this.ResolutionAppointmentsIds = orig.ResolutionAppointmentsIds;
        }

        /// <summary>
        /// DataContractSerializer does not run constructors, so a deserialized task gets Repetition
        /// only from the serialized data.
        /// </summary>
        public ToDoTask()
        {
            this.Repetition = 1;
        }

        [DataMember]
        public Guid? AppointmentId { get; set; }

        [DataMember]
        public Guid[] Calendars { get; set; }

        [DataMember]
        public DateTime? EndDate { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public string PatientId { get; set; }

        [DataMember]
        public string PatientName { get; set; }

        [DataMember]
        public DateTime PatientNameDate { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public int Repetition { get; set; }

        [DataMember]
        [Obsolete("Not used anymore, task can have more than one satisfaction Appointment ")]
        public Guid? ResolutionAppointmentId { get; set; }

        [DataMember]
        public Guid[] ResolutionAppointmentsIds { get; set; }

        [DataMember]
        public DateTime ResolutionDate { get; set; }

        [DataMember]
        public string ResolutionNote { get; set; }

        [DataMember]
        public string ResolutionType { get; set; }

        [DataMember]
        public DateTime? StartDate { get; set; }

        [DataMember]
        public string UserIdAuthor { get; set; }

        [DataMember]
        public string UserIdResolved { get; set; }

        /// <summary>
        /// Builds a list of the fields that differ from prev. Each entry takes the form
        /// Name=previousValue| and holds prev's value, not this task's. Example: if Label changed
        /// from "A" to "B" and Priority from 1 to 2, the result is "Label=A|Priority=1|". If no
        /// field differs, the result is empty. Id and ResolutionAppointmentsIds are not compared,
        /// and a null prev throws.
        /// </summary>
        public string CrearteChangeRec(ToDoTask prev)
        {
            string retval = "";
            string curStartDate;
            string prevStartDate;
            string curEndDate;
            string prevEndDate;
            // Dates use the round-trip "o" format; a null date becomes an empty string, so null
            // and null count as equal.
            curStartDate = this.StartDate == null ? string.Empty : ((DateTime)this.StartDate).ToString("o");
            prevStartDate = prev.StartDate == null ? string.Empty : ((DateTime)prev.StartDate).ToString("o");
            curEndDate = this.EndDate == null ? string.Empty : ((DateTime)this.EndDate).ToString("o");
            prevEndDate = prev.EndDate == null ? string.Empty : ((DateTime)prev.EndDate).ToString("o");
            if (curStartDate != prevStartDate)
                retval += "StartDate=" + prevStartDate + "|";
            if (curEndDate != prevEndDate)
                retval += "EndDate=" + prevEndDate + "|";
            if (this.Label != prev.Label)
                retval += "Label=" + prev.Label + "|";
            // A null Note and an empty Note still differ under !=, giving "Note=|".
            if (this.Note != prev.Note)
                retval += "Note=" + (string.IsNullOrEmpty(prev.Note) ? string.Empty : prev.Note) + "|";
            if (this.UserIdAuthor != prev.UserIdAuthor)
                retval += "UserIdAuthor=" + prev.UserIdAuthor + "|";
            if (this.AppointmentId != prev.AppointmentId)
                retval += "AppointmentId=" + (prev.AppointmentId == null ? string.Empty : prev.AppointmentId.ToString()) + "|";
            if (this.PatientId != prev.PatientId)
                retval += "PatientId=" + prev.PatientId + "|";
            if (this.PatientName != prev.PatientName)
                retval += "PatientName=" + prev.PatientName + "|";
            // The parameterless ToString formats the date with the current culture.
            if (this.PatientNameDate != prev.PatientNameDate)
                retval += "PatientNameDate=" + prev.PatientNameDate.ToString() + "|";
            if (this.ResolutionType != prev.ResolutionType)
                retval += "ResolutionType=" + prev.ResolutionType + "|";
            if (this.ResolutionDate != prev.ResolutionDate)
                retval += "ResolutionDate=" + prev.ResolutionDate.ToString() + "|";
            if (this.UserIdResolved != prev.UserIdResolved)
                retval += "UserIdResolved=" + prev.UserIdResolved + "|";
            if (this.ResolutionAppointmentId != prev.ResolutionAppointmentId)
                retval += "ResolutionAppointmentId="
                          + (prev.ResolutionAppointmentId == null ? string.Empty : prev.ResolutionAppointmentId.ToString()) + "|";
            if (this.ResolutionNote != prev.ResolutionNote)
                retval += "ResolutionNote=" + (string.IsNullOrEmpty(prev.ResolutionNote) ? string.Empty : prev.ResolutionNote) + "|";
            if (this.Priority != prev.Priority)
                retval += "Priority=" + prev.Priority + "|";
            if (this.Repetition != prev.Repetition)
                retval += "Repetition=" + prev.Repetition + "|";
            // Calendars are compared as joined strings, so element order matters and a null array
            // equals an empty one.
            if (this.guidArray2String(this.Calendars) != this.guidArray2String(prev.Calendars))
                retval += "Calendars=" + this.guidArray2String(prev.Calendars) + "|";
            return retval;
        }

        /// <summary>
        /// Equality compares the ToString text. Fields missing from ToString, such as UserIdAuthor,
        /// UserIdResolved and ResolutionDate, have no effect on it. Start and end dates are
        /// compared only to the day, and ResolutionAppointmentsIds only by its length.
        /// </summary>
        public bool Equals(ToDoTask other)
        {
            bool retval = false;
            if (other != null && this.ToString() == other.ToString())
            {
                retval = true;
            }
            return retval;
        }

        

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (Object.ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals(obj as ToDoTask);
        }

        public override string ToString()
        {
            // The verbatim string spans several lines, so its line breaks and indentation are part
            // of the output and of every Equals comparison.
            return string.Format(@"ToDoTask-Label:{0},PacId:{1},PacName:{2},
                                        pacNameDate:{3},Start:{4:dd.MM.yyyy},End:{5:dd.MM.yyyy},
                                        Resolution:{6},Note:{7},Id:{8},
                                        AppointmentId:{9},ResolutionAppointmentId:{10},ResolutionNote:{11},
                                        Priority:{12},Calendars:{13},Repetition:{14},ResolutionAppointmentsIds:{15}",
                                        this.Label, this.PatientId, this.PatientName, this.PatientNameDate, this.StartDate, this.EndDate, this.ResolutionType,
                                        this.Note, this.Id, this.AppointmentId, this.ResolutionAppointmentId, this.ResolutionNote, this.Priority,
                                        this.Calendars == null ? string.Empty : string.Join(",", this.Calendars.Select(x => x.ToString()).ToArray()), this.Repetition,
                                        this.ResolutionAppointmentsIds == null ? "0" : this.ResolutionAppointmentsIds.Length.ToString());
        }

        /// <summary>
        /// Null gives an empty string; otherwise the Guids are joined with commas in array order.
        /// </summary>
        private string guidArray2String(Guid[] cals)
        {
            string retval = string.Empty;
            if (cals != null)
                retval = string.Join(",", cals.Select(x => x.ToString()).ToArray());
            return retval;
        }
    }

    public class ToDoTaskComparerById : IEqualityComparer<ToDoTask>
    {
        #region IEqualityComparer<ToDoTask> Members

        public bool Equals(ToDoTask x, ToDoTask y)
        {
            // Matches on Id alone; a null argument throws.
            return x.Id == y.Id;
        }

        public int GetHashCode(ToDoTask obj)
        {
            // Every task gets the same hash code, so hashed collections settle each lookup through
            // Equals on Id.
            return 0;
        }

        #endregion
    }
}
