namespace EBooking
{
    using System;

    using cz.valvivex.com.EBooking;

    /// <summary>The ActiveCalendarManager interface</summary>
    public interface IActiveCalendarManager
    {
        bool IsCalendarActive(Calendar calen);

        bool IsCalendarForDisabledUser(Guid calendarId);

        /// <summary>Sets the Calendar as active when isActive true, otherwise false</summary>
        void SetActiveCalendar(Calendar calen, bool isActive);
    }
}
