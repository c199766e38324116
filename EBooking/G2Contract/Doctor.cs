using System.Runtime.Serialization;

namespace EBooking.G2Contract {
  /// <summary>
  /// A doctor (calendar owner) of the daily schedule with his appointments of the day.
  /// </summary>
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class Doctor : DoctorPresenter {
    [DataMember]
    public AppointmentRozpisPresenter[] Appointments;
  }
}
