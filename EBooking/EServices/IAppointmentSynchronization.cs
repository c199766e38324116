/*
 * Contract that builds a Json.NET JObject parameter from a vxInstitutionUid string.
 */
using Newtonsoft.Json.Linq;

namespace EBooking.EServices
{
    public interface IAppointmentSynchronization
    {
        JObject GenerateCreateEsAppointmentsParam(string vxInstitutionUid);
    }
}
