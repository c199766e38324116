using System;
using System.Collections.Generic;
using System.ComponentModel;

using CalendarCntlTypes;

using cz.valvivex.com.EBooking;

namespace EBooking
{
    public interface IActivityTypesSearchModelParent
    {
        /// <summary>Gets the activities according the given context - activity context type (from activeappointment or fromcalendar),
        /// calendars context type (active or all), category context type (filter or all),textual context type (filter  or NULL) and activity context
        /// type (filter or all)</summary>
        /// <returns>Returns the dictionary of activities - key is the <see cref="ActivityContextType"/>, value is the array of <see cref="Activity"/></returns>
        Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities();

        /// <summary> Gets a user selected free time blocks as activities.</summary>
        /// <returns> An array of <see cref="Activity"/>. </returns>
        Activity[] GetUserSelectedFreeTimeBlocksAsActivities();
    }

    public interface IActiveActivityModelParent : IActivityTypesSearchModelParent, INotifyPropertyChanged
    {
        Activity ActiveActivity { get; }

        Guid ActiveActivityID { set; }

        FreeTimeBlock ActiveFreeTimeBlock { get; }

        Guid ActiveFreeTimeBlockID { set; }

        int AnimationTime { get; }

        MainWindowModel.MainWindowLayouts MainWindowLayout { get; }

        void FocusCalendarControl();

        void MoveToFreeActivityTime(bool isMoveForward);
    }
}
