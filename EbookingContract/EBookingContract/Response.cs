/*
 * Empty data contract used as EBookingEvent's response part.
 */
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class Response
    {
    }
}
