/*
 * Data-contract working-hours exception kinds; each member carries EnumMember so it can be
 * serialized.
 */
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public enum WHExceptionType
    {
        [EnumMember]
        ONE_SOURCE,
        [EnumMember]
        SOME_SOURCES,
        [EnumMember]
        ALL_INSTITUTION,
        [EnumMember]
        RIDING
    }
}
