/*
 * Extends the shared server settings with a database id, a connection string, an XML manifest and
 * a network type.
 */
using System;
using System.Xml;
namespace EBooking {
    public interface IEMessageUrlResolver : IEmessageInitStruct {
        Guid AisDbid { get; }
        string ConnectionString { get; }
        XmlElement Manifest { get; }
        string NetType { get; }
    }
}
