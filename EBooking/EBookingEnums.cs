/*
 * Enumerations for calendar commands, display ranges, embedded form kinds, filters, grouping and
 * e-message setup problems, plus a handler delegate for a saved edited appointment.
 */
namespace EBooking
{
    using cz.valvivex.com.EBooking;

    public enum CalendarControlCommandExtension
    {
        None = 0,
        DeselectApp = 1,
    }

    public enum DisplayRangeType
    {
        Day = 1,
        Week = 7,
        TwoWeeks = 14,
        Month = 31,
        Selection = 999,
    }

    /// <summary>
    /// Repeats every DisplayRangeType value and adds WorkWeek = 5, so a numeric cast between the
    /// two enums keeps the same named member.
    /// </summary>
    public enum DisplayRangeTypeEx
    {
        Day = 1,
        WorkWeek = 5,
        Week = 7,
        TwoWeeks = 14,
        Month = 31,
        Selection = 999,
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum EMessageInitializationProblems
    {
        G2ServerNotImplemented = 1,
        EMessageDllOld = 2,
        EMessageNotConfiguredInG2 = 3,
        EMessageUrlNotDefined = 4,
        EbookingServerTooOld = 5,
        UnexceptedError = 6,
    }

    /// <summary> Raised when an edited appointment has been saved.</summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="editedApp"> The saved appointment. </param>
    public delegate void EditedAppointmentSavedHandler(object sender, AppointmentCli editedApp);

    /// <summary>
    /// The default value 0 is PatientSummary, not none, which is 8.
    /// </summary>
    public enum EmbededFormType
    {
        PatientSummary = 0,
        EsSummary = 1,
        AppointmentForm = 2,
        PresenceSummary = 3,
        ToDoTaskSummary = 4,
        UnknownPatientSummary = 5,
        ClickDocAppForApprovalSum = 6,
        AppointmentsSummary = 7,
        none = 8,
        Print = 9,
    }

    /// <summary>
    /// Values are distinct powers of two and can be OR-ed; none is bit 1, not zero.
    /// </summary>
    public enum EsFilterTypeEnum
    {
        none = 1,
        accepted = 2,
        requested = 4,
        cancelled = 8,
        orphaned = 16,
        auto_accepted = 32,
    }

    public enum FilterTypeEnum
    {
        None = 1,
        OK = 2,
        Absence = 4,
        AbsenceExcused = 8,
        Deleted = 16,
    }

    public enum GroupingSwitchItemtype
    {
        ByDate = 0,
        ByCalen = 1,
    }
}
