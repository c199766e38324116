/*
 * Parent of the embedded ES summary. It extends IEmbededChildModel itself, so it also receives the
 * registration callback. It supplies calendars, the data manager, presence config, a stream of
 * pending-apps button clicks, and appointment selection.
 */
namespace EBooking {
    public interface IEsSummaryEmbededModelParent : System.ComponentModel.INotifyPropertyChanged, EBooking.IEmbededChildModel {
        cz.valvivex.com.EBooking.Calendar[] ActiveCalendars { get; }
        EBooking.IEsSummaryDataManager EsSummaryDataManager { get; }
        System.IObservable<object> PendingAppsButtonClickedObservable { get; }
        EBooking.IPresenceConfig PresenceConfig { get; }
        void SelectAppointment(CalendarCntl.Contract.IAppointment appointment);
    }
}
