/*
 * Turns eBooking domain objects into Json.NET JObject trees that make up an event's detail. The
 * appointment serializer is the building block: the change-info and log-event serializers each
 * call it and then append user, timestamp, calendar name and owner fields to the returned object.
 * Repeated items (patients, ES appointments, log events) are stored as objects keyed "1", "2", …
 * rather than as JSON arrays. The owner id only passes through when it is a non-blank id that
 * EBookingToolbox does not report as a native eBooking calendar; otherwise an empty string is
 * written.
 */
using valvivex.servermanager;
using cz.valvivex.com.EBooking;
using EBookingServer;
using EBookingServer.g3assist;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Xml;

namespace EBooking
{
    /// <summary>
    /// Trida pro serializaci ruznych objektu na JObject.
    /// Slouzi pro vytvoreni detailu eventu.
    /// </summary>
    public class MSerializer
    {
        #region Serializers

        /// <summary>
        /// Nearly every scalar goes through string.Format("{0}"), so each value is written as a
        /// string: booleans become "True"/"False" and null values become "". Date is the exception
        /// and uses the "s" sortable format.
        /// </summary>
        public static JObject ToJson(cz.valvivex.com.EBooking.Appointment appointment)
        {
            var jobj = new JObject();
            jobj.Add(new JProperty("Activity", string.Format("{0}", appointment.Activity)));
            jobj.Add(new JProperty("BeginTime", string.Format("{0}", appointment.BeginTime)));
            jobj.Add(new JProperty("CalendarId", string.Format("{0}", appointment.CalendarId)));
            jobj.Add(new JProperty("Canceled", string.Format("{0}", appointment.Canceled)));
            jobj.Add(new JProperty("Color", string.Format("{0}", appointment.Color)));
            jobj.Add(new JProperty("Date", appointment.Date.ToString("s"))); //Format iso8601 s=2018-03-29T10:20:30
            jobj.Add(new JProperty("Duration", string.Format("{0}", appointment.Duration)));
            jobj.Add(new JProperty("EndTime", string.Format("{0}", appointment.EndTime)));
            jobj.Add(new JProperty("FreeAppointment", string.Format("{0}", appointment.FreeAppointment)));
            jobj.Add(new JProperty("Id", string.Format("{0}", appointment.Id)));
            jobj.Add(new JProperty("Label", string.Format("{0}", appointment.Label)));
            jobj.Add(new JProperty("MaxPatientNum", string.Format("{0}", appointment.MaxPatientNum)));
            jobj.Add(new JProperty("Note", string.Format("{0}", appointment.Note)));
            jobj.Add(new JProperty("PreAppointment", string.Format("{0}", appointment.PreAppointment)));
            jobj.Add(new JProperty("ClickDocNotifyOff", string.Format("{0}", appointment.ClickDocNotifyOff)));
            jobj.Add(new JProperty("PrimaryAppointment", string.Format("{0}", appointment.PrimaryAppointment)));
            jobj.Add(new JProperty("PrivateEvent", string.Format("{0}", appointment.PrivateEvent)));
            jobj.Add(new JProperty("Source", string.Format("{0}", appointment.Source)));
            jobj.Add(new JProperty("WebSynchronized", string.Format("{0}", appointment.WebSynchronized)));
            jobj.Add(new JProperty("PresenceState", string.Format("{0}", appointment.PresenceState)));
            jobj.Add(new JProperty("ParticipationConfirmed", string.Format("{0}", appointment.ParticipationConfirmed)));
            // The "Patients" object is only added when there is at least one patient, so consumers
            // must allow it to be missing.
            if (appointment.Patients.Count > 0)
            {
                var jobjPatient = new JObject();
                jobj.Add(new JProperty("Patients", jobjPatient));
                var i = 1;
                // Keys start at 1, so two patients give {"1":"aisId|rc|name","2":"…"}.
                foreach (var patientInfo in appointment.Patients)
                {
                    //identifikátor v centrálním registru | rodné číslo | jméno a příjmení pacienta.
                    jobjPatient.Add(i.ToString(), string.Format("{0}|{1}|{2}", patientInfo.PatientAisId, patientInfo.Rc, patientInfo.Name));
                    i++;
                }
            }
            if (appointment.EsAppointments != null)
            {
                var jobjES = new JObject();
                jobj.Add(new JProperty("EsAppointments", jobjES));
                var i = 1;
                // Each ES appointment becomes JSON text through JsonTools.SafeSerializeXmlNode and
                // is parsed back into a JObject, so it is nested as a structure and not as an
                // escaped string.
                foreach (var esAppointment in appointment.EsAppointments)
                {
                    var esApp = JsonTools.SafeSerializeXmlNode(esAppointment, Newtonsoft.Json.Formatting.None, true);
                    var jobjES1 = JObjectParser.Parse(esApp);
                    jobjES.Add(i.ToString(), jobjES1);
                    i++;
                }
            }

            return jobj;
        }

        /// <summary>
        /// Builds {"act", "g2ExtendedInfo", "new", optional "old"}. "new" is always present, even
        /// without a new appointment, because it also carries who made the change and when.
        /// </summary>
        public static JObject ToJson(AppointmentChangeInfo value)
        {
            var jobj = new JObject();
            jobj.Add(new JProperty("act", value.ActionType.ToString()));
            jobj.Add(new JProperty("g2ExtendedInfo", value.G2ExtendedInfo));
            // jobj2 is the same object that gets attached under "new", so the properties added
            // below appear in the output.
            var jobj2 = value.newAppointment != null ? ToJson(value.newAppointment) : new JObject();
            jobj.Add(new JProperty("new", jobj2));
            jobj2.Add(new JProperty("userId", value.currentUserId.ToString()));
            var authorUserId = string.Empty;
            if (value.authorUserId.HasValue)
            {
                authorUserId = value.authorUserId.Value.ToString();
            }
            else
            {
                // A missing author is written as "-1" and not left out or blank.
                authorUserId = "-1";
            }
            jobj2.Add(new JProperty("authorUserId", authorUserId));
            jobj2.Add(new JProperty("timestamp", value.currentTimestamp.ToString("o"))); //Format iso8601 o=2018-03-29T10:20:30.1234567+08:00
            jobj2.Add(new JProperty("CalendarEbName", value.NewCalendarEbName));
            jobj2.Add(new JProperty("aisownerid", normalizeG2AisOwnerId(value.NewCalendarOwnerAisId)));
            // The old side reuses the current user id. Its timestamp is only written when known,
            // and it uses default formatting rather than the "o" round-trip format of the new
            // side.
            if (value.oldAppointment != null)
            {
                var jobj1 = ToJson(value.oldAppointment);
                jobj1.Add(new JProperty("userId", string.Format("{0}", value.currentUserId)));
                if (value.oldTimestamp.HasValue)
                {
                    jobj1.Add(new JProperty("timestamp", string.Format("{0}", value.oldTimestamp)));
                }
                jobj1.Add(new JProperty("CalendarEbName", value.OldCalendarEbName));
                jobj1.Add(new JProperty("aisownerid", normalizeG2AisOwnerId(value.OldCalendarOwnerAisId)));
                jobj.Add(new JProperty("old", jobj1));
            }
            return jobj;
        }

        /// <summary>
        /// Serializes a batch of log events into an object keyed "1".."n" in array order. An empty
        /// array gives {}.
        /// </summary>
        public static JObject ToJson(LogEventInfo[] logEventInfos)
        {
            var jobj = new JObject();
            for (var i = 0; i < logEventInfos.Length; i++)
            {
                var infoJobj1 = new JObject();
                LogEventInfo lei = logEventInfos[i];
                if (lei.LoginInfo != null && !string.IsNullOrWhiteSpace(lei.LoginInfo.G2ExtendedInfo))
                    infoJobj1.Add(new JProperty("g2ExtendedInfo", lei.LoginInfo.G2ExtendedInfo));
                // The user id comes from the login info first. If that is missing or -1, it comes
                // from the SMS detail. For example, no login and an SMS IdUser of 42 gives "42".
                // If both fail, the value is written as "".
                int userId = -1;
                if (lei.LoginInfo != null)
                    userId = lei.LoginInfo.AisUserId;
                if (userId == -1 && lei.SmsDetail != null)
                    userId = lei.SmsDetail.IdUser;
                infoJobj1.Add(new JProperty("userId", userId == -1 ? "" :userId.ToString(CultureInfo.InvariantCulture)));
                infoJobj1.Add(new JProperty("eventTypeId", lei.EventData.EventTypeId.ToString()));
                infoJobj1.Add(new JProperty("eventTypeName", EventConstants.GetEventName(lei.EventData.EventTypeId)));
                infoJobj1.Add(new JProperty("eventTypeCategory", EventConstants.GetEventCategory(lei.EventData.EventTypeId).ToString()));
                infoJobj1.Add(new JProperty("id", lei.EventData.Id.ToString()));
                infoJobj1.Add(new JProperty("sourceId", lei.EventData.SourceId.ToString()));
                infoJobj1.Add(new JProperty("sourceType", lei.EventData.SourceType.ToString()));
                // "appointment" is always present, so the userId, timestamp and calendar fields
                // have somewhere to go even when the event has no appointment.
                var appJobj1 = lei.Appointment != null ? ToJson(lei.Appointment) : new JObject();
                infoJobj1.Add(new JProperty("appointment", appJobj1));
                appJobj1.Add(new JProperty("userId", lei.EventData.UserId.ToString()));
                // The event time is stored as text. DateTime.Parse reads it with the current
                // culture, and the result is written in "o" format.
                if (!string.IsNullOrWhiteSpace(lei.EventData.Time))
                    appJobj1.Add(new JProperty("timestamp", DateTime.Parse(lei.EventData.Time).ToString("o"))); //Format iso8601 o=2018-03-29T10:20:30.1234567+08:00
                if (lei.Calendar != null)
                {
                    appJobj1.Add(new JProperty("CalendarEbName", lei.Calendar.Name));
                    appJobj1.Add(new JProperty("aisownerid", normalizeG2AisOwnerId(lei.Calendar.OwnerAisId)));
                }

                if (lei.SmsDetail != null)
                {
                    // SmsDetail values are added without string.Format, so unlike the appointment
                    // fields they keep their own JSON types.
                    var smsJobj = ToJson(lei.SmsDetail);
                    infoJobj1.Add(new JProperty("sms", smsJobj));
                }

                jobj.Add((i + 1).ToString(CultureInfo.InvariantCulture), infoJobj1);
            }

            return jobj;
        }


        /// <summary>
        /// Serializuje smsDetail objekt na JObject.
        /// </summary>
        public static object ToJson(SmsDetail smsDetail)
        {
            var jobj = new JObject();
            jobj.Add(new JProperty("DataTime", smsDetail.DataTime));
            jobj.Add(new JProperty("ForenamePac", smsDetail.ForenamePac));
            jobj.Add(new JProperty("IdPac", smsDetail.IdPac));
            jobj.Add(new JProperty("IdUser", smsDetail.IdUser));
            jobj.Add(new JProperty("InsurancePac", smsDetail.InsurancePac));
            jobj.Add(new JProperty("MobileTerm", smsDetail.MobileTerm));
            jobj.Add(new JProperty("NameUser", smsDetail.NameUser));
            jobj.Add(new JProperty("SmsId", smsDetail.SmsId));
            jobj.Add(new JProperty("SourceId", smsDetail.SourceId));
            jobj.Add(new JProperty("SurnamePac", smsDetail.SurnamePac));
            jobj.Add(new JProperty("Text", smsDetail.Text));
            return jobj;
        }

        #endregion Serializers

        /// <summary>
        /// True for a non-blank owner id that EBookingToolbox does not flag as a native eBooking
        /// calendar id.
        /// </summary>
        private static bool IsG2AisOwnerId(string oldPhysicianAisId)
        {
            return !string.IsNullOrWhiteSpace(oldPhysicianAisId) && !EBookingToolbox.IsEbookingNativeCalendar(oldPhysicianAisId);
        }


        /// <summary>
        /// A blank id or a native calendar id becomes "", so the "aisownerid" property always
        /// exists but may be empty.
        /// </summary>
        private static string normalizeG2AisOwnerId(string calendarOwnerAisId)
        {
            return IsG2AisOwnerId(calendarOwnerAisId) ? calendarOwnerAisId : string.Empty;
        }
    }
}
