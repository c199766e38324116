/*
 * Supplies an e-message manager with AIS and e-message connection settings, config, server
 * version, SMS mode and selected activities, appointments with contacts, calendars, users, event
 * submission and client-side SMS status exchange.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;

namespace EBooking.eMessage
{
    public interface IEMessageManagerParent: IEMessageManagerServerParent
    {
        Guid AisDbId { get; }
        string AisType { get; }
        string AisUrl { get; }
        int AisUserId { get; }
        /// <summary>
        /// Typed as object, so callers must cast it to use it.
        /// </summary>
        object AlcatrazService { get; }
        IEMessageManagerConfig EMessageManagerConfig { get; }
        string EMessageUrl { get; }

        /// <summary>
        /// Inicializacni strukta pro nacitani dat.
        /// </summary>
        System.Xml.XmlElement InitializeElement { get; }

        System.Version ServerVersion { get; }
        bool SmsInAutoMode { get; }
        string[] SmsSelectedActivities { get; }

        /// <summary>
        /// Selects appointments by date segments; the nullable flag leaves including deleted ones
        /// unspecified when null.
        /// </summary>
        List<AppointmentCli> GetAppointmentsWithContact(IEnumerable<CalendarCntl.Contract.IDateSegmentRef> dateSegments, bool? includeDeleted);
        /// <summary>
        /// Overload that selects appointments by their ids instead of by date segments.
        /// </summary>
        List<AppointmentCli> GetAppointmentsWithContact(List<Guid> appsID);
        Calendar GetCalendarById(Guid id);
        List<User> GetUsers(int aisUserId, string compName);
        void SetEvents(EventData[] rqs);

        /// <summary>
        /// Pairs with SetSmsStatusesOnClient: one returns SMS ids whose status is to be checked,
        /// the other takes status data back as XML.
        /// </summary>
        Guid[] GetSmsForStatusCheckOnClient();
        void SetSmsStatusesOnClient(System.Xml.XmlElement smsDataXml);
    }
}
