/*
 * Declares a client for the remote appointment service that exposes the server version, session
 * id, and institution id and key. Its calls create, accept, reject and adjust appointments, and
 * read the pending appointments or their count for one calendar id. Every call returns an EsError,
 * data results arrive through out parameters, and writes take a skipNotification flag.
 */
using EBooking.EServices;
using ebooking.web.services.aisDat1;

namespace EBookingServer.g3assist
{
	public interface ILifeClient
	{
		string ServerVersion { get; }
		string SessionId { get; }
		string VxInstitutionId { get; }
		string VxInstitutionKey { get; }

		EsError acceptAppointments(appointmentReceipt[] appointmentReceipts, bool skipNotification);
		EsError adjustAppointment(appointmentReceipt originalAppointmentReceipt, appointment adjustedAppointment, bool skipNotification);
		EsError createAppointments(appointment[] appointments, bool skipNotification, out appointmentReceipt[] appointmentReceipts);
		EsError getPendingAppointmentCount(string calendarId, out int appointmentCount);
		EsError getPendingAppointments(string calendarId, out appointment[] appointments);
		EsError rejectAppointments(appointmentReceipt[] appointmentReceipts, bool skipNotification);

	}
}
