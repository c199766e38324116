/*
 * Declares the internal data-access contract a ClickDoc synchronizer uses against the booking
 * store. It reads calendars, appointments, holidays, patients and activity definitions, and flags
 * records as synchronized or unsynchronized. It also stores the row versions, the consistency
 * window and the local-to-remote id pairs that track sync progress. Because the interface is
 * internal, only this assembly can implement or consume it. The shared IEBookingCache is exposed
 * through Cache alongside the data calls.
 */
using cz.valvivex.com.EBooking;
using EbookingContract.ClickDoc;
using System;
using System.Collections.Generic;

namespace EBookingServer.ClickDoc
{
	internal interface IClickDocDataManager
	{
		IEBookingCache Cache { get; }
		void CancelAppointment(Guid AppointmentId, string reason);
		/// <summary>
		/// Both bounds are nullable, so a caller can pass either, both or neither.
		/// </summary>
		void ClickDocSetAppConsistStatus(DateTime? appconsist_start, DateTime? appconsist_checkedto);
		void DeleteClickDocActivity(Guid ClickDocActivityId);
		Appointment GetAppointmentById(Guid appointmentId);
		/// <summary>
		/// Takes ClickDoc-side appointment strings and returns a dictionary keyed by string with
		/// local appointment Guids as values.
		/// </summary>
		IDictionary<string, Guid> GetAppointmentsByClickDoc(string[] appointmentUids);
		Appointment[] GetAppointmentsWithUnknownPatientFilter(Guid[] calendars, DateTime fromDate, DateTime toDate);
		Calendar[] GetCalendars();
		ClickDocActivityDef[] GetClickDocActivities();
		Appointment[] GetClickDocDirtyAppointments(Guid[] clickDocCalendars);
		ClickDocHoliday[] GetClickDocDirtyHolidays(Guid[] clickDocCalendars);
		ClickDocHoliday GetClickDocHolidayById(Guid clickDocHolidayId);
		ClickDocPatient[] GetClickDocPatients(string[] patAisIds);
		ClickDocPatient[] GetClickDocPatientsByClDoc(string[] patClickDocIds);
		ClickDocPatient[] GetClickDocUnSyncPatients();
		void MarkAppointmentAsClickDocSynchronized(Guid appointmentUid);
		void MarkAppointmentAsClickDocUnSynchronized(Guid appointmentUid);
		void MarkClickDocHolidayAsUnsynchronized(Guid clickDocHolidayId);
		LogEventInfo[] SetEvents(EbookingContract.EventData[] payload);
		void SetAppointment(Appointment app, Appointment origApp);
		void SetClickDocActivity(ClickDocActivityDef clickDocActivity);
		void SetClickDocConfirmationLabelsCheck(LabelLocalRemoteIdPair labelLocalRemoteIdPair);
		void SetClickDocConfirmationPatientsCheck(PatientLocalRemoteIdPair patientLocalRemoteIdPair);
		void SetClickDocHolidaysConfirmationCheck(HolidayLocalRemoteIdPair holidayLocalRemoteIdPair);
		/// <summary>
		/// Each of the three row versions is nullable on its own.
		/// </summary>
		void SetClickDocRowVersions(int? app_row_version, int? person_row_version, int? label_row_version);
		void SetClickDocCorrelatorsAgenda(string agendaData, DateTime dtstamp);
		void SetConfirmationcheck(AppLocalRemoteIdPair appLocalRemoteIdPair);
	}
}
