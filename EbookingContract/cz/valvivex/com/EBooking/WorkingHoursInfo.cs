/*
 * Serializable carrier of an invalid-rules XML element and a migration-needed flag.
 */
using System.Xml;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class WorkingHoursInfo
    {
        [DataMember]
        public XmlElement EsInvalidRules { get; set; }
        [DataMember]
        public bool MigrationNeeded { get; set; }
    }
}
