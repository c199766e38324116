/*
 * Lets a selected date ask its parent to remove it.
 */
namespace EBooking.WorkingHours
{
    public interface ISelectedDateParent
    {
        void RemoveSelectedDate(SelectedDate selectedDate);
    }
}
