/*
 * Carries an optional date range used when loading to-do tasks.
 */
using System;

namespace EBooking
{
    public class ToDoTaskLoadDataCrate
    {
        public DateTime? EndDate { get; set; }

        public DateTime? StartDate { get; set; }

        public ToDoTaskLoadDataCrate() { }
    }
}
