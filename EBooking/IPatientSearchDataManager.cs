/*
 * Data access behind patient search: config, appointments matching a label fragment within given
 * calendars, optionally future only, patient lookup by single or batched aisPatId, a row-limited
 * patient search and asynchronous note and presence lookups.
 */
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    using EbookingContract;

    public interface IPatientSearchDataManager
    {
        IConfig Config { get; }

        cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps);

        cz.valvivex.com.EBooking.Patient GetPatientInfo(Int32 aisPatId);

        cz.valvivex.com.EBooking.Patient[] GetPatientsInfo(Int32[] aisPatIds);

        IObservable<PatientNote[]> GetPatientNoteByUsersIdObservable(string[] usersId);

        /// <summary>
        /// Takes a search fragment, edgePatName, a row count and a bool direction.
        /// </summary>
        List<PatientSearchItemData> GetPatients(string searchFragment, String edgePatName, int numberRows, bool direction);

        IObservable<List<PatientPresence>> GetPatientsPresence(string[] patientIds);
    }
}
