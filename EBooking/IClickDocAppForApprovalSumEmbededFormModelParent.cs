/*
 * Parent contract for the embedded summary of appointments awaiting approval. Data arrives as
 * observables: one publishes invalidated date segment refs, and another yields the pending
 * appointments for the given calendar ids. Accept and reject act on an appointment id that the
 * caller passes in.
 */
namespace EBooking {
    public interface IClickDocAppForApprovalSumEmbededFormModelParent : System.ComponentModel.INotifyPropertyChanged{
        System.IObservable<cz.valvivex.com.EBooking.DateSegmentRef[]> InvalidatedDateSegmentRefs { get; }
        EbookingContract.IMainWindowStateConfig MainWindowStateConfig { get; }
        cz.valvivex.com.EBooking.Calendar[] SelCalens { get; }
        bool ViewNoteLightVersion { get; set; }
        bool ForbidClickDocAppApproval { get; }
        bool CloseOpenedEmebededForm();
        System.IObservable<cz.valvivex.com.EBooking.Appointment[]> GetClickDocAppsForApprovalObservable(System.Guid[] calendars);
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Calendar> GetCalendars(bool activeOnly);
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);
        void EnqueueG2TakePatientDataRequest(string g2PatientId);
        /// <summary>
        /// Takes an explicit id, unlike the detail parent, whose accept and reject take no id.
        /// </summary>
        void AcceptCurrentClickDocAppForApproval(System.Guid appId);
        void RejectCurrentClickDocAppForApproval(System.Guid appId, string reason);
        void SelectAppointment(CalendarCntl.Contract.IAppointment appointment);
        cz.valvivex.com.EBooking.AppointmentCli GetAppointmentById(System.Guid appointmentId);
    }
}
