/*
 * Read-only database id, XML manifest and server address used for initialization.
 */
using System;
using System.Xml;

namespace EBooking
{
    public interface IInitializeDoc
    {
        Guid AisDbid { get; }
        XmlElement Manifest { get; }
        string ServerName { get; }
        string ServerPort { get; }
    }
}
