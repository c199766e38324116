/*
 * Wraps an embedded calendar control: raises segments-loaded and cursor-changed events, returns a
 * date segment for a date and calendar filter, and shows error or yes/no boxes.
 */
using CalendarCntl;
using CalendarCntl.Contract;
using System;

namespace EBooking.EmbededFormsModels
{
    public interface IAppEmbededCalendarCntlWrapper
    {
        event CalenSegmentsLoadedEventHandler CalenSegmentsLoadedEvent;
        event CursorChangedHandler CursorChangedEvent;

        IDateSegment GetViewDataSegment(DateTime dateTime, Guid calendarFilter);
        void _ShowAsMessageErrorBox(string p, string message);
        bool _ShowAsYesNoQuestionBox(string caption, string message);
    }
}
