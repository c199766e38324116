/*
 * Groups a calendar id and an institution id and key as three strings for data contract transfer.
 */
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class EServicesInfo
    {
        [DataMember()]
        public string EservicesCalendarId { get; set; }

        [DataMember()]
        public string VxInstitutionId { get; set; }
        
        [DataMember()]
        public string VxInstitutionKey { get; set; }

    }
}
