/*
 * Parent contracts exposing active calendars, layout, animation time and a settable top selected
 * calendar, plus a call to focus the calendar control.
 */
using System.ComponentModel;

using cz.valvivex.com.EBooking;

namespace EBooking
{
    public interface ICalendarSearch
    {
        Calendar[] ActiveCalendars { get; }
    }

    public interface IActiveCalendarModelParent : INotifyPropertyChanged, ICalendarSearch
    {
        int AnimationTime { get; }

        MainWindowModel.MainWindowLayouts MainWindowLayout { get; }

        Calendar TopSelectedCalendar { get; set; }

        void FocusCalendarControl();
    }
}
