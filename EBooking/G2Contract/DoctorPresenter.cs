/*
 * Data contract describing a doctor in serialized output: three string identifiers plus the
 * associated User object.
 */
using System.Runtime.Serialization;
using cz.valvivex.com.EBooking;

namespace EBooking.G2Contract {
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class DoctorPresenter {
    [DataMember]
    public string Id;
    [DataMember]
    public string G2DoktorId;
    [DataMember]
    public string AisDbId;
    [DataMember]
    public User User;
  }
}
