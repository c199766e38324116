/*
 * Declares the read-only data contracts a calendar view reads for one calendar day. A date segment
 * exposes its appointments and its time segments. An appointment carries begin and end times, a
 * display face, a patient list and state flags. Time segment params describe a span's begin, end,
 * face, type and unit. Appointments and time segments locate their day through IDateSegmentRef,
 * and appointments and time segment params are identified through IDocument's Id.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace CalendarCntl.Contract
{
    /// <summary>
    /// IDateSegmentDescription already inherits IDateSegmentRef and INotifyPropertyChanged, so
    /// listing them again adds no members.
    /// </summary>
    public interface IDateSegment : IDateSegmentDescription, IDateSegmentRef, System.ComponentModel.INotifyPropertyChanged
    {
        IEnumerable<IAppointment> IAppointments { get; }

        IEnumerable<ITimeSegment> ITimeSegments { get; }
    }

    public interface IAppointment : IDocument, IDateSegmentRef
    {
        string Activity { get; }

        TimeSpan BeginTime { get; }
        AppointmentFace Color { get; }

        int Duration { get; }

        string Email { get; }

        TimeSpan EndTime { get; }

        bool FreeAppointment { get; }

        bool IsEventEmail { get; }

        bool IsEventNote { get; }

        bool IsEventSms { get; }

        bool IsEventTodoTask { get; }

        bool IsEventFromClickDoc { get; }

        /// <summary>
        /// Label and MaxPatientNum are the only settable members of IAppointment; every other
        /// member is get-only.
        /// </summary>
        string Label { get; set; }

        int MaxPatientNum { get; set; }

        string Note { get; }
        /// <summary>
        /// An IList getter still lets callers index, add or remove patients unless the
        /// implementation returns a read-only list.
        /// </summary>
        IList<IPatient> Patients { get; }

        string Phone { get; }

        bool PreAppointment { get; }

        bool ClickDocNotifyOff { get; }

        PresenceState PresenceState { get; }

        DateTime PresenceStateDate { get; }

        bool ParticipationConfirmed { get; }

        ParticipationBySmsReply ParticipationBySmsReply { get; }

        bool PrivateEvent { get; }

        AppointmentSource Source { get; }

        bool WebSynchronized { get; }
    }

    public interface IPatient
    {
        string[] DegreePref { get; }

        string[] DegreeSuf { get; }

        string ForeName { get; }

        string Name { get; }

        string PatientAisId { get; }

        string Rc { get; }

        string SureName { get; }

        string ZP { get; }
    }

    public interface ITimeSegmentParams : IDocument
    {
        TimeSpan BeginTime { get; }
        TimeSegmentFace Color { get; }

        TimeSpan EndTime { get; }

        string Label { get; }

        string Note { get; }

        TimeSegmentType Type { get; }

        int UnitTime { get; }
    }

    /// <summary>
    /// Inherits neither IDocument nor IDateSegmentRef, so it carries no Id and no calendar day of
    /// its own.
    /// </summary>
    public interface IWorkingHoursSegment
    {
        Guid[] GlobalActivitiesIDs { get; }

        Guid RuleID { get; }

        string UserID { get; }
    }
}
