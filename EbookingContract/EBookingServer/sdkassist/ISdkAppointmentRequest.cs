/*
 * Extends the receipt fields with request data: status, type, patient identity and contacts,
 * physician and times. Every value is a string, including DateRaw, DayofbirthRaw, Time and Until,
 * so callers parse dates and times themselves.
 */
namespace EBookingServer.sdkassist
{
    public interface ISdkAppointmentRequest : ISdkAppointmentReceipt
    {
        string Appointmentstatus { get; }
        string AppointmentType { get; }
        string AppointmentTypeID { get; }
        string DateRaw { get; }
        string DayofbirthRaw { get; }
        string BrokerVxPatientUid { get; }
        string Emailaddress { get; }
        string Firstname { get; }
        string Lastname { get; }
        string Mobilenumber { get; }
        string PatientAisId { get; }
        string PatientNote { get; }
        string PatientTitle { get; }
        string Phonenumber { get; }
        string Physician { get; }
        string PhysicianIdentifierId { get; }
        string Sex { get; }
        string Time { get; }
        string Until { get; }
        string Vxpatientnumber { get; }
        string Vxpatientuid { get; }
    }
}
