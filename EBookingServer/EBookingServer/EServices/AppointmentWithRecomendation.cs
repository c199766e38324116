/*
 * Wraps an Appointment built from an AppointmentRequest together with the recommendation from a
 * validation response. The recommendation is an action string, "accept" or "reject", plus an
 * optional note. BuildEsAppointment stamps the calendar and patient ids onto the request, converts
 * it, and keeps the request as PendingAppointment. ValidateRequest may then replace the
 * recommendation with a rejection. CreatePendingAppointment copies the original request and writes
 * the current recommendation, AIS appointment id and patient id onto the copy, so it should run
 * after ValidateRequest for any override to show.
 */
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EbookingContract;
using static EbookingContract.PermissionManager;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace EBookingServer.EServices
{
    /// <summary>
    /// Dočasný mezisoubor se znalostí validace s předbrankami.
    /// Time being. Yust not small enough to be moved to ES.
    /// </summary>
    public class AppointmentWithRecomendation
    {
        /// <summary>
        /// Built from the request by BuildEsAppointment and may be null; ValidateRequest turns that
        /// into a forced rejection, and CreatePendingAppointment allows for it.
        /// </summary>
        public readonly Appointment Appointment;

        public readonly string PatientAisId;

        /// <summary>
        /// The origin appointment request with consistent identificator.
        /// </summary>
        public readonly AppointmentRequest PendingAppointment;

        /// <summary>
        /// The action comes from the validation response and may be replaced by ValidateRequest.
        /// The note starts null and is set only through UpdateRecomendedAction, so a recommendation
        /// taken straight from the response carries no note.
        /// </summary>
        private string recomendedAction, recomendedActionNote;

        public AppointmentWithRecomendation(Appointment appointment, ValidAppResponse g2Response, AppointmentRequest rq)
        {
            this.Appointment = appointment;
            // The null-conditional reads let a null response leave the action and patient id null;
            // BuildEsAppointment itself reads the response without this guard.
            this.recomendedAction = g2Response?.RecommendedAction;
            this.PatientAisId = g2Response?.PatientAisId;
            this.PendingAppointment = rq;
        }

        /// <summary>
        /// These pass-through properties read from Appointment, so they need it to be non-null.
        /// </summary>
        public Boolean Canceled { get { return Appointment.Canceled; } }

        public XmlElement EsAppointmentRequest { get { return Appointment.EsAppointmentRequest; } }

        public IList<XmlElement> EsAppointments { get { return Appointment.EsAppointments; } }

        public Boolean PreAppointment { get { return Appointment.PreAppointment; } }

        public String RecomendedAction { get { return this.recomendedAction; } }

        public String RecomendedActionNote { get { return this.recomendedActionNote; } }

        public static AppointmentWithRecomendation BuildEsAppointment(AppointmentRequest rq, ValidAppResponse g2Response, Guid? ebookingCalendarId, GlobalActivityDef[] activities)
        {
            // The request is changed in place before conversion, so the calendar id and patient id
            // appear both in the built appointment and in the PendingAppointment the wrapper
            // keeps.
            rq.EbookingCalendarId = ebookingCalendarId;
            rq.PatientAisId = g2Response.PatientAisId;
            Appointment preAppointment = rq.ToAppointment(activities);
            return new AppointmentWithRecomendation(preAppointment, g2Response, rq);
        }

        public AppointmentRequest CreatePendingAppointment()
        {
            // Deep clone, so setting the recommendation and ids on the copy leaves
            // PendingAppointment's element unchanged, and repeated calls start from the same
            // original.
            AppointmentRequest newRq = new AppointmentRequest((XmlElement)PendingAppointment.Element.CloneNode(true));//Kopie origin rq
            // Only "accept" and "reject" are recognised; any other value, including null, leaves
            // the recommended decision as it was in the original request.
            switch (RecomendedAction)
            {
                case "accept":
                    newRq.RecommendedDecition = OperationType.accept;
                    break;
                case "reject":
                    newRq.RecommendedDecition = OperationType.reject;
                    newRq.RecommendedInstitutionNote = this.RecomendedActionNote;
                    break;

                default:
                    break;
            }

            // Without an appointment the copy keeps whatever AIS id the original request had; the
            // patient id is always overwritten, even with null.
            if (Appointment != null) newRq.AppointmentIdAis = Appointment.Id.ToString();
            newRq.PatientAisId = PatientAisId;

            return newRq;
        }

        /// <summary>
        /// Doplní k requestu sestavenému na počáteční validaci pobočky aby se validace mohla znovu udělat.
        /// <remarks>Pokud volající pak zařadí objednávku na seznam, je nutné spustit celou validaci.
        /// Je to vlastně zfolujená verze nově udělané validace objednávky</remarks>
        /// </summary>
        /// <param name="inner"></param>
        /// <param name="loginInfo"></param>
        public void ValidateRequest(IIntersectionExistServerImpl inner, valvivex.lib.service.ILoginInfo loginInfo)
        {
            // Date plus BeginTime gives the slot start in local time: a date at midnight plus
            // 09:30 is 09:30 that day, and if the clock already reads 10:00 the request is
            // rejected. The checks run in this order and each returns early, so only the first
            // failing one sets the recommendation; if none fails, the response's recommendation
            // stays.
            if (this.PendingAppointment.Date.Add(this.PendingAppointment.BeginTime) < DateTime.Now)
            {
                UpdateRecomendedAction(OperationType.reject, RecommendedDecitionSeverity.Normal, "Bohužel jsme nestihli reagovat");
                return;
            }

            if (Appointment == null)
            {
                UpdateRecomendedAction(OperationType.reject, RecommendedDecitionSeverity.Force, "Objednávka je směrována na neexistující kalendář.");
                return;
            }

            // Asks PermissionManager whether the pending date and begin/end times on the
            // appointment's calendar overlap another appointment, passing the appointment's own id
            // along.
            Boolean intersected = PermissionManager.IntersectionExistMinimal(inner, loginInfo, new AppointmentIntersection(Appointment.Id, Appointment.CalendarId, this.PendingAppointment.Date, this.PendingAppointment.BeginTime, this.PendingAppointment.EndTime, false));

            if (intersected)
            {
                UpdateRecomendedAction(OperationType.reject, RecommendedDecitionSeverity.Force, "Vámi zvolený termín není bohužel již dostupný.");
                return;
            }
        }

        /// <summary>
        /// Maps the operation onto the strings CreatePendingAppointment switches on; any other
        /// operation leaves the action alone, but the note is overwritten in every case.
        /// </summary>
        private void UpdateRecomendedAction(OperationType operation, RecommendedDecitionSeverity severity, String note)
        {
            switch (operation)
            {
                case OperationType.accept:
                    this.recomendedAction = "accept";
                    break;

                case OperationType.reject:
                    this.recomendedAction = "reject";
                    break;

                default:
                    break;
            }

            this.recomendedActionNote = note;
        }
    }
}
