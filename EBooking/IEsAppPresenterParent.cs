/*
 * Two flags that tell the ES appointment presenter which absent patients to mark.
 */
namespace EBooking {
    public interface IEsAppPresenterParent : System.ComponentModel.INotifyPropertyChanged {
        bool MarkNotPresentButExcusedPatients { get; }
        bool MarkNotPresentNotExcusedPatients { get; }
    }
}
