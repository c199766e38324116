/*
 * Server contract for e-services, layered on IHolidayServer. Four reads use the Begin and End
 * asynchronous pattern: each Begin call takes an AsyncCallback and a state object and returns an
 * IAsyncResult that must go to the End call of the same name to obtain the result. The calendar
 * definition and the pending and ES appointments come back as XmlElement, and service info comes
 * back as EServicesInfo. The Commit calls are synchronous and take and return XmlElement, except
 * CommitPendingAppointment, which returns an object.
 */
namespace EBooking.EServices
{
    using System;
    using System.Xml;

    using cz.valvivex.com.EBooking;

    public interface IEservicesServer : IHolidayServer
    {
        #region Public Methods and Operators

        IAsyncResult BeginGenerateEservicesCalendarDefinition(XmlElement parameters, AsyncCallback callback, object asyncState);

        IAsyncResult BeginGetEsAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState);

        IAsyncResult BeginGetEServicesInfo(AsyncCallback callback, object asyncState);

        IAsyncResult BeginGetPendingAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId, AsyncCallback callback, object asyncState);

        XmlElement CommitCreateEsAppointments(XmlElement parameters);

        XmlElement CommitDeleteEsAppointments(XmlElement parameters);

        /// <summary>
        /// Pending appointments are identified by uid, with an OperationType and the appointment
        /// XML, plus the same user, computer and client values the Begin reads take.
        /// </summary>
        Object CommitPendingAppointment(string appointmentUid, OperationType operation, XmlElement appointmentXml, int aisUserId, string compName, string clientId);

        XmlElement CommitUpdateEsAppointment(XmlElement parameters);

        XmlElement EndGenerateEservicesCalendarDefinition(IAsyncResult asyncResult);

        XmlElement EndGetEsAppointments(IAsyncResult asyncResult);

        EServicesInfo EndGetEServicesInfo(IAsyncResult asyncResult);

        XmlElement EndGetPendingAppointments(IAsyncResult asyncResult);

        #endregion
    }
}
