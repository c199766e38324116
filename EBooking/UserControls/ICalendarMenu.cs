/*
 * Reports a calendar menu's button count, optionally counting only visible ones, and its item
 * size.
 */
namespace EBooking.UserControls
{
    public interface ICalendarMenu
    {
        int getCountOfButtons(bool onlyVissible);
        int getItemHeight();
        int getItemWidth();
    }
}
