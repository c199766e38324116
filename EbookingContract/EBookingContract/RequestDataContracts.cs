/*
 * Service message contracts: an event exchange pairing EventData with a Response and a user id, a
 * query for events by source id and source type with an array result, and an empty user-config
 * request.
 */
using System;
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class EBookingEvent
    {
        [DataMember]
        public EventData Rq { get; set; }
        [DataMember]
        public Response Rs { get; set; }
        [DataMember]
        public int UserId;
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class GetEventsBySourceRequest
    {
        [DataMember]
        public Guid SourceId;
        [DataMember]
        public string SourceType;
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class GetEventsBySourceResponse
    {
        [DataMember]
        public EventData[] events;
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class GetUserConfigRequest
    {
    }
}
