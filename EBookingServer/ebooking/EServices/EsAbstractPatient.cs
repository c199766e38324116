/*
 * Picks which kind of patient an appointment refers to, from either an appointment JSON token or
 * an AppointmentRequest. Both factories use the same order: a patient with a non-blank own uid
 * becomes an EsPatient; otherwise a non-blank broker uid gives an EsPatientWithBroker; otherwise
 * an EsWithoutPatient. Neither factory returns null, and the protected constructor limits
 * instances to derived types.
 */
using Newtonsoft.Json.Linq;

namespace EBooking.EServices
{
  public abstract class EsAbstractPatient
  {
    /// <summary>
    /// A missing token leaves its field null, so absent JSON values fall through to the next case
    /// instead of failing.
    /// </summary>
    public static EsAbstractPatient CreateFromAppointmentJson(JToken appJson)
    {
      EsAbstractPatient patient = null;

      //patient included in json ?
      string vxpatientuid = null;
      var patientVxuidToken = appJson.SelectToken("patient.vxpatientuid");
      if (patientVxuidToken != null)
      {
        vxpatientuid = patientVxuidToken.Value<string>();
      }
      if (!string.IsNullOrWhiteSpace(vxpatientuid))
      {
        // A patient uid here takes priority, so any broker data in the same JSON is ignored.
        patient = new EsPatient(vxpatientuid);
      }

      //partialy filled patient with broker ?
      if (patient == null)
      {
        string lastName = null;
        string firstName = null;
        string dayofbirthRaw = null;
        string vxpatientuidBroker = null;

        var lastNameToken = appJson.SelectToken("patient.lastname");
        if (lastNameToken != null)
        {
          lastName = lastNameToken.Value<string>();
        }

        var firstNameToken = appJson.SelectToken("patient.firstname");
        if (firstNameToken != null)
        {
          firstName = firstNameToken.Value<string>();
        }

        var dayOfBirthRawToken = appJson.SelectToken("patient.dayofbirth");
        if (dayOfBirthRawToken != null)
        {
          dayofbirthRaw = dayOfBirthRawToken.Value<string>();
        }

        var vxpatientuidBrokerToken = appJson.SelectToken("broker.vxpatientuid");
        if (vxpatientuidBrokerToken != null)
        {
          vxpatientuidBroker = vxpatientuidBrokerToken.Value<string>();
        }

        // Only the broker uid is checked; first name, last name and birth date may still be null
        // in the result, unlike the request path below.
        if (!string.IsNullOrWhiteSpace(vxpatientuidBroker))
        {
          patient = new EsPatientWithBroker(vxpatientuidBroker, firstName, lastName, dayofbirthRaw);
        }
      }


      //create EsWithoutPatient
      if (patient == null)
      {
        patient = new EsWithoutPatient();
      }


      return patient;
    }

    /// <summary>
    /// For example, a request with a blank Vxpatientuid, a broker uid and names but no
    /// DayofbirthRaw yields an EsWithoutPatient.
    /// </summary>
    public static EsAbstractPatient CreateFromAppointmentRequest(AppointmentRequest app)
    {
      EsAbstractPatient patient = null;

      //patient included in request ?

      if (!(string.IsNullOrWhiteSpace(app.Vxpatientuid)))
      {
        patient = new EsPatient(app.Vxpatientuid);
      }

      //partialy filled patient with broker ?
      if (patient == null)
      {
        // All four broker fields must be non-blank here, a stricter rule than the JSON factory
        // applies.
        if (!(string.IsNullOrWhiteSpace(app.BrokerVxPatientUid)) &&
          !(string.IsNullOrWhiteSpace(app.Firstname)) &&
          !(string.IsNullOrWhiteSpace(app.Lastname)) &&
          !(string.IsNullOrWhiteSpace(app.DayofbirthRaw))
          )
        {
          patient = new EsPatientWithBroker(app.BrokerVxPatientUid, app.Firstname, app.Lastname, app.DayofbirthRaw);
        }
      }


      //create EsWithoutPatient
      if (patient == null)
      {
        patient = new EsWithoutPatient();
      }


      return patient;
    }


    protected EsAbstractPatient()
    {
    }

  }
}
