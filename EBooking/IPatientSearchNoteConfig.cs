/*
 * Nullable patient search note flag, so callers must handle null besides true and false.
 */
namespace EBooking
{
    public interface IPatientSearchNoteConfig
    {
        #region Properties

        bool? PatientSearchNoteDissabled { get; }

        #endregion
    }
}
