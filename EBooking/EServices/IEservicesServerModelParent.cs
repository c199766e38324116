/*
 * Declares what an e-services server model needs from its owner: a panel-open flag, a queue for G2
 * patient-data open requests, and observables for pending appointments, their server results and
 * appointment request operations.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;

namespace EBooking.EServices
{
    public interface IEservicesServerModelParent
    {
        bool IsEsPanelOpen { get; set; }
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);
        IObservable<XmlElement> GetPendingAppointmentsObservable(XmlElement xmlElement);
        IObservable<GetPendingAppointmentsServerResult> GetPendingAppointmentsServerResultObservable();
        IObservable<XmlElement> PerformAppointmentRequestOperationObservable(AppointmentRequestOperation appointmentRequestOperation);
    }
}
