using System;
using System.Linq;
using System.Runtime.Serialization;
using cz.valvivex.com.EBooking;

namespace EBooking.G2Contract {
  /// <summary>
  /// One appointment of the daily schedule per doctor (DenniRozpisDleDoktoru) handed to the host: when, how
  /// long, what, for which patient (label built by the appointment label settings) and the host's queue entries.
  /// </summary>
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class AppointmentRozpisPresenter {
    public AppointmentRozpisPresenter(Appointment app, IAppointmentConfig config, G2QueueItem[] g2QueueItems) {
      AppointmentId = app.Id;
      CalendarId = app.CalendarId;
      DatumObjednavky = app.Date.ToString("yyyy-MM-dd");
      CasObjednavky = app.BeginTime.ToString("hh\\:mm");
      DelkaObjednavky = ((int)app.EndTime.Subtract(app.BeginTime).TotalMinutes).ToString();
      Cinnost = app.Activity;
      PopisObjednavky = app.Label;
      TypObjednavky = app.Color.ToString();
      Zruseno = app.Canceled;
      var patient = app.Patients?.FirstOrDefault();
      if (patient != null) {
        PacId = patient.PatientAisId;
        Pacient = CxLibrary.Patient.BuildLabel(patient, config);
      }
      G2QueueItems = g2QueueItems;
    }

    [DataMember]
    public Guid AppointmentId;
    [DataMember]
    public Guid CalendarId;
    [DataMember]
    public string DatumObjednavky;
    [DataMember]
    public string CasObjednavky;
    [DataMember]
    public string DelkaObjednavky;
    [DataMember]
    public string Cinnost;
    [DataMember]
    public string PopisObjednavky;
    [DataMember]
    public string TypObjednavky;
    [DataMember]
    public bool Zruseno;
    [DataMember]
    public string PacId;
    [DataMember]
    public string Pacient;
    [DataMember]
    public G2QueueItem[] G2QueueItems;
  }
}
