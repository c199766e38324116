/*
 * Context that time segment wrappers read from their owner: active activity and free time block,
 * control orientation, display range, a nullable highlighting switch and the appointments inside a
 * date segment reference.
 */
using System.ComponentModel;
namespace EBooking
{
    using cz.valvivex.com.EBooking;
    using System;

    public interface ITimeSegmentWrapperParent : INotifyPropertyChanged
    {
        #region Public Properties

        Activity ActiveActivity { get; }

        FreeTimeBlock ActiveFreeTimeBlock { get; }

        OrientationSwitchItemType CalendarControlOrientation
        {
            get;
        }

        DisplayRangeType DisplayRange { get; }

        Boolean? HighLightingEnabled { get; }
        #endregion

        AppointmentCli[] GetAppointmentsInDateRef(CalendarCntl.Contract.IDateSegmentRef dateref);
    }
}
