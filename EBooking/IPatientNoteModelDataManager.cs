/*
 * Patient note data access on top of IPatientNoteFormModelDataManager: set or delete a note, a
 * nullable flag, the server version and an observable lookup by user ids.
 */
namespace EBooking
{
    using System;
    using System.ServiceModel;

    using EbookingContract;

    public interface IPatientNoteModelDataManager:IPatientNoteFormModelDataManager
    {
        Boolean? PatientNote { get; }

        
        Version ServerVersion { get; }


        void DeletePatientNote(string userId);

        
        IObservable<PatientNote[]> GetPatientNoteByUsersIdObservable(string[] usersId);


        void SetPatientNote(PatientNote dayNote);
    }
}
