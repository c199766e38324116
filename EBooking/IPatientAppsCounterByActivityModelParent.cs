/*
 * Inputs for counting a patient's appointments by activity: the selected activity and patient ids,
 * a display flag, and appointment and calendar queries.
 */
namespace EBooking {
    public interface IPatientAppsCounterByActivityModelParent : System.ComponentModel.INotifyPropertyChanged {
        string SelectedActivity { get; }
        string SelectedPatientId { get; }
        bool ShowPatientActivityCount { get; }
        /// <summary>
        /// Appointments are queried with an XML element parameter and arrive through an observable.
        /// </summary>
        System.IObservable<cz.valvivex.com.EBooking.AppointmentCli[]> GetAppointmentsByXmlObservable(System.Xml.XmlElement xmlParam);
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Calendar> GetCalendars(bool activeOnly);
    }
}
