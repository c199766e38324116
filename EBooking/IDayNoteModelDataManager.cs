/*
 * Redeclares every base member with the same signature, which hides the inherited ones; one public
 * implementation satisfies both interfaces.
 */
namespace EBooking {
    public interface IDayNoteModelDataManager : EBooking.IDayNoteFormModelDataManager {
        System.Version ServerVersion { get; }
        void DeleteNoteFromDb(System.DateTime day);
        System.IObservable<EbookingContract.DayNote[]> GetDayNoteByDatesObservable(System.DateTime[] days);
        void SaveNoteToDb(EbookingContract.DayNote dayNote);
    }
}
