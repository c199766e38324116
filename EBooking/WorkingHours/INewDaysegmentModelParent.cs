/*
 * Supplies a new day segment model with appointment config, the current rule's user id and
 * ownership flag, categories, global and user activities, and a setter for the day segment.
 */
using cz.valvivex.com.EBooking;
using System.Collections.Generic;

namespace EBooking.WorkingHours
{
    public interface INewDaysegmentModelParent
    {
        IAppointmentConfig AppointmentConfig { get; }

        string CurrenRuleUserID { get; }

        bool IsRuleNotOwnedByUniversalWHUser { get; }

        List<Category> GetCategories();
        GlobalActivityDef[] GetGlobalActivities();
        
        UserActivityDef[] GetUserActivities();
        void SetDaySegment(DaySegmentDefPresenter daySegmentDefPresenter);
    }
}
