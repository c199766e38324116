using System;
using System.Globalization;
using System.Runtime.Serialization;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking.G2Contract {
  /// <summary>
  /// Daily schedule per doctor ("denní rozpis dle doktorů") the host asks for with GetG2FuncObserver.
  /// </summary>
  [DataContract(Namespace = "http://cz.valvivex.com/")]
  public class DenniRozpisDleDoktoru {
    [DataMember]
    public Guid AisDbId;
    [DataMember]
    public Calendar[] Calendars;
    [DataMember]
    public DateTime Datum;

    [DataMember]
    public string DatumText {
      get { return Datum.ToString("D", CultureInfo.CurrentCulture); }
      set { }
    }

    [DataMember]
    public Doctor[] Doctors;
  }
}
