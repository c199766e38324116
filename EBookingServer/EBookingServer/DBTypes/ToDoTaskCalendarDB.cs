/*
 * Link row that pairs a calendar id with a to-do task id. Unlike most row types here,
 * GetTableDescription is an instance method that delegates to DbTypesHelper.
 */
using Dapper.Contrib.Extensions;
using System;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.todo_task_calendar")]
    public class ToDoTaskCalendarDB
    {
        public static string TableName = "ebooking.todo_task_calendar";

        public Guid calendar_id { get; set; }
        public string todo_task_id { get; set; }

        public string[] GetTableDescription()
        {
            return DbTypesHelper.GetTableDescription<ToDoTaskCalendarDB>(this);
        }
        public ToDoTaskCalendarDB()
        {
        }
    }
}
