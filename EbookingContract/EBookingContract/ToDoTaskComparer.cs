/*
 * Treats two to-do tasks as equal when their identifier text, label, start and end dates and note
 * all match, and hashes on the identifier text alone, so tasks that compare equal always share a
 * hash code.
 */
namespace EBookingContract
{
    using System.Collections.Generic;
    using EbookingContract;

    public class ToDoTaskComparer : IEqualityComparer<ToDoTask>
    {
        public bool Equals(ToDoTask x, ToDoTask y)
        {
            return x.Id.ToString() == y.Id.ToString() && x.Label == y.Label &&
                   x.EndDate == y.EndDate && x.StartDate == y.StartDate &&
                   x.Note == y.Note;
        }


        public int GetHashCode(ToDoTask obj)
        {
            return obj.Id.ToString().GetHashCode();
        }
    }
}
