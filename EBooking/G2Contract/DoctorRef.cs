/*
 * Data contract carrying one doctor's string identifier for serialization.
 */
using System.Runtime.Serialization;

namespace EBooking.G2Contract {
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class DoctorRef {
    [DataMember]
    public string DoctorId;
  }
}
