/*
 * Defines data-contract enums for display faces of appointments and time segments, appointment
 * sources, presence states, repeat periods, resource types and time segment types. Every member
 * carries [EnumMember], so the data contract serializer writes it by name under the given contract
 * namespace. Explicit values fix each member's integer, and the numbering has gaps where values
 * are not declared.
 */
namespace cz.valvivex.com.EBooking
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Default is -1, so default(AppointmentFace) is Face0, not Default. Face0 to Face30 run 0 to
    /// 30, and four named faces take 31 to 34.
    /// </summary>
    [DataContract(Namespace="http://ebooking.example/")]
    public enum AppointmentFace
    {
        [EnumMember]
        Default = -1,
        [EnumMember]
        Face0 = 0,
        [EnumMember]
        Face1 = 1,
        [EnumMember]
        Face2 = 2,
        [EnumMember]
        Face3 = 3,
        [EnumMember]
        Face4 = 4,
        [EnumMember]
        Face5 = 5,
        [EnumMember]
        Face6 = 6,
        [EnumMember]
        Face7 = 7,
        [EnumMember]
        Face8 = 8,
        [EnumMember]
        Face9 = 9,
        [EnumMember]
        Face10 = 10,
        [EnumMember]
        Face11 = 11,
        [EnumMember]
        Face12 = 12,
        [EnumMember]
        Face13 = 13,
        [EnumMember]
        Face14 = 14,
        [EnumMember]
        Face15 = 15,
        [EnumMember]
        Face16 = 16,
        [EnumMember]
        Face17 = 17,
        [EnumMember]
        Face18 = 18,
        [EnumMember]
        Face19 = 19,
        [EnumMember]
        Face20 = 20,
        [EnumMember]
        Face21 = 21,
        [EnumMember]
        Face22 = 22,
        [EnumMember]
        Face23 = 23,
        [EnumMember]
        Face24 = 24,
        [EnumMember]
        Face25 = 25,
        [EnumMember]
        Face26 = 26,
        [EnumMember]
        Face27 = 27,
        [EnumMember]
        Face28 = 28,
        [EnumMember]
        Face29 = 29,
        [EnumMember]
        Face30 = 30,
        [EnumMember]
        White = 31,
        [EnumMember]
        Info = 32,
        [EnumMember]
        Holiday = 33,
        [EnumMember]
        PX_UserBreak = 34
    }

    /// <summary>
    /// Value 18 has no member, so Enum.IsDefined returns false for a cast 18, and the numbering
    /// jumps from TimetableExternalPublic to BOOKING.
    /// </summary>
    [DataContract(Namespace="http://ebooking.example/")]
    public enum AppointmentSource
    {
        [EnumMember]
        AIS = 0,
        [EnumMember]
        Web = 1,
        [EnumMember]
        MsOutlook = 2,
        [EnumMember]
        Google = 3,
        [EnumMember]
        AISG2 = 4,
        [EnumMember]
        WhException = 5,
        [EnumMember]
        WhBlockedException = 6,
        [EnumMember]
        NationalHolidayException = 7,
        [EnumMember]
        ForeignEbCalendar = 8,
        [EnumMember]
        Undefined = 9,
        [EnumMember]
        ClickDoc = 10,
        [EnumMember]
        EBooking = 11,
        [EnumMember]
        Mobile = 12,
        [EnumMember]
        Ordination = 13,
        [EnumMember]
        Timetable = 14,
        [EnumMember]
        TimetableExternal = 15,
        [EnumMember]
        TimetableExternalHolidays = 16,
        [EnumMember]
        TimetableExternalPublic = 17,
        [EnumMember]
        BOOKING = 19,
        [EnumMember]
        CloudEb = 20,
        [EnumMember]
        AS_USER = 21,
        [EnumMember]
        ExternalData = 22,
        [EnumMember]
        KIOSK = 23,
        [EnumMember]
        MeetingArrived = 24,
        [EnumMember]
        WearableTracker = 25
    }

    /// <summary>
    /// Unknown is 4, so an unassigned PresenceState, which is 0, reads as Presented.
    /// </summary>
    [DataContract(Namespace="http://ebooking.example/")]
    public enum PresenceState
    {
        [EnumMember]
        Presented = 0,
        [EnumMember]
        NotPresentedButExcused = 1,
        [EnumMember]
        NotPresentedNotExcused = 2,
        [EnumMember]
        Rebooked = 3,
        [EnumMember]
        Unknown = 4,
        [EnumMember]
        LateCancelation = 5,
        [EnumMember]
        PS_VALID = 6,
        [EnumMember]
        Waiting = 7
    }

    /// <summary>
    /// Values 4, 7 and 8 are not declared. Weekly is 0, so an unassigned RepeatPeriod reads as
    /// Weekly, while None is 3.
    /// </summary>
    [DataContract(Namespace="http://ebooking.example/")]
    public enum RepeatPeriod
    {
        [EnumMember]
        Weekly = 0,
        [EnumMember]
        Odd = 1,
        [EnumMember]
        Even = 2,
        [EnumMember]
        None = 3,
        [EnumMember]
        Custom = 5,
        [EnumMember]
        Daily = 6,
        [EnumMember]
        Monthly = 9,
        [EnumMember]
        Specific = 10,
        [EnumMember]
        Summertime = 11,
        [EnumMember]
        Wintertime = 12
    }

    /// <summary>
    /// Values run without gaps from 0 to 4.
    /// </summary>
    [DataContract(Namespace="http://ebooking.example/")]
    public enum ResourceType
    {
        [EnumMember]
        User = 0,
        [EnumMember]
        Room = 1,
        [EnumMember]
        Device = 2,
        [EnumMember]
        Service = 3,
        [EnumMember]
        Calendar = 4
    }

    /// <summary>
    /// Shares Default and Face0 to Face30 with AppointmentFace, but 31 upward carry different
    /// names. A cast between the two enums keeps the number, so AppointmentFace.White becomes
    /// TimeSegmentFace.actual and Holiday becomes appt2.
    /// </summary>
    [DataContract(Namespace="http://ebooking.example/")]
    public enum TimeSegmentFace
    {
        [EnumMember]
        Default = -1,
        [EnumMember]
        Face0 = 0,
        [EnumMember]
        Face1 = 1,
        [EnumMember]
        Face2 = 2,
        [EnumMember]
        Face3 = 3,
        [EnumMember]
        Face4 = 4,
        [EnumMember]
        Face5 = 5,
        [EnumMember]
        Face6 = 6,
        [EnumMember]
        Face7 = 7,
        [EnumMember]
        Face8 = 8,
        [EnumMember]
        Face9 = 9,
        [EnumMember]
        Face10 = 10,
        [EnumMember]
        Face11 = 11,
        [EnumMember]
        Face12 = 12,
        [EnumMember]
        Face13 = 13,
        [EnumMember]
        Face14 = 14,
        [EnumMember]
        Face15 = 15,
        [EnumMember]
        Face16 = 16,
        [EnumMember]
        Face17 = 17,
        [EnumMember]
        Face18 = 18,
        [EnumMember]
        Face19 = 19,
        [EnumMember]
        Face20 = 20,
        [EnumMember]
        Face21 = 21,
        [EnumMember]
        Face22 = 22,
        [EnumMember]
        Face23 = 23,
        [EnumMember]
        Face24 = 24,
        [EnumMember]
        Face25 = 25,
        [EnumMember]
        Face26 = 26,
        [EnumMember]
        Face27 = 27,
        [EnumMember]
        Face28 = 28,
        [EnumMember]
        Face29 = 29,
        [EnumMember]
        Face30 = 30,
        [EnumMember]
        actual = 31,
        [EnumMember]
        appt1 = 32,
        [EnumMember]
        appt2 = 33,
        [EnumMember]
        appt3 = 34,
        [EnumMember]
        appt4 = 35,
        [EnumMember]
        appt5 = 36,
        [EnumMember]
        appt6 = 37,
        [EnumMember]
        appt7 = 38,
        [EnumMember]
        appt8 = 39,
        [EnumMember]
        blocked = 40,
        [EnumMember]
        OpenNormal = 41
    }

    /// <summary>
    /// None is 0, so an unassigned TimeSegmentType reads as None. This is the type returned by
    /// ITimeSegmentParams.Type.
    /// </summary>
    [DataContract(Namespace="http://ebooking.example/")]
    public enum TimeSegmentType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Timed = 1,
        [EnumMember]
        Free = 2,
        [EnumMember]
        Web = 3,
        [EnumMember]
        Blocked = 4,
        [EnumMember]
        UnusualAbsence = 5,
        [EnumMember]
        Available = 6,
        [EnumMember]
        ESERVICES_PAUSE = 7,
        [EnumMember]
        Lunch = 8,
        [EnumMember]
        Other = 9
    }
}
