/*
 * Calls the approval-detail view uses on the selected appointment: accept it, reject it with a
 * reason, or open or take its patient.
 */
namespace EBooking {
    public interface IClickDocAppForApprovalDetailModelParent : System.ComponentModel.INotifyPropertyChanged {
        bool IsModifyMode { get; }
        cz.valvivex.com.EBooking.Appointment SelectedApp { get; }
        bool ViewNoteLightVersion { get; set; }
        bool ForbidClickDocAppApproval { get; }
        /// <summary>
        /// Both patient calls return text through an out parameter for the caller to display.
        /// </summary>
        void PatientOpenForCurrentClickDocAppForApproval(out string messageForDisplay);
        void PatientTakeForCurrentClickDocAppForApproval(out string messageForDisplay);
        void AcceptCurrentClickDocAppForApproval();
        void RejectCurrentClickDocAppForApproval(string reason);
        cz.valvivex.com.EBooking.Calendar GetSelectedAppCalendar();
    }
}
