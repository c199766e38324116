/*
 * Builds SMS records for appointments and wraps them in an XML message. BuildSmsXml calls
 * AppointmentsToVirtualSmss, which fetches patient details in one batch, picks a template per
 * action and calls AppointmentToVirtualSmss for each appointment. That method renders the text
 * with GetRichMessageFromTemplate, resolves a phone number through a chain of fallbacks and passes
 * everything to GenerateVirtualSms. AppointmentsToVirtualSmss is an iterator, so none of this runs
 * until AppointmentsToDataArrayElement enumerates it, and its exceptions surface there.
 * Configuration, calendars, patients and users all come from the parent given to the constructor.
 */
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml;

namespace EBooking.eMessage
{
    public class SmsToolbox
    {
        /// <summary>
        /// The switch is named after the lower-cased class name and defaults to "1", so interface
        /// tracing is on unless configuration turns it off. Its DisplayName tags every trace line
        /// written in this class.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(SmsToolbox).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(SmsToolbox).ToString(), "1");

        private IEmessageGuidGenerator emessageGuidGenerator;

        private IEMessageManagerServerParent parent;

        /// <summary>
        /// A null generator is replaced by the private generator below, which returns a new random
        /// GUID per call. Repeated runs for the same appointment therefore give different SmsId
        /// values.
        /// </summary>
        public SmsToolbox(IEMessageManagerServerParent parent, IEmessageGuidGenerator emessageGuidGenerator)
        {
            this.parent = parent;
            if (emessageGuidGenerator != null)
                this.emessageGuidGenerator = emessageGuidGenerator;
            else
                this.emessageGuidGenerator = new EmessageNewGuidGenerator();
        }

        /// <summary>
        /// Looked up from the configuration XML again on every access, with nothing cached. Without
        /// configuration the value is null, which GetRichMessageFromTemplate turns into an empty
        /// message.
        /// </summary>
        private SMSTemplate template
        {
            get
            {
                var templateToReturn = default(SMSTemplate);
                if (parent.EMessageManagerConfig != null)
                    templateToReturn = ConfigHelper.GetSmsTemplateFromXml(parent.EMessageManagerConfig.DefaultSmsTemplate);
                return templateToReturn;
            }
        }

        /// <summary>
        /// Same per-access lookup as the default template, reading DefaultSmsForChDateTemplate;
        /// this template is selected for ChDateApp.
        /// </summary>
        private SMSTemplate templateForChDate
        {
            get
            {
                var toReturn = default(SMSTemplate);
                if (parent.EMessageManagerConfig != null)
                    toReturn = ConfigHelper.GetSmsTemplateFromXml(parent.EMessageManagerConfig.DefaultSmsForChDateTemplate);
                return toReturn;
            }
        }

        /// <summary>
        /// Selected for CancelApp; like the other two templates it is null when the parent has no
        /// configuration.
        /// </summary>
        private SMSTemplate templateForStorno
        {
            get
            {
                var toReturn = default(SMSTemplate);
                if (parent.EMessageManagerConfig != null)
                    toReturn = ConfigHelper.GetSmsTemplateFromXml(parent.EMessageManagerConfig.DefaultSmsForStornoTemplate);
                return toReturn;
            }
        }

        /// <summary>
        /// Each item is created from the target's owner document, which AppendChild requires.
        /// Enumerating the sequence here is what runs the deferred SMS generation. A null sequence
        /// leaves the element without children.
        /// </summary>
        public void AppointmentsToDataArrayElement(IEnumerable<VirtualSms> virtualSmsList, XmlElement dataArrayEl)
        {
            var doc = dataArrayEl.OwnerDocument;
            if (virtualSmsList != null)
            {
                foreach (var sms in virtualSmsList)
                {
                    var itemEl = doc.CreateElement("DataItem");
                    sms.ToXmlElement(itemEl);
                    dataArrayEl.AppendChild(itemEl);
                }
            }
        }

        /// <summary>
        /// The whole body, including the trace line and the patient lookup, runs only on the first
        /// MoveNext. Every new enumeration repeats all the service calls.
        /// </summary>
        public IEnumerable<VirtualSms> AppointmentsToVirtualSmss(cz.valvivex.com.EBooking.Appointment[] apps, string validFrom, string validTo, SmsForActionTypeEnum smsTypeAction)
        {
            Trace.WriteLineIf(ssIntf.Enabled, (string.Format("[{0}]|+AppointmentsToVirtualSmss|{1}|{2}|{3}|{4}"
                                         , ssIntf.DisplayName
                                         , DateTime.Now.ToString("o")
                                         , validFrom
                                         , validTo
                                         , string.Join(",", apps.Select(a => a.Id)))));

            // Takes only the first patient's AIS id from each appointment that will get a patient
            // SMS. Duplicates are removed so each patient is fetched once, in a single call.
            var ids = apps?.Where(app => app.Patients != null && app.MaxPatientNum != 0 && app.Patients.Count > 0)
                .Select(app => app.Patients[0].PatientAisId)?
                .Distinct().ToArray();

            IDictionary<string, cz.valvivex.com.EBooking.Patient> patientInfos;
            if (ids?.Length > 0)
            {
                // Null entries and entries without an id are dropped before indexing by id.
                // ToDictionary throws ArgumentException if the result holds two patients with the
                // same id. With no ids or a null result the dictionary is empty, so the first
                // phone source later finds nothing.
                var nullablePatientInfos = parent.GetPatientInfoByFullIds(ids);
                if (nullablePatientInfos != null)
                    patientInfos = nullablePatientInfos
                                                .Where(p => p != null)
                                                .Where(p => p.PatientAisId != null)
                                                .ToDictionary(p => p.PatientAisId);
                else
                    patientInfos = new Dictionary<string, cz.valvivex.com.EBooking.Patient>();
            }
            else
                patientInfos = new Dictionary<string, cz.valvivex.com.EBooking.Patient>();

            var calendars = parent.GetAllCalendars();

            // An appointment with no patient list or with MaxPatientNum 0 produces no SMS. An
            // empty patient list still produces one, named from the appointment label.
            foreach (var app in apps)
            {
                if (app.Patients == null || app.MaxPatientNum == 0) continue;

                IEnumerable<VirtualSms> itemsToReturn = null;
                switch (smsTypeAction)
                {
                    // The calendar's own template is used when its SmsTemplateId is set and
                    // matches a configured template. A calendar without an id, or whose id matches
                    // none, falls back to the default template.
                    case SmsForActionTypeEnum.CreateApp:
                        var calTemplateId = calendars
                            .Where(cal => cal.Id == app.CalendarId)
                            .Select(cal => cal.SmsTemplateId)
                            .FirstOrDefault();

                        SMSTemplate tmp = null;
                        if (calTemplateId != null)
                        {
                            tmp = smsTemplateById((Guid)calTemplateId);
                        }
                        if (tmp != null)
                        {
                            itemsToReturn = AppointmentToVirtualSmss(tmp, app, validFrom, validTo, patientInfos);
                        }
                        else
                        {
                            itemsToReturn = AppointmentToVirtualSmss(template, app, validFrom, validTo, patientInfos);
                        }
                        break;
                    case SmsForActionTypeEnum.ChDateApp:
                        itemsToReturn = AppointmentToVirtualSmss(templateForChDate, app, validFrom, validTo, patientInfos);
                        break;
                    case SmsForActionTypeEnum.CancelApp:
                        itemsToReturn = AppointmentToVirtualSmss(templateForStorno, app, validFrom, validTo, patientInfos);
                        break;
                }

                // Each call returns a single SMS, which is passed on as it is produced.
                foreach (var i in itemsToReturn)
                    yield return i;
            }
        }

        /// <summary>
        /// Produces a root Sms element, optionally marked AutonomMode, with the children Form,
        /// DataArray and NewSms in that order. validFrom and validTo are passed as null, so the
        /// items get no validity window and a null DataTime. NewSms is a blank entry whose only
        /// real values are the current user id and a fixed placeholder text.
        /// </summary>
        public XmlDocument BuildSmsXml(cz.valvivex.com.EBooking.Appointment[] apps, SmsForActionTypeEnum smsTypeAction, bool smsInAutoMode)
        {
            var doc = new XmlDocument();
            var smsEl = doc.CreateElement("Sms");
            if (smsInAutoMode)
                smsEl.SetAttribute("AutonomMode", "true");
            doc.AppendChild(smsEl);

            var openFormEl = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("Form"));
            openFormEl.SetAttribute("Open", string.Empty);

            var dataArrayEl = doc.CreateElement("DataArray");
            var virtualSmsList = AppointmentsToVirtualSmss(apps, null, null, smsTypeAction);
            // The array is appended only after it is filled, which keeps DataArray between Form
            // and NewSms. An exception from SMS generation escapes here and no document is
            // returned.
            AppointmentsToDataArrayElement(virtualSmsList, dataArrayEl);
            doc.DocumentElement.AppendChild(dataArrayEl);

            var newSmsEl = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("NewSms"));
            newSmsEl.SetAttribute("IdPac", string.Empty);
            newSmsEl.SetAttribute("IdUser", this.parent.AisUserId.ToString());
            newSmsEl.SetAttribute("NameUser", string.Empty);
            newSmsEl.SetAttribute("InsurancePac", string.Empty);
            newSmsEl.SetAttribute("ForenamePac", string.Empty);
            newSmsEl.SetAttribute("SurnamePac", string.Empty);
            newSmsEl.SetAttribute("MobileTerm", string.Empty);
            newSmsEl.SetAttribute("Text", "Text sms");

            return doc;
        }

        /// <summary>
        /// Concatenates the template elements in order: text as it is, and each placeholder with a
        /// space on either side. The replacements then remove a space before a period or comma and
        /// shorten a double space after a period. For example, text "At", Time 09:05 and text "."
        /// give "At 09:05 ." and finally "At 09:05.". Element types not listed add nothing, and a
        /// null template gives an empty string.
        /// </summary>
        public string GetRichMessageFromTemplate(SMSTemplate template, RichMessageFromTemplateInput notifyInfo)
        {
            string msg = string.Empty;

            if (template != null)
            {
                foreach (var tmpElem in template.templateElemets)
                {
                    switch (tmpElem.type)
                    {
                        case messageTemplateItemType.Text:
                            msg += tmpElem.value;
                            break;
                        case messageTemplateItemType.Date:
                            // Day and month have no leading zeros; the periods in the pattern are
                            // literal.
                            msg += " " + notifyInfo.Date.ToString("d.M.yyyy") + " ";
                            break;
                        case messageTemplateItemType.Time:
                            // Only the hours and minutes of BeginTime are used; the colon in HH:mm
                            // is written as the current culture's time separator.
                            DateTime tmpTime = new DateTime(1, 1, 1, notifyInfo.BeginTime.Hours, notifyInfo.BeginTime.Minutes, 0);
                            msg += " " + tmpTime.ToString("HH:mm") + " ";
                            break;
                        case messageTemplateItemType.PatientName:
                            msg += " " + notifyInfo.PatientName + " ";
                            break;
                        case messageTemplateItemType.PhysicianName:
                            // The calendar is fetched again for each physician element, and its
                            // name or phone is trimmed before insertion.
                            var tmpPhysicianName = parent.GetCalendarById(notifyInfo.CalendarId).Name.Trim();
                            msg += " " + tmpPhysicianName + " ";
                            break;
                        case messageTemplateItemType.Activity:
                            msg += " " + notifyInfo.Activity + " ";
                            break;
                        case messageTemplateItemType.PhysicianPhone:
                            var tmpPhysicianPhone = parent.GetCalendarById(notifyInfo.CalendarId).ContactPhone.Trim();
                            msg += " " + tmpPhysicianPhone + " ";
                            break;
                    }
                }
                // Adjacent placeholders keep a double space between them, because only a double
                // space that follows a period is shortened.
                msg = msg.Replace(" .", ".");
                msg = msg.Replace(" ,", ",");
                msg = msg.Replace(".  ", ". ");
                msg = msg.Trim();
            }

            return msg;
        }

        /// <summary>
        /// Uses the first patient's name, or null when there is no patient, and renders through the
        /// overload above.
        /// </summary>
        public string GetRichMessageFromTemplate(SMSTemplate template, cz.valvivex.com.EBooking.Appointment app)
        {
            string patientName = null;
            if (app.Patients != null)
            {
                var tmpPatient = app.Patients.FirstOrDefault();
                if (tmpPatient != null)
                    patientName = tmpPatient.Name;
            }
            var inputData = new RichMessageFromTemplateInput(app.Date, app.BeginTime, app.CalendarId, patientName, app.Activity);
            return GetRichMessageFromTemplate(template, inputData);
        }

        /// <summary>
        /// Converts each configured template document to an SMSTemplate and returns the first whose
        /// id attribute parses to the requested id; an unparseable id becomes Guid.Empty. Any
        /// exception, such as one from a document without a template node, is traced and gives
        /// null. The caller then uses the default template.
        /// </summary>
        private SMSTemplate smsTemplateById(Guid id)
        {
            SMSTemplate toReturn = null;
            try
            {
                if (parent.EMessageManagerConfig != null)
                {
                    var tmp = parent.EMessageManagerConfig.AllSmsTemplates
                        .Select(x => new SMSTemplate()
                        {
                            Id = (Guid.TryParse(x.DocumentElement.GetAttribute("id"), out Guid tid)) ? tid : Guid.Empty,
                            Name = x.DocumentElement.GetAttribute("name"),
                            Content = x.SelectSingleNode("template").InnerText
                        })
                        .Where(itm => itm.Id == id)
                        .FirstOrDefault();

                    if (tmp != null)
                        toReturn = tmp;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("[{0}]|smsTemplateById-Exception|{1}|{2}|{3}"
                    , ssIntf.DisplayName
                    , DateTime.Now.ToString("o")
                    , id
                    , ex));
            }
            return toReturn;
        }

        /// <summary>
        /// Yields one PersonalMobile contact for each ES appointment element with a non-blank
        /// mobile number, the type ExtractPhone looks for first. A null appointment or list yields
        /// nothing.
        /// </summary>
        private static IEnumerable<cz.valvivex.com.EBooking.Contact> ExtractEsContact(cz.valvivex.com.EBooking.Appointment app)
        {
            if (app != null && app.EsAppointments != null)
            {
                foreach (XmlElement esAppointment in app.EsAppointments)
                {
                    if (esAppointment != null)
                    {
                        var esApp = new EBooking.EServices.AppointmentRequest(esAppointment);
                        if (!String.IsNullOrWhiteSpace(esApp.Mobilenumber))
                        {
                            yield return new cz.valvivex.com.EBooking.Contact()
                            {
                                Type = ContactType.PersonalMobile,
                                ContactValue = esApp.Mobilenumber
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every slash, so "12/34" becomes "1234"; null gives an empty string.
        /// </summary>
        public static string ExtractInsurance(string pacRc)
        {
            return pacRc == null ? string.Empty : pacRc.Replace("/", string.Empty);
        }

        /// <summary>
        /// The first personal mobile wins over any home phone, and no other contact type is ever
        /// chosen. The result is empty when nothing matches. A lazy source is enumerated up to
        /// twice.
        /// </summary>
        public static string ExtractPhone(IEnumerable<cz.valvivex.com.EBooking.Contact> contacts)
        {
            cz.valvivex.com.EBooking.Contact foundContact = null;
            if (contacts != null)
            {
                foundContact =
                    contacts.Where(x => x.Type == ContactType.PersonalMobile).FirstOrDefault() ??
                    contacts.Where(x => x.Type == ContactType.HomePhone).FirstOrDefault();
            }

            return foundContact != null ? foundContact.ContactValue : string.Empty;
        }

        /// <summary>
        /// Returns the first run of at least nine digits, slashes or spaces, optionally led by '+',
        /// with the spaces removed and slashes kept. For example, "call 123 456 789 now" gives
        /// "123456789". Regex.Match throws ArgumentNullException on a null note.
        /// </summary>
        private static string MobileNumberFromPatientNote(string appNote)
        {
            string phone = string.Empty;
            Regex pattern = new Regex(@"[+]?[/0-9 ]{9,}");
            Match match = pattern.Match(appNote);
            if (match.Success)
            {
                phone = match.Value.ToString().Replace(" ", string.Empty);
            }
            return phone;
        }

        /// <summary>
        /// Requires a non-null Patients list, which the caller ensures by skipping appointments
        /// without one.
        /// </summary>
        private IEnumerable<VirtualSms> AppointmentToVirtualSmss(SMSTemplate template, cz.valvivex.com.EBooking.Appointment app, string validFrom, string validTo, IDictionary<string, cz.valvivex.com.EBooking.Patient> patientInfos)
        {
            if (app == null)
                throw new ArgumentNullException("app");

            // More than one patient is rejected with a FaultException. Its message names the
            // appointment and the patients and suggests saving the appointment again or creating
            // it anew.
            if (app.Patients.Count > 1)
            {
                var s1 = string.Format("Id:{0}, {1}, {2}", app.Id, app.Date.Add(app.BeginTime), app.Activity);
                var s2 = string.Join(", ", app.Patients.Select(item => item.Name.ToString()));

                var errMsg = string.Format(
                    "Objednávka a SMS pro více pacientů není implementována!" + Environment.NewLine +
                    "U objednávky \"{0}\" byli nalezeni pacienti \"{1}\"." + Environment.NewLine + Environment.NewLine +
                    "Možnosti řešení:" + Environment.NewLine +
                    " 1. Otevřete uloženou objednávku a znovu ji uložte." + Environment.NewLine +
                    " 2. Odeberte uloženou objednávku a založte ji znovu.", s1, s2);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(new Exception(errMsg)), new FaultReason(errMsg));
            }

            cz.valvivex.com.EBooking.Patient pac = null;
            string phoneTo = null;
            string patientAisId = null;
            string pacInsurance = null;
            string pacName = null;
            // With an empty patient list the label becomes the name, while the id and insurance
            // stay null.
            if (app.Patients != null && app.Patients.Count == 0) pacName = app.Label;

            if (app.Patients != null)
                pac = app.Patients.FirstOrDefault();

            if (pac != null)
            {
                patientAisId = pac.PatientAisId;
                pacInsurance = ExtractInsurance(pac.Rc);
                pacName = pac.Name;
            }

            var inputData = new RichMessageFromTemplateInput(app.Date, app.BeginTime, app.CalendarId, pacName, app.Activity);
            var message = GetRichMessageFromTemplate(template, inputData);

            // odeslani na vyplnene telefonni cislo app.Patient[0] - patientInfos[0] v tomto poradi
            if (pac != null && string.IsNullOrWhiteSpace(phoneTo))
            {
                // phoneTo is still null here, so this is always the first source tried. It uses
                // the contacts of the full patient record from the batch, looked up by AIS id.
                if (pac.PatientAisId != null && patientInfos.TryGetValue(pac.PatientAisId, out cz.valvivex.com.EBooking.Patient nullablePatientFullInfo))
                {
                    if (nullablePatientFullInfo != null && nullablePatientFullInfo.Contacts != null)
                    {
                        phoneTo = ExtractPhone(nullablePatientFullInfo.Contacts);
                    }
                }
            }

            // poslat na cislo z esApp
            if (string.IsNullOrWhiteSpace(phoneTo))
            {
                // Reached with a blank phoneTo only; from these contacts ExtractPhone can pick
                // only a PersonalMobile.
                phoneTo = ExtractPhone(ExtractEsContact(app));
            }

            // pouzit kontakt patienta
            if (pac != null && string.IsNullOrWhiteSpace(phoneTo))
            {
                phoneTo = ExtractPhone(pac.Contacts);
            }

            if (string.IsNullOrWhiteSpace(phoneTo))
            {
                // pouzit telefonni udaj z poznamky u termínu
                var tmpPhoneTo = string.Empty;
                // Last resort: the wrapper's phone if present, otherwise a number taken from the
                // appointment note.
                var patWrapper = new AppToPatientWrapper(app);
                if (!string.IsNullOrEmpty(patWrapper.Phone))
                {
                    tmpPhoneTo = patWrapper.Phone;
                }
                else
                {
                    // Example: Rc "123456/7890" and a note containing "123456/7890" compare equal
                    // once slashes are removed, so the note number is ignored and phoneTo stays
                    // empty.
                    var tmpPhone = MobileNumberFromPatientNote(app.Note);
                    if (patWrapper.Rc != null)
                    {
                        // pouzit z poznamky, pokud nebudou na vstupu stejne RC a cislo v poznamce
                        if (patWrapper.Rc.Replace("/", "").Trim() != tmpPhone.Replace("/", "").Trim())
                        {
                            tmpPhoneTo = tmpPhone;
                        }
                    }
                    else
                    {
                        // pouzit z poznamky, pokud neni ve vstupu RC
                        tmpPhoneTo = tmpPhone;
                    }
                }
                // phoneTo may end up empty; the SMS is still generated with an empty number.
                phoneTo = tmpPhoneTo;
            }

            var v = GenerateVirtualSms(app.Id, validFrom, validTo, message, phoneTo, patientAisId, pacInsurance, pacName);

            // Exactly one SMS per appointment.
            return new VirtualSms[] { v };
        }

        /// <summary>
        /// Queries the parent's users on every call and takes the name of the user whose AisId
        /// equals the current user id, or an empty string. The whole patient name goes into
        /// ForenamePac, and SurnamePac stays empty.
        /// </summary>
        private VirtualSms GenerateVirtualSms(Guid appointmentId, string validFrom, string validTo, string message, string phoneNumber, string patientAisId, string insurancePac, string pacName)
        {
            var userName = parent.GetUsers(parent.AisUserId, Environment.MachineName).Where(x => x.AisId == this.parent.AisUserId).Select(user => user.Name).FirstOrDefault() ?? string.Empty;

            var toReturn = new VirtualSms();
            toReturn.IdUser = this.parent.AisUserId.ToString();
            toReturn.NameUser = userName;
            toReturn.IdPac = patientAisId;
            toReturn.InsurancePac = insurancePac;
            toReturn.ForenamePac = pacName;
            toReturn.MobileTerm = phoneNumber;

            toReturn.SurnamePac = string.Empty;
            toReturn.Text = message;
            toReturn.DataTime = validFrom;
            // The id comes from the injected generator, so whether it is unique or tied to the
            // appointment depends on that generator. SourceId keeps the appointment id.
            toReturn.SmsId = emessageGuidGenerator.GenerateEmessageGuidForAppointment(appointmentId);
            toReturn.SourceId = appointmentId.ToString();
            // Blank values leave ValidFrom and ValidTo at the VirtualSms defaults, while DataTime
            // above takes validFrom as given, even when null.
            if (!string.IsNullOrWhiteSpace(validFrom)) toReturn.ValidFrom = validFrom;
            if (!string.IsNullOrWhiteSpace(validTo)) toReturn.ValidTo = validTo;

            return toReturn;
        }

        /// <summary>
        /// Both methods ignore the appointment id. The creation date is local time in the sortable
        /// "s" format, and each GUID call returns a fresh random value.
        /// </summary>
        private class EmessageNewGuidGenerator : IEmessageGuidGenerator
        {
            public string GenerateCreationDate(Guid appointmentId)
            {
                return string.Format("{0:s}", DateTime.Now);
            }

            public string GenerateEmessageGuidForAppointment(Guid appointmentId)
            {
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Immutable carrier of the values the template placeholders need; only the hours and
        /// minutes of BeginTime are used.
        /// </summary>
        public struct RichMessageFromTemplateInput
        {
            public readonly string Activity;

            public readonly TimeSpan BeginTime;

            public readonly Guid CalendarId;

            public readonly DateTime Date;

            public readonly string PatientName;

            public RichMessageFromTemplateInput(DateTime date, TimeSpan beginTime, Guid calendarId, string patientName, string activity)
            {
                this.Date = date;
                this.BeginTime = beginTime;
                this.CalendarId = calendarId;
                this.PatientName = patientName;
                this.Activity = activity;
            }
        }
    }
}
