/*
 * Data contract wrapping one calendar Guid as a serialized reference.
 */
using System;
using System.Runtime.Serialization;

namespace EBooking.G2Contract {
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class CalendarRef {
    [DataMember]
    public Guid CalendarId;
  }
}
