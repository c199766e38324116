/*
 * Data contract for a message event: its date, id, status and user, plus the id, result and date
 * of a reply SMS, serialized under a fixed XML namespace.
 */
using System;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace ECommunicationServerService.eMessage
{
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class EmessageEventDoc
  {
    [DataMember]
    public System.DateTime Date { get; set; }

    [DataMember]
    public System.Guid Id { get; set; }

    [DataMember]
    public string Status { get; set; }

    [DataMember]
    public int UserId { get; set; }

    [DataMember]
    public System.Guid ReplySmsId { get; set; }

    [DataMember]
    public string ReplySmsResult { get; set; }

    [DataMember]
    public System.DateTime ReplySmsDate { get; set; }
  }
}
