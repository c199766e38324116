/*
 * Data contract carrying three arrays (appointment, calendar and doctor references) serialized
 * together as one selection.
 */
using System.Runtime.Serialization;

namespace EBooking.G2Contract {
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class AppointmentSubset {
    [DataMember]
    public AppointmentRef[] AppointmentIds;
    [DataMember]
    public CalendarRef[] CalendarIds;
    [DataMember]
    public DoctorRef[] DoctorIds;
  }
}
