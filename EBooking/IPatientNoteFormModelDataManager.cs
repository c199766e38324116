/*
 * Patient note storage: the server version, an observable of notes for a set of user ids, and
 * saving one note.
 */
namespace EBooking {
    public interface IPatientNoteFormModelDataManager {
        System.Version ServerVersion { get; }
        System.IObservable<EbookingContract.PatientNote[]> GetPatientNoteByUsersIdObservable(string[] usersId);
        void SetPatientNote(EbookingContract.PatientNote PatientNote);
    }
}
