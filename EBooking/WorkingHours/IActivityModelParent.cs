/*
 * Lets an activity model push calendar-detail edit mode through a Subject and check whether Es is
 * enabled and the logged user is an admin.
 */
using cz.valvivex.com.EBooking;
using System.Reactive.Subjects;

namespace EBooking.WorkingHours
{
    public interface IActivityModelParent
    {
        Subject<bool> CalendarDetailEditModeSubject { get; }
        bool IsEsEnabled { get; }
        bool IsLoggedUserAdmin { get; }
        
    }
}
