    /*
     * Wraps an Appointment and turns it into the flat list of "appointments[0][...]" name/value
     * pairs sent to ClickDoc to create, change or delete an appointment.
     * GenerateClickDocParamsRequest is the entry point. It picks the patient and the appointment
     * type, then fills each field. Phone and email come from the patient's contacts or, failing
     * that, are pulled from the free-text note by regex. NoteFromAppNote strips the header lines
     * from that note. The activity definitions passed in decide the subject, colours and local
     * label id. No state is kept between calls apart from the wrapped Appointment.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using cz.valvivex.com.EBooking;
    using EBooking.ClickDoc;

    namespace EBookingServer.ClickDoc
    {
        using System.Text.RegularExpressions;

        /// <summary>
        /// Обгортка класу Appointment з методами, потрібними для ClickDoc
        /// </summary>
        internal class AppointmentToClickDoc
        {
            /// <summary>
            /// The wrapped appointment; the properties below only pass its values through.
            /// </summary>
            public readonly Appointment Appointment;

            public AppointmentToClickDoc(Appointment appointment)
            {
                Appointment = appointment;
            }

            public bool Canceled => Appointment.Canceled;
            public XmlElement ClickDocAppointmentRequest => Appointment.ClickDocAppointmentRequest;
            public Guid Id => Appointment.Id;

            private string EmailFromAppNoteByRegex(string appNote)
            {
                var result = string.Empty;
                var emailRegex =
                    new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
                        RegexOptions.IgnoreCase);
                var emailMatches = emailRegex.Matches(appNote);
                foreach (Match emailMatch in emailMatches)
                {
                    result = emailMatch.Value;
                    break;
                }

                return result;
            }

            /// <summary>
            /// Removes CR, splits on LF and drops every line that starts with one of the header
            /// prefixes. The match is case-sensitive and only at the line start. The remaining
            /// lines are joined again with CRLF. For example, "PACIENT: X\r\nBring results\nrest"
            /// gives "Bring results\r\nrest". Leading empty lines vanish, because appending an
            /// empty line to empty content adds no separator.
            /// </summary>
            public static string NoteFromAppNote(string appNote)
            {
                var noteAppLines = appNote.Replace("\r", string.Empty).Split(new[] {'\n'});
                var noteAppContent = string.Empty;
                foreach (var noteAppLine in noteAppLines)
                    if (!noteAppLine.StartsWith("PACIENT:")
                        && !noteAppLine.StartsWith("telefon:")
                        && !noteAppLine.StartsWith("mobil:")
                        && !noteAppLine.StartsWith("email:")
                        && !noteAppLine.StartsWith("rc:")
                        && !noteAppLine.StartsWith("Důvod kontaktu:"))
                        noteAppContent += (noteAppContent.Length == 0 ? string.Empty : "\r\n") + noteAppLine;

                return noteAppContent;
            }

            /// <summary>
            /// Candidates are runs of digit groups with optional spaces. The first candidate whose
            /// digit count fits is returned with spaces and line breaks removed. Because &amp;&amp;
            /// binds tighter than ||, the accepted cases are: 9 digits; 12 digits starting with
            /// "+"; or 14 digits starting with "00". For example, "+420 123 456 789" has 12 digits
            /// and a "+", giving "+420123456789". Line breaks are removed because \s? can also
            /// match them.
            /// </summary>
            private static string PhoneFromAppNoteByRegex(string appNote)
            {
                var result = string.Empty;
                var phoneRegex =
                    new Regex(@"(?:(?:\+\d{1,3}\s?)?)\d{3,}\s?\d{3,}\s?\d{3,}\s?\d{0,3}");
                var phoneMatches = phoneRegex.Matches(appNote);

                foreach (Match phoneMatch in phoneMatches)
                {
                    var onlyDigits = Regex.Replace(phoneMatch.Value, @"\D", "");
                    if (onlyDigits.Length == 9 || onlyDigits.Length == 12 && phoneMatch.Value.StartsWith("+") ||
                        onlyDigits.Length == 14 && phoneMatch.Value.StartsWith("00"))
                    {
                        result = phoneMatch.Value.Replace(" ", string.Empty).Replace("\r", string.Empty)
                            .Replace("\n", string.Empty);
                        break;
                    }
                }

                return result;
            }

            /// <summary>
            /// Prefers the first HomePhone contact and falls back to the first PersonalMobile.
            /// Returns "" for a null patient, null or empty contacts, or when neither type is
            /// present.
            /// </summary>
            public static string PhoneFromAppPatient(Patient appPatient)
            {
                Contact telContact = null;
                if (appPatient != null && appPatient.Contacts != null && appPatient.Contacts.Count > 0)
                {
                    var telContacts = appPatient.Contacts.Where(x => x.Type == ContactType.HomePhone);
                    if (telContacts.Count() > 0) telContact = telContacts.First();
                    else
                    {
                        telContacts = appPatient.Contacts.Where(x => x.Type == ContactType.PersonalMobile);
                        if (telContacts.Count() > 0) telContact = telContacts.First();
                    }
                }

                if (telContact != null) return telContact.ContactValue;
                return "";
            }

            /// <summary>
            /// Returns the value of the first PersonalEmail contact, or "" for a null patient, no
            /// contacts or no email contact.
            /// </summary>
            public static string EmailFromAppPatient(Patient appPatient)
            {
                Contact emailContact = null;
                if (appPatient != null && appPatient.Contacts != null && appPatient.Contacts.Count > 0)
                {
                    var emailContacts = appPatient.Contacts.Where(x => x.Type == ContactType.PersonalEmail);
                    if (emailContacts.Count() > 0) emailContact = emailContacts.First();
                }

                if (emailContact != null) return emailContact.ContactValue;
                return "";
            }

            /// <summary>
            /// Генерує список параметрів для запиту до ClickDoc (створення, зміна або видалення прийому)
            /// </summary>
            /// <param name="clickDocActivities">Масив доступних в таблиці МІС визначених по CalendarId активностей.</param>
            /// <param name="forDelete">Якщо true, запит призначений для видалення прийому в ClickDoc.</param>
            /// <returns>List кортежів представляючих пари параметр-значення.</returns>
            public List<Tuple<string, string>> GenerateClickDocParamsRequest(ClickDocActivityDef[] clickDocActivities,
                bool forDelete)
            {
                // Parses the stored request XML so that the ClickDoc-side appointment id can be
                // sent back as remote_appointment_id.
                var clickDocAppRequest = new ClickDocAppointmentRequest(ClickDocAppointmentRequest);
                var res = new List<Tuple<string, string>>();

                // A patient is used only when the first entry exists and has a non-blank
                // PatientAisId. Otherwise the names, phone and email come from the label and the
                // note.
                Patient patForClickDoc = null;
                if (Appointment.Patients != null && Appointment.Patients.Count > 0 &&
                    Appointment.Patients[0] != null && !string.IsNullOrWhiteSpace(Appointment.Patients[0].PatientAisId))
                    patForClickDoc = Appointment.Patients[0];

                // An appointment with MaxPatientNum 0 is sent as a general appointment. That later
                // blanks its colours and label ids, and also its names when the label equals the
                // activity.
                var appointmentType = AppointmentDataType.PatientAppointment;
                if (Appointment.MaxPatientNum == 0)
                    appointmentType = AppointmentDataType.GeneralAppointment;

                res.Add(new Tuple<string, string>("appointments[0][type]", ((int) appointmentType).ToString()));

                var remoteAgendaId = string.Empty;
                res.Add(new Tuple<string, string>("appointments[0][remote_agenda_id]", remoteAgendaId));
                res.Add(new Tuple<string, string>("appointments[0][local_agenda_id]",
                    Appointment.CalendarId.ToString()));

                // The remote id is filled only when the parsed request has a CalendarIdClickDoc;
                // otherwise it stays empty.
                var appointmentIdClickDoc = string.Empty;
                if (clickDocAppRequest.CalendarIdClickDoc != null)
                    appointmentIdClickDoc = clickDocAppRequest.AppointmentIdClickDoc;
                res.Add(new Tuple<string, string>("appointments[0][remote_appointment_id]", appointmentIdClickDoc));
                res.Add(new Tuple<string, string>("appointments[0][local_appointment_id]", Id.ToString()));
                res.Add(new Tuple<string, string>("appointments[0][remote_resource_id]", ""));
                res.Add(new Tuple<string, string>("appointments[0][local_resource_id]", "eBooking"));
                var patientExternalId = string.Empty;
                if (patForClickDoc != null) patientExternalId = patForClickDoc.PatientAisId;
                res.Add(new Tuple<string, string>("appointments[0][local_person_id]", patientExternalId));
                res.Add(new Tuple<string, string>("appointments[0][start_time]",
                    Appointment.BeginDateTime.ToString("yyyy-MM-ddTHH:mm:ss")));
                // The end time is built from Date plus EndTime, while the start uses
                // BeginDateTime.
                res.Add(new Tuple<string, string>("appointments[0][end_time]",
                    Appointment.Date.Add(Appointment.EndTime).ToString("yyyy-MM-ddTHH:mm:ss")));

                // "-" is the default when there is no patient and the label yields no name. A
                // label with one word sets only the last name.
                string firstName = "-", lastName = "-";
                if (patForClickDoc != null)
                {
                    firstName = patForClickDoc.ForeName;
                    lastName = patForClickDoc.SureName;
                }
                else
                    SetPatNamesFromAppLabel(Appointment.Label, ref firstName, ref lastName);

                if (appointmentType == AppointmentDataType.GeneralAppointment && Appointment.Label == Appointment.Activity)
                {
                    firstName = "";
                    lastName = "";
                }

                res.Add(new Tuple<string, string>("appointments[0][first_name]", firstName));
                res.Add(new Tuple<string, string>("appointments[0][last_name]", lastName));
                var birthDateStr = string.Empty;
                if (patForClickDoc != null)
                    if (patForClickDoc.Birthday != null)
                        birthDateStr = ((DateTime) patForClickDoc.Birthday).ToString("yyyy-MM-dd");
                res.Add(new Tuple<string, string>("appointments[0][birthday]", birthDateStr));

                var noteStr = NoteFromAppNote(Appointment.Note);
                res.Add(new Tuple<string, string>("appointments[0][note]", noteStr));

                // With a patient, contacts take precedence over the note. ClickDocNotifyOff blanks
                // both phone and email. Without a patient, only the note is used, and
                // ClickDocNotifyOff is not applied.
                if (patForClickDoc != null)
                {
                    var phoneStr = PhoneFromAppPatient(patForClickDoc);
                    if (phoneStr == "")
                        phoneStr = PhoneFromAppNoteByRegex(Appointment.Note);
                    if (Appointment.ClickDocNotifyOff)
                        phoneStr = "";
                    res.Add(new Tuple<string, string>("appointments[0][phone]", phoneStr));
                    var emailStr = EmailFromAppPatient(patForClickDoc);
                    if (emailStr == "")
                        emailStr = EmailFromAppNoteByRegex(Appointment.Note);
                    if (Appointment.ClickDocNotifyOff)
                        emailStr = "";
                    res.Add(new Tuple<string, string>("appointments[0][email]", emailStr));
                }
                else
                {
                    var phoneStr = PhoneFromAppNoteByRegex(Appointment.Note);
                    res.Add(new Tuple<string, string>("appointments[0][phone]", phoneStr));
                    var emailStr = EmailFromAppNoteByRegex(Appointment.Note);
                    res.Add(new Tuple<string, string>("appointments[0][email]", emailStr));
                }

                var deletedStr = "0";
                if (forDelete)
                    deletedStr = "1";
                res.Add(new Tuple<string, string>("appointments[0][deleted]", deletedStr));

                // A cancellation time is sent only for NotPresentedNotExcused and LateCancelation;
                // all other states send an empty value.
                var cancelDateStr = string.Empty;
                if (Appointment.PresenceState == PresenceState.NotPresentedNotExcused ||
                    Appointment.PresenceState == PresenceState.LateCancelation)
                    cancelDateStr = Appointment.PresenceStateDate.ToString("yyyy-MM-ddTHH:mm:ss");
                res.Add(new Tuple<string, string>("appointments[0][cancelled_at]", cancelDateStr));

                // An activity definition is used only if it is enabled and its trimmed label
                // equals the trimmed activity. Its colour must also equal the appointment colour.
                // If several match, the first wins. When a definition matches, its own untrimmed
                // label becomes the subject.
                var labelStr = Appointment.Activity;
                var form0 = clickDocActivities.Where(x => x.IsEnabled && x.GlobalActivity != null &&
                                                      x.GlobalActivity.Label.Trim() ==
                                                      Appointment.Activity.Trim()).FirstOrDefault();
                if (form0 != null && form0.GlobalActivity.Color != Appointment.Color) form0 = null;
                if (form0 != null) labelStr = form0.GlobalActivity.Label;
                res.Add(new Tuple<string, string>("appointments[0][subject]", labelStr));

                // barva tagů
                var colorConverter = new AppointmentTypeFaceConverter();
                // Both branches below overwrite this value. The background colour comes from the
                // matched definition's colour if there is one, else from the appointment colour.
                var backColorStr = colorConverter.GetClickDocColorByEBAppColor((AppointmentFace) (-1));
                if (form0 != null) backColorStr = colorConverter.GetClickDocColorByEBAppColor(form0.GlobalActivity.Color);
                else backColorStr = colorConverter.GetClickDocColorByEBAppColor(Appointment.Color);
                if (appointmentType == AppointmentDataType.GeneralAppointment)
                    backColorStr = "";
                res.Add(new Tuple<string, string>("appointments[0][label_background_color]", backColorStr));

                // The text colour uses GetClickDocColorByEBAppTextColor for a matched definition
                // and GetClickDocFakeColorByEBAppTextColor otherwise.
                var fontColorStr = colorConverter.GetClickDocFakeColorByEBAppTextColor((AppointmentFace) (-1));
                if (form0 != null) fontColorStr = colorConverter.GetClickDocColorByEBAppTextColor(form0.GlobalActivity.Color);
                else fontColorStr = colorConverter.GetClickDocFakeColorByEBAppTextColor(Appointment.Color);
                if (appointmentType == AppointmentDataType.GeneralAppointment)
                    fontColorStr = "";
                res.Add(new Tuple<string, string>("appointments[0][label_text_color]", fontColorStr));

                // The local label id is the matched definition's ID. The remote label id is never
                // set, so it is always sent empty.
                var labelIdLocalStr = "";
                var labelIdRemoteStr = "";
                if (form0 != null)
                {
                    labelIdLocalStr = form0.ID.ToString();
                }

                if (appointmentType == AppointmentDataType.GeneralAppointment)
                {
                    labelIdLocalStr = "";
                    labelIdRemoteStr = "";
                }

                res.Add(new Tuple<string, string>("appointments[0][local_label_id]", labelIdLocalStr));
                res.Add(new Tuple<string, string>("appointments[0][remote_label_id]", labelIdRemoteStr));

                return res;
            }

            /// <summary>
            /// Splits the label on single spaces and keeps only tokens made of Latin letters
            /// (including Czech diacritics), dots and spaces. Tokens from repeated spaces are empty
            /// and get dropped. With two or more tokens, the last is the first name and the rest
            /// are joined as the last name. For example, "Smith John 12:30" gives first "John" and
            /// last "Smith". With none, both names stay unchanged.
            /// </summary>
            private void SetPatNamesFromAppLabel(string appLabel, ref string firstName, ref string lastName)
            {
                var pattern = @"^[a-zA-ZáčďéěíňóřšťůúýžÁČĎÉĚÍŇÓŘŠŤŮÚÝŽ .]+$";

                var words = appLabel.Split(' ').Where(x => Regex.IsMatch(x, pattern)).ToArray();
                if (words.Length >= 2)
                {
                    firstName = words[words.Length - 1];
                    lastName = string.Join(" ", words, 0, words.Length - 1);
                }
                else if (words.Length == 1)
                {
                    lastName = words[0];
                }
            }
        }
    }
