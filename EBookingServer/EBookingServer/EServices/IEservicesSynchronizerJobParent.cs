/*
 * Declares the calls an eServices synchronizer job makes back into its host, each taking the
 * caller's ILoginInfoServerSide2 login and, where one appointment is meant, its Guid. Reads return
 * all calendars, dirty appointments paired with eServices patient data, and pending requests with
 * recommendations. The Commit calls record accept, adjust, cancel and web-synchronized outcomes.
 */
using cz.valvivex.com.EBooking;
using EBooking.EServices;

namespace EBookingServer.EServices
{
	public interface IEservicesSynchronizerJobParent
	{
		void CancelAppointment(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, System.Guid id);
		/// <summary>
		/// The AppointmentRequest array travels with the id, so one commit can carry several
		/// request records.
		/// </summary>
		void CommitAcceptAppointment(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, System.Guid id, AppointmentRequest[] appointmentXml);
		void CommitAdjustAppointment(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, System.Guid id, AppointmentRequest[] appointmentXml);
		void CommitCancelAppointment(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, System.Guid id);
		void CommitWebSynchronized(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, System.Guid id);
		cz.valvivex.com.EBooking.Calendar[] GetAllCalendars(valvivex.lib.service.ILoginInfoServerSide2 loginInfo);
		AppointmentWitchEsPatient[] GetDirtyAppointments(valvivex.lib.service.ILoginInfoServerSide2 loginInfo);
		AppointmentWithRecomendation[] GetPendingAppointments(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, AppointmentRequest[] pendingAppointments);
	}
}
