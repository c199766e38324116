/*
 * Data contract presenting one patient appointment: the raw AppointmentCli plus a set of
 * string-valued display fields, all serialized as data members.
 */
using System.Runtime.Serialization;

namespace EBooking.G2Contract {
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class PatientAppointmentPresenter {
    [DataMember]
    public cz.valvivex.com.EBooking.AppointmentCli Appointment;

    [DataMember]
    public string AppointmentId { get; set; }

    [DataMember]
    public string AuthorUserID { get; set; }

    [DataMember]
    public string CasObjednavky { get; set; }

    [DataMember]
    public string Cinnost { get; set; }

    [DataMember]
    public string DatumObjednavky { get; set; }

    [DataMember]
    public string DelkaObjednavky { get; set; }

    [DataMember]
    public string JmenoKalendare { get; set; }

    [DataMember]
    public string JmenoLekare { get; set; }

    [DataMember]
    public string PopisObjednavky { get; set; }

    [DataMember]
    public string TypObjednavky { get; set; }

    [DataMember]
    public string ZAMid { get; set; }

    /// <summary>
    /// Pipe-delimited summary of the display fields for tracing. JmenoLekare, AuthorUserID and the
    /// Appointment object are left out.
    /// </summary>
    public override string ToString() {
      return $"PatientAppointmentPresenter|{AppointmentId}|{CasObjednavky}|{Cinnost}|{DatumObjednavky}|{DelkaObjednavky}|{JmenoKalendare}|{PopisObjednavky}|{TypObjednavky}|{ZAMid}";
    }
  }
}
