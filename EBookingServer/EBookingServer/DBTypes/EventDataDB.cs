/*
 * Maps a row of ebooking.events, built on ProtocolInfo, and converts it into the contract
 * EventData.
 */
using Dapper.Contrib.Extensions;
using EbookingContract;
using System;
using System.Runtime.Serialization;
using System.Xml;

    namespace EBookingServer.DBTypes
    {
        [Table("ebooking.events")]
        internal class EventDataDB : ProtocolInfo
        {
            public EventData GetEventData()
            {
                // Copies the properties declared here along with AisAuthUserId, Author, CompName,
                // ProtocolDateTime, ProtocolType and ShortText, which come from ProtocolInfo.
                // EventDetailData is the same XmlElement object, not a copy.
                return new EventData()
                {
                    EventDetailData = EventDetailData,
                    AisAuthUserId = AisAuthUserId,
                    Author = Author,
                    CompName = CompName,
                    ProtocolDateTime = ProtocolDateTime,
                    ProtocolType = ProtocolType,
                    ShortText = ShortText,
                    EventTypeId = EventTypeId,
                    Id = Id,
                    Time = Time,
                    UserId = UserId,
                    SourceId = SourceId,
                    SourceType = SourceType
                };
            }

            [DataMember]
            public XmlElement EventDetailData { get; set; }
            [DataMember]
            public Guid EventTypeId { get; set; }
            [DataMember]
            public Guid Id { get; set; }
            [DataMember]
            public Guid SourceId { get; set; }
            [DataMember]
            public string SourceType { get; set; }

            [DataMember]
            public string Time { get; set; }
            [DataMember]
            public int? UserId { get; set; }
        }
    }
