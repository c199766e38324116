using System;

namespace EbookingContract
{
    public enum SmsForActionTypeEnum
    {
        CreateApp,
        ChDateApp,
        CancelApp,
        None,
        Thanks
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
        AppClickDoc = 64,
        Appointment = 128,
        Category_1 = 256,
        Category_2 = 512,
        Default = 1024,
        Rejected = 2048,
        Tablet = 4096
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
        eBooking_CalendarsGroup,
        al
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
