/*
 * Gives the day note form its data manager.
 */
namespace EBooking {
    public interface IDayNoteFormModelParent : System.ComponentModel.INotifyPropertyChanged {
        EBooking.IDayNoteFormModelDataManager DayNoteFormModelDataManager { get; }
    }
}
