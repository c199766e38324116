/*
 * Extends the protocol record with event fields: an event type id, its own and a source id, a
 * source type text, a time text, an optional user id and XML detail.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using cz.valvivex.com.EBooking;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class EventData : ProtocolInfo
    {
        [DataMember] public XmlElement EventDetailData { get; set; }
        [DataMember] public Guid EventTypeId { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid SourceId { get; set; }
        [DataMember] public string SourceType { get; set; }
        [DataMember] public string Time { get; set; }
        [DataMember] public int? UserId { get; set; }

        /// <summary>
        /// Only the first five values carry labels. The rest follow unlabelled and pipe-separated
        /// in argument order, mixing inherited fields, UserId, Time and the computed ToolTipText.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format(
                              "EventType:{0}|EventDetailData:{1}|Id:{2}|SourceId:{3}|SourceType:{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}|{12}|{13}",
                              EventTypeId, EventDetailData, Id, SourceId, SourceType, AisAuthUserId,
                              Author, CompName, UserId, ProtocolDateTime, ProtocolType, ShortText, Time, ToolTipText);
        }
    }
}
