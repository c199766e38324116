/*
 * Day note persistence: delete a note by date, save a note, and get an observable that yields the
 * notes for a set of days.
 */
namespace EBooking {
    public interface IDayNoteFormModelDataManager {
        System.Version ServerVersion { get; }
        void DeleteNoteFromDb(System.DateTime date);
        System.IObservable<EbookingContract.DayNote[]> GetDayNoteByDatesObservable(System.DateTime[] days);
        void SaveNoteToDb(EbookingContract.DayNote dayNote);
    }
}
