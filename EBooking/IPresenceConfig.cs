/*
 * Presence marking settings on top of the patient search note flag: for excused and for unexcused
 * absence, whether to mark, how many last appointments count and a minimum absence count.
 */
namespace EBooking
{
    public interface IPresenceConfig : IPatientSearchNoteConfig
    {
        #region Properties

        bool MarkNotPresentButExcusedPatients { get; }

        bool MarkNotPresentNotExcusedPatients { get; }

        int NotPresentButExcusedAmountLastApps { get; }

        int NotPresentButExcusedMinAmountOfAbsences { get; }

        int NotPresentNotExcusedAmountLastApps { get; }

        int NotPresentNotExcusedMinAmountOfAbsences { get; }

        #endregion
    }
}
