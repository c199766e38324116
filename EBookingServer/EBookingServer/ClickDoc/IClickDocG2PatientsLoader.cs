/*
 * Declares a patient-loading contract in which every data method takes a dbid Guid that selects
 * the database, next to the SqlServer, AIS catalog and cache it exposes. It covers searching and
 * paging patients, and fetching them by id lists, by an Rc string or by change since a reference
 * time. It also sets ClickDoc patients as verified, updated or deactivated.
 */
using cz.valvivex.com.EBooking;
using EbookingContract.ClickDoc;
using MSQL;
using System;

namespace EBookingServer.ClickDoc
{
	public interface IClickDocG2PatientsLoader
	{
		IEBookingCache Cache { get; }
		DatabaseAisInfoCatalog DatabaseAisInfoCatalog { get; }
		SqlServer Server { get; }
		void ClickDocDeactivateUnVerifiedPatients(Guid dbid, DateTime RefDate);
		void ClickDocSetVerifiedPatients(Guid dbid, ClickDocPatient[] clickDocPatients);
		void ClickDocUpdatePatients(Guid dbid, ClickDocPatient[] clickDocPatients);
		ClickDocPatient[] GetClickDocPatients(Guid dbid, string[] patAisIds);
		bool ClickDocActivePatientsExist(Guid dbid);
		Patient[] GetPatients(Guid dbid, string searchFragment, string lastPatientName, int number, bool direction);
		Patient[] GetPatientsInfoVector(Guid dbid, string[] patientId);
		Patient[] GetUpdatedPatients(Guid dbid, DateTime refDateTime, bool bypassG2CapabilitiesCache);
		bool G2procIsAvailable(Guid dbid);
		string GetPatientIdByRc(Guid dbid, string patientRc);
	}
}
