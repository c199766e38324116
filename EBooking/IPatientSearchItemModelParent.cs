namespace EBooking
{
    /// <summary>
    /// Owner of the rows of the patient search (PatientSearchModel).
    /// </summary>
    public interface IPatientSearchItemModelParent
    {
    }
}
