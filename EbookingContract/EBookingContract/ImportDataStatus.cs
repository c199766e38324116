/*
 * Data-contract import state; each value needs EnumMember to be serialized.
 */
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public enum ImportDataStatus
    {
        [EnumMember]
        RUNNING,
        [EnumMember]
        DONE,
        [EnumMember]
        FAILED,
        [EnumMember]
        NONE
    }
}
