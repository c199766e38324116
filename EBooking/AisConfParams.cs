namespace EBooking
{
    /// <summary>
    /// Configuration parameters of the AIS (the host practice system) a patient model is given through
    /// IPatientConfig. Nothing in the client reads a parameter of it yet.
    /// </summary>
    public class AisConfParams
    {
    }
}
