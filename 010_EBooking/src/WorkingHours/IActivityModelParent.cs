using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public interface IActivityModelParent
    {
        Subject<bool> CalendarDetailEditModeSubject { get; }
        bool IsEsEnabled { get; }
        bool IsLoggedUserAdmin { get; }
        
    }
}
