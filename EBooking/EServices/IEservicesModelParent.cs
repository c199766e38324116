/*
 * Owner contract with a settable IsEsPanelOpen flag and G2 patient data request queuing.
 */
namespace EBooking.EServices
{
    public interface IEservicesModelParent
    {
        #region Public Properties

        bool IsEsPanelOpen { get; set; }
        #endregion
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);
    }
}
