/*
 * Extends patient search data access with the calendar list, appointment cancellation, to-do tasks
 * by appointment id, appointments returned for an XmlElement query, and a role permission check
 * given the original appointment, the new appointment and a calendar id.
 */
namespace EBooking
{
    using System;
    using System.ServiceModel;

    using EbookingContract;

    using cz.valvivex.com.EBooking;

    using System.Xml;

    public interface IPatientSummaryDataManager : IPatientSearchDataManager
    {
        cz.valvivex.com.EBooking.Calendar[] Calendars { get; }

        void CancelAppointment(cz.valvivex.com.EBooking.AppointmentCli appointment);

        ToDoTask[] GetToDoTasksByApp(System.Guid appId);



        cz.valvivex.com.EBooking.AppointmentCli[] GetAppointmentsByXml(System.Xml.XmlElement xmlElement);


        PermissionResponse IsLoggedUserInRole(PermissionRole role, cz.valvivex.com.EBooking.AppointmentCli origApp, cz.valvivex.com.EBooking.AppointmentCli newApp, System.Guid calendarID);
    }
}
