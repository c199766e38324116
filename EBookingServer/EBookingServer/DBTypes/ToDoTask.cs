using System;
using System.Linq;
using Dapper.Contrib.Extensions;
using EbookingContract;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.todo_task")]
    public class ToDoTaskDB
    {
        public static string TableName = "ebooking.todo_task";

        public ToDoTaskDB()
        {
        }

        public ToDoTaskDB(ToDoTask source)
        {
            // Copies every field except ais_id, which stays null; no resolution fields are stored
            // here.
            end_date = source.EndDate;
            id = source.Id;
            label = source.Label;
            note = source.Note;
            pac_id = source.PatientId;
            patient_name = source.PatientName;
            patient_name_date = source.PatientNameDate;
            start_date = source.StartDate;
            user_id_author = source.UserIdAuthor;
            appointment_id = source.AppointmentId;
            priority = source.Priority;
            repetition = source.Repetition;
        }

        public string ais_id { get; set; }
        public Guid? appointment_id { get; set; }
        public DateTime? end_date { get; set; }
        /// <summary>
        /// [ExplicitKey] means the caller supplies the id, and Dapper.Contrib writes it on insert.
        /// </summary>
        [ExplicitKey]
        public string id { get; set; }
        public string label { get; set; }
        public string note { get; set; }
        public string pac_id { get; set; }
        public string patient_name { get; set; }
        public DateTime patient_name_date { get; set; }
        public int priority { get; set; }
        public int repetition { get; set; }
        public DateTime? start_date { get; set; }
        public string user_id_author { get; set; }

        public static string[] GetTableDescription()
        {
            // Lists every public property name through reflection, ais_id included. Reflection
            // does not promise declaration order.
            return ((typeof(ToDoTaskDB))).GetProperties().Select(pi => pi.Name).ToArray();
        }
        public string[] GetPropertyDescription()
        {
            return DbTypesHelper.GetPropertyDescription<ToDoTaskDB>(this);
        }
    }

    public static class ToDoTaskBuilder
    {
        public static ToDoTask GetToDoTask(ToDoTaskDB toDoTaskDb, ToDoTaskResolutionDB toDoTaskResolutionDB)
        {
            ToDoTask toDoTask = new ToDoTask();
            if (toDoTaskDb != null)
            {
                toDoTask.Id = toDoTaskDb.id;
                toDoTask.Label = toDoTaskDb.label;
                toDoTask.Note = toDoTaskDb.note;
                toDoTask.PatientId = toDoTaskDb.pac_id;
                toDoTask.PatientName = toDoTaskDb.patient_name;
                toDoTask.PatientNameDate = toDoTaskDb.patient_name_date;
                toDoTask.StartDate = toDoTaskDb.start_date;
                toDoTask.EndDate = toDoTaskDb.end_date;
                toDoTask.UserIdAuthor = toDoTaskDb.user_id_author;
                toDoTask.AppointmentId = toDoTaskDb.appointment_id;
                toDoTask.Priority = toDoTaskDb.priority;
                toDoTask.Repetition = toDoTaskDb.repetition;
            }
            if (toDoTaskResolutionDB != null)
            {
                toDoTask.ResolutionType = toDoTaskResolutionDB.resolution_type;
                toDoTask.UserIdResolved = toDoTaskResolutionDB.user_id_resolved;
                toDoTask.ResolutionDate = toDoTaskResolutionDB.resolution_date;
                toDoTask.ResolutionAppointmentId = toDoTaskResolutionDB.resolution_appointment_id;
                toDoTask.ResolutionNote = toDoTaskResolutionDB.resolution_note;
            }
            return toDoTask;

        }
    }
}
