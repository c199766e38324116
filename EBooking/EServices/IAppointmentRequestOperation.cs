/*
 * Contract for queuing a G2 patient data request, focusing an AppointmentRequest and performing an
 * AppointmentRequestOperation.
 */
namespace EBooking.EServices
{
    public interface IAppointmentRequestOperation
    {
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);
        void FocusSelectedAppointment(AppointmentRequest appointmentUid);
        void PerformAppointmentRequestOperation(AppointmentRequestOperation appointmentRequestOperation);
    }
}
