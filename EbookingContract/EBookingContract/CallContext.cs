/*
 * Data contracts that wrap a payload of any reference type together with a caller context holding
 * the computer name and user id.
 */
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class CallContext
    {
        [DataMember]
        public string ComputerName;
        [DataMember]
        public int UserId;
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class CallRequest<PayloadT> where PayloadT : class
    {
        [DataMember]
        public CallContext Context;
        [DataMember]
        public PayloadT Payload;
    }
}
