/*
 * Reads WH info for ClickDoc calendars as an array.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public interface IClickDocCalsModelDatamanager
    {
        ClickDocCalsWHInfoDef[] GetClickDocCalsWHInfo();
    }
}
