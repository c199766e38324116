/*
 * Same two absence-marking flags as the ES presenter parent, used here by the patient presenter.
 */
namespace EBooking {
    public interface IPatientAppPresenterParent : System.ComponentModel.INotifyPropertyChanged {
        bool MarkNotPresentButExcusedPatients { get; }
        bool MarkNotPresentNotExcusedPatients { get; }
    }
}
