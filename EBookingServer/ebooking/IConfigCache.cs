/*
 * Get and set contract for an XmlElement configuration keyed by the combination of database id,
 * aisUserId and computer name.
 */
using EbookingContract;
using System;
using System.Collections.Concurrent;
using System.Runtime.Caching;
using System.Xml;

namespace EBooking
{
    public interface IConfigCache
    {
        XmlElement GetConfig(Guid dbId, string aisUserId, string computerName);
        void SetConfig(Guid dbId, string aisUserId, string computerName, XmlElement config);
    }
}
