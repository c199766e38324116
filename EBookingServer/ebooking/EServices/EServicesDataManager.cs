/*
 * Declares two data-access contracts for the EServices side. The larger one covers calendars,
 * activity types, working hours, configuration and appointment requests, and includes
 * XML-in/XML-out commit calls for creating, deleting and updating appointments. The smaller one
 * supplies the working-hour definitions for calendars, users and global activities.
 */
using valvivex.lib;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Xml;

namespace EBooking.EServices
{

    /// <summary>
    /// Extends IIntersectionExistServerImpl, so an implementer must satisfy that contract as well.
    /// </summary>
    public interface IEServicesDataManager : IIntersectionExistServerImpl
    {

        Guid? AssignCalendarToEServicesCalendar(string eServicesCalendar);

        void CancelAppointment(Guid AppointmentId, string reason);

        /// <summary>
        /// Each of the three Commit methods takes and returns a raw XmlElement, so the request and
        /// reply shapes are set by the XML and not by the signature.
        /// </summary>
        XmlElement CommitCreateEsAppointments(XmlElement parameters);
        XmlElement CommitDeleteEsAppointments(XmlElement parameters);
        XmlElement CommitUpdateEsAppointment(XmlElement parameters);
        /// <summary>
        /// Yields the TimeSegmentDefInfo records that Interval expands into concrete dates before a
        /// bound.
        /// </summary>
        IEnumerable<TimeSegmentDefInfo> GenerateInfoForColumnDefinition(DateTime until);
        ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity);
        Calendar[] GetAllCalendars();
        Calendar GetCalendar(Guid calendarId);
        Calendar[] GetCalendars();
        XmlElement GetConfig(Guid dbId, string aisUserId, string computerName);
        IEnumerable<AppointmentRequest> GetEsAppointments(Guid calendarId, DateTime from);

        GlobalActivityDef[] GetGlobalActivitiesByIds(Guid[] globalActIds);

        IEnumerable<AppointmentRequest> GetOpharedEsAppointments();

        IEnumerable<Guid> GetOpharedPreAppointmentIds();
        IEnumerable<KeyValuePair<Guid, string>> GetPendingPreAppointmentIds();
        IEnumerable<EsAppointment> GetUnsynchronizedAppointments(XmlDocument doc, int aisUserId);

        /// <summary>
        /// Takes DateSegmentRef values of the kind Interval.GetDataSegmentRefs builds, each pairing
        /// a calendar id with a date.
        /// </summary>
        TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments);
        void MarkAppointmentAsWebSynchronized(Guid appointmentUid);
        void SetAppointment(Appointment app, Appointment origApp);
        void SetEsAppointment(Appointment appointment, AppointmentRequest rq);
        void SetPreappointmentToFalse(Guid appointmentUid);
        /// <summary>
        /// Reports a match through the bool. It passes back the resolved id and its canceled and
        /// pre-appointment flags through out parameters.
        /// </summary>
        bool TryLookupAppointmentId(string vxAppointmentUid, string appointmentIdA, out Guid appointmentId, out bool canceled, out bool preAppointment);
        void UnCancelAppointment(Guid appointmentId);
    }
    public interface IEServicesWHDataManager
    {
        CalendarWHDef GetCalendarWHDefinition(Guid calendarId);
        GlobalActivityDef[] GetGlobalActivities();

        UserActivityDef[] GetUserActivities(string userid);

        UserWHInfoDef[] GetUserWHInfo(User[] users);
    }


}
