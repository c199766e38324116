/*
 * Data contract wrapping one appointment Guid as a serialized reference.
 */
using System;
using System.Runtime.Serialization;

namespace EBooking.G2Contract {
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class AppointmentRef {
    [DataMember]
    public Guid AppointmentId;
  }
}
