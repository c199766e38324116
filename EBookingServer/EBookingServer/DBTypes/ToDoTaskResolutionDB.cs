using Dapper.Contrib.Extensions;
using System;
using EbookingContract;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.todo_task_resolution")]
    public class ToDoTaskResolutionDB
    {
        public static string TableName = "ebooking.todo_task_resolution";

        public ToDoTaskResolutionDB()
        {
        }

        public ToDoTaskResolutionDB(ToDoTask toDoTask)
        {
            // Takes the resolution fields from the task, and its Id as task_id. task_id carries
            // [ExplicitKey], so the row is keyed by the task it belongs to.
            this.resolution_type = toDoTask.ResolutionType;
            this.task_id = toDoTask.Id;
            this.user_id_resolved = toDoTask.UserIdResolved;
            this.resolution_date = toDoTask.ResolutionDate;
            this.resolution_note = toDoTask.ResolutionNote;
            this.resolution_appointment_id = toDoTask.ResolutionAppointmentId;
        }

        public Guid? resolution_appointment_id { get; set; }
        public DateTime resolution_date { get; set; }
        public string resolution_note { get; set; }
        public string resolution_type { get; set; }
        [ExplicitKey]
        public string task_id { get; set; }
        public string user_id_resolved { get; set; }
        public string[] GetTableDescription()
        {
            return DbTypesHelper.GetTableDescription<ToDoTaskResolutionDB>(this);
        }
    }
}
