using System;

namespace EbookingContract
{
    public enum SmsForActionTypeEnum
    {
        CreateApp,
        ChDateApp,
        CancelApp,
    };

    [Flags]
    public enum ProtocolType
    {
        None = 1, //One cannot have None and anything other. None is special - equals no flags.
        AppHistory = 2,
        SMS = 4,
        AppEServices = 8,
        Email = 16,
        ToDoTask = 32,
        AppClickDoc = 64
    }
    
    //Must be used only in customer programs, never in EBBG0 code.
    public enum DocType
    {
        eBooking_Appointment,
        eBooking_ActivityType,
        eBooking_TimeSegmentDef,
        eBooking_Category,
        eBooking_Calendar,
        eBooking_ToDoTask,
        eBooking_CalendarsGroup
    }

    /// <summary>
    /// Indicates what action originate async invocation.
    /// </summary>
    public enum StreamedInvokes
    {
        SetEvent,
        GetUserConfig,
        SetEvents,
        GetEventsBySource
    }
}
