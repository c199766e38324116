/*
 * Builds a flat set of patient fields (names, birth, gender, contacts, Rc, insurance code, note)
 * from an Appointment, and formats those fields back into note text. The Appointment constructor
 * stores the Id and calls InitByApp, which picks one parser. The choice depends on the appointment
 * source and on whether its Note contains "PACIENT:": esParse for Web, clickDocParse for ClickDoc,
 * and otherwise noEsOrModifiedApp, which reads names from the Label and everything else from the
 * Note. A parser writes only the fields its patterns find, unless it explicitly resets a field to
 * empty, so an unmatched field keeps its earlier value (null on a fresh instance).
 * GetNoteWithFormatedData writes the short prefixes that noEsOrModifiedApp reads back, and
 * GetNoteWithFormatedDataByClickDoc writes the labelled lines that clickDocParse looks for.
 */
using cz.valvivex.com.EBooking;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace EBooking
{
    public class AppToPatientWrapper
    {
        /// <summary>
        /// Only InitByApp sets this, from the appointment's Id. There is no setter, so a wrapper
        /// built with the parameterless constructor keeps the default Guid.
        /// </summary>
        private Guid appId;

        private string birth;

        private string email;

        private string foreName;

        private string gender;

        private string insuranceCode;

        private string note;

        private string phone;

        private string rc;

        private string sureName;

        /// <summary>
        /// XmlSerializer, used by ToString, needs a public parameterless constructor. An instance
        /// made this way has every string field null.
        /// </summary>
        public AppToPatientWrapper() { }

        /// <summary>
        /// All parsing is delegated to InitByApp, which dereferences app, so app must not be null.
        /// </summary>
        public AppToPatientWrapper(Appointment app)
        {
            this.InitByApp(app);
        }

        /// <summary>
        /// This property is read-only, so XmlSerializer leaves it out of the XML that ToString
        /// produces.
        /// </summary>
        public Guid AppId
        {
            get
            {
                return this.appId;
            }
        }

        public string Birth
        {
            get
            {
                return this.birth;
            }
            set
            {
                this.birth = value;
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }

        public string ForeName
        {
            get
            {
                return this.foreName;
            }
            set
            {
                this.foreName = value;
            }
        }

        public string Gender
        {
            get
            {
                return this.gender;
            }
            set
            {
                this.gender = value;
            }
        }

        public string InsuranceCode
        {
            get
            {
                return this.insuranceCode;
            }
            set
            {
                this.insuranceCode = value;
            }
        }

        public string Note
        {
            get
            {
                return this.note;
            }
            set
            {
                this.note = value;
            }
        }

        public string Phone
        {
            get
            {
                return this.phone;
            }
            set
            {
                this.phone = value;
            }
        }

        public string Rc
        {
            get
            {
                return this.rc;
            }
            set
            {
                this.rc = value;
            }
        }

        public string SureName
        {
            get
            {
                return this.sureName;
            }
            set
            {
                this.sureName = value;
            }
        }

        /// <summary>
        /// Appends each non-empty field in a fixed order, each followed by one space, using the
        /// prefixes "Rč:", "Tel:", "Zp:", "P:" and "N:". These are the prefixes noEsOrModifiedApp
        /// matches case-insensitively. Note and Email are written without a prefix, and the names
        /// are left out. Example: Note "x", Rc "800101/1234" and Phone "123456789" give "x
        /// Rč:800101/1234 Tel:123456789 ", with a trailing space. If every field is empty, the
        /// result is an empty string.
        /// </summary>
        public string GetNoteWithFormatedData()
        {
            string str = string.Empty;
            if (!string.IsNullOrEmpty(Note))
            {
                str = str + Note + " ";
            }
            if (!string.IsNullOrEmpty(Rc))
            {
                str = str + "Rč:" + Rc + " ";
            }
            if (!string.IsNullOrEmpty(Phone))
            {
                str = str + "Tel:" + Phone + " ";
            }
            if (!string.IsNullOrEmpty(InsuranceCode))
            {
                str = str + "Zp:" + InsuranceCode + " ";
            }
            if (!string.IsNullOrEmpty(Email))
            {
                str = str + Email + " ";
            }
            if (!string.IsNullOrEmpty(Gender))
            {
                str = str + "P:" + Gender + " ";
            }
            if (!string.IsNullOrEmpty(Birth))
            {
                str = str + "N:" + Birth + " ";
            }
            return str;
        }

        /// <summary>
        /// Builds labelled lines in the order note, "zp: ", "PACIENT: " (surname, forename,
        /// optional birth date in parentheses), "rc: ", "telefon: " and "email: "; these are the
        /// labels clickDocParse reads. A "\n" goes before a part only when text already precedes
        /// it, so the result never starts with a newline. Gender is never written. Example:
        /// InsuranceCode "111", SureName "Aaa", ForeName "Bbb" and Birth "01.02.1990" give "zp:
        /// 111\nPACIENT: Aaa Bbb (narozen 01.02.1990)".
        /// </summary>
        public string GetNoteWithFormatedDataByClickDoc()
        {
            string str = string.Empty;
            if (!string.IsNullOrEmpty(Note))
            {
                str += Note;
            }
            if (!string.IsNullOrEmpty(InsuranceCode))
            {
                str = str + ((str.Length == 0 ? "" : "\n")) + "zp: " + InsuranceCode;
            }
            // The PACIENT line is written even when both names are null or empty, because
            // concatenation treats null as empty; the result is then "PACIENT:  ".
            str = str + ((str.Length == 0 ? "" : "\n")) + "PACIENT: " + SureName + " "+ ForeName ;
            // x holds the parenthesised detail. Only the birth date feeds it, and the parentheses
            // are added only when it is non-empty.
            string x = string.Empty;
            if (!string.IsNullOrEmpty(Birth))
            {
                x = x + (x.Length == 0 ? "" : " ") + "narozen " + Birth;
            }

            if (x.Length > 0)
            {
                str += " (" + x + ")";
            }

            if (!string.IsNullOrEmpty(Rc))
            {
                str = str + ((str.Length == 0 ? "" : "\n")) + "rc: " + Rc;
            }
            if (!string.IsNullOrEmpty(Phone))
            {
                str = str + ((str.Length == 0 ? "" : "\n")) + "telefon: " + Phone;
            }
            if (!string.IsNullOrEmpty(Email))
            {
                str = str + ((str.Length == 0 ? "" : "\n")) + "email: " + Email;
            }           
            return str;
        }

        /// <summary>
        /// Serializes the runtime type with a newly built XmlSerializer into a string, so only
        /// public read/write properties appear in the output.
        /// </summary>
        public override string ToString()
        {
            XmlSerializer ser = new XmlSerializer(this.GetType());
            using (StringWriter stringW = new StringWriter())
            {
                ser.Serialize(stringW, this);
                return stringW.ToString();
            }
        }

        /// <summary>
        /// Reads the ClickDoc layout, one labelled item per line, from app.Note; Multiline makes ^
        /// match at each line start. Steps run in order and later matches overwrite earlier ones,
        /// so a "mobil:" line replaces a value taken from "telefon:". Gender is captured by the
        /// first pattern but never stored here.
        /// </summary>
        private void clickDocParse(Appointment app)
        {
            // PACNAME takes letters, including the listed accented ones, and spaces after
            // "PACIENT: ". The optional group only matches when the line ends with a gender word
            // followed by ")", but PACNAME is captured either way.
            string pattern = @"^\s*PACIENT: (?<PACNAME>[a-zA-ZáčďéěíňóřšťůúýžÁČĎÉĚÍŇÓŘŠŤŮÚÝŽ ]*)(\(.*(?<BIRTH>\d{2}\.\d{2}\.\d{4}).*(?<GENDER>žena|muž)\)$)?";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match m = regex.Match(app.Note);
            if (m.Success)
            {
                string pacname = m.Groups["PACNAME"].Value;
                if (!String.IsNullOrEmpty(pacname))
                {
                    // The first word becomes SureName and the rest becomes ForeName. Example:
                    // PACNAME "Aaa Bbb " (keeping the space before "(") splits into three parts,
                    // so ForeName is Substring(4), trimmed to "Bbb". A single word with no
                    // trailing space leaves ForeName unchanged.
                    this.SureName = pacname.Trim().Split(' ')[0];
                    if (pacname.Split(' ').Length > 1)
                    {
                        ForeName = pacname.Substring(SureName.Length + 1).Trim();
                    }
                }
            }

            // Birth is searched on its own, so a date on the PACIENT line is found even when the
            // gender part of the first pattern fails. The greedy .* stops within the line, so the
            // last date on that line wins.
            pattern = @"^\s*PACIENT:.*(?<BIRTH>\d{2}\.\d{2}\.\d{4})";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Birth = m.Groups["BIRTH"].Value;
            }

            // (EDGEIX -783): podporujeme posílání emailu, telefonu i jako poznámka (ale i jen jako poznámka...)
            // bez PACIENT
            pattern = @"([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z0-9_-]+)";
            // Takes the first e-mail-like token anywhere in the note, labelled or not and on any
            // line.
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                Email = m.Value;
            }

            // The digit group may match nothing, so a "telefon:" label followed by non-digits sets
            // Phone to an empty string.
            pattern = @"^\s*telefon:?\s?(?<TELEPHONE>[0-9+ ]*)";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                Phone = m.Groups["TELEPHONE"].Value.Trim();
            }
            
            pattern = @"^\s*mobil:?\s?(?<MOBILE>[0-9+ ]*)";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                Phone = m.Groups["MOBILE"].Value.Trim();
            }

            // Accepts 9 to 13 digits or slashes right after the label. A longer run is cut at 13
            // characters, and fewer than 9 gives no match, leaving Rc unchanged.
            pattern = @"^\s*rc:?\s?(?<RC>[0-9\/]{9,13})";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Rc = m.Groups["RC"].Value.Trim();
            }

            pattern = @"\szp:?\s?(?<ZP>[0-9]{3})"; // kvuli ZpROSTREDKOVANO OSOBOU
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            // The "\r\n" prefix supplies the leading whitespace the pattern needs, so a zp value
            // at the very start of the note is also found.
            m = regex.Match("\r\n"+app.Note);

            if (m.Success)
            {
                this.insuranceCode = m.Groups["ZP"].Value.Trim();
            }

            // Every whitespace-preceded zp value is removed together with that whitespace, and the
            // NOTE pattern below reads this copy.
            string mynote = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(app.Note, "");

            // Without Multiline, ^ is the start of the whole text, and Singleline lets .* cross
            // lines. NOTE is therefore everything before the last "PACIENT:", trimmed. With no
            // match, Note becomes empty.
            pattern = @"^\s*(?<NOTE>.*)PACIENT:";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            m = regex.Match(mynote);
            
            if (m.Success)
            {
                this.Note = m.Groups["NOTE"].Value.Trim();
            }
            else
            { 
                this.Note = string.Empty;
            }
        }

        /// <summary>
        /// Copies e-mail, mobile number, first and last name and the patient note from fixed
        /// absolute XPaths. Only the document that owns es matters, not which element is passed. A
        /// field whose node is absent keeps its value.
        /// </summary>
        [Obsolete("parsing from es XML is bad")]
        private void esApp(XmlElement es) // electronic screening 2017 EDGEIX-1332
        {
            XmlNode emailAddressTag = es.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/emailaddress");

            if (emailAddressTag != null)
            {
                this.email = emailAddressTag.InnerText;
            }

            XmlNode mobileNumber = es.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/mobilenumber");
            if (mobileNumber != null)
            {
                this.phone = mobileNumber.InnerText;
            }

            XmlNode firstName = es.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/firstname");
            if (firstName != null)
            {
                this.foreName = firstName.InnerText;
            }

            XmlNode lastName = es.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/lastname");
            if (lastName != null)
            {
                this.sureName = lastName.InnerText;
            }

            XmlNode patientNote = es.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patientnote");
            if (patientNote != null)
            {
                this.note = patientNote.InnerText;
            }
        }

        /// <summary>
        /// Reads the Web layout from app.Note. Here the first word of the PACIENT name goes to
        /// foreName and the rest to sureName, the reverse of clickDocParse. Every label must be
        /// followed by exactly ": " with one space. Gender needs ")" right after it, and the
        /// insurance code takes 1 to 5 digits.
        /// </summary>
        private void esParse(Appointment app) // electronic screening 2017 EDGEIX-1332
        {
            string patpattern = @"^\s*PACIENT: (?<PACNAME>[a-zA-ZáčďéěíňóřšťůúýžÁČĎÉĚÍŇÓŘŠŤŮÚÝŽ ]*)(\(.*(?<BIRTH>\d{2}\.\d{2}\.\d{4}).*(?<GENDER>žena|muž)\)$)?";
            var regex = new Regex(patpattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match m = regex.Match(app.Note);

            if (m.Success)
            {
                string pacname = m.Groups["PACNAME"].Value;
                if (!String.IsNullOrEmpty(pacname))
                {
                    this.foreName = pacname.Trim().Split(' ')[0];
                    if (pacname.Split(' ').Length > 1)
                    {
                        this.sureName = pacname.Substring(this.foreName.Length + 1).Trim();
                    }
                }
            }

            /** 
             * NOVÉ pro narozeniny - dovnitř patpattern nedávat, protože more info může být na jiném místě některé aplikaci
             */
            string pattern = @"^\s*PACIENT:.*(?<BIRTH>\d{2}\.\d{2}\.\d{4})";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Birth = m.Groups["BIRTH"].Value;
            }

            pattern = @"^\s*PACIENT:.*(?<GENDER>žena|muž)\)";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Gender = m.Groups["GENDER"].Value;
            }

            // (EDGEIX -783): podporujeme posílání emailu, telefonu i jako poznámka (ale i jen jako poznámka...)
            // bez PACIENT
            pattern = @"([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z0-9_-]+)";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Email = m.Value;
            }

            pattern = @"^\s*telefon: (?<TELEPHONE>[0-9+ ]*)";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Phone = m.Groups["TELEPHONE"].Value.Trim();
            }

            pattern = @"^\s*rc: (?<RC>[0-9\/]{9,13})";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Rc = m.Groups["RC"].Value.Trim();
            }

            pattern = @"^\s*zp: (?<ZP>\d{1,5})";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.InsuranceCode = m.Groups["ZP"].Value.Trim();
            }

            /**
             * NOVÉ - poznámky do pole poznámka atp
             */
            pattern = @"^\s*POZNÁMKA PACIENTA: (?<NOTE>.*)";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            // Because . stops at the line end, Note is only the rest of the first "POZNÁMKA
            // PACIENTA: " line. Without that line, Note is empty before the next step.
            m = regex.Match(app.Note);
            if (m.Success)
            {
                this.Note = m.Groups["NOTE"].Value.Trim();
            }
            else
            {
                this.Note = string.Empty;
            }

            pattern = @"^\s*ZPROSTŘEDKOVÁNO OSOBOU:.*";
            regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            m = regex.Match(app.Note);
            if (m.Success)
            {
                // The first "ZPROSTŘEDKOVÁNO OSOBOU:" line is appended after "\r\n" and the whole
                // result trimmed, so with an empty note only that line remains.
                this.Note = string.Format("{0}\r\n{1}", this.Note, m.Value.Trim()).Trim();
            }
        }

        /// <summary>
        /// Only app.Source and the "PACIENT:" marker choose the parser. A Web or ClickDoc
        /// appointment without the marker falls through to the Label-and-Note parser like any other
        /// source. For those two sources Note is dereferenced by Contains, so it must not be null
        /// then.
        /// </summary>
        private void InitByApp(Appointment app)
        {
            this.appId = app.Id;

            if (app.Source == AppointmentSource.Web && app.Note.Contains("PACIENT:"))
            {
                esParse(app);
            } else if (app.Source == AppointmentSource.ClickDoc && app.Note.Contains("PACIENT:"))
            {
                clickDocParse(app);
            }
            else
            {
                noEsOrModifiedApp(app.Label, app.Note);
            }
        } 

        /// <summary>
        /// Does nothing unless label has at least two characters, in which case every field keeps
        /// its value. Otherwise names come from the label and all other fields from the note,
        /// matched case-insensitively. A field with no match is set to empty rather than left
        /// unchanged.
        /// </summary>
        private void noEsOrModifiedApp(string label, string note)
        {
            if (null != label && label.Length > 1)
            {
                #region *** parse note ***
                if (note == null)
                {
                    note = string.Empty;
                }
                string body = note;

                // patern
                string rcPattern = @"r[cč]{1}[ :]?([0-9]{6}[\/ ]?[0-9]{3,4})";
                string phonePattern = @"tel[ :]?(\+?[ 0-9]*[0-9])";
                string zpPattern = @"zp[ :]?([0-9]{3})";
                string emailPattern = @"([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z0-9_-]+)";
                string genderPattern = @"p: *(?<GENDER>žena|muž)";
                string birthDatePattern = @"n: *(?<BIRTH>\d{1,2}\.\d{1,2}\.\d{4})";

                // Remove RC, INSURANCE_COMPANY, TEL from note
                string noteTmp = new Regex( zpPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(body, "");
                string noteTmp1 = new Regex( rcPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(noteTmp, "");
                string noteTmp2 = new Regex( phonePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(noteTmp1, "");
                string noteTmp3 = new Regex( emailPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(noteTmp2, "");
                string noteTmp4 = new Regex( genderPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(noteTmp3, "");
                string noteTmp5 = new Regex( birthDatePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(noteTmp4, "");

                this.note = noteTmp5.Trim().Trim(',');

                // Remove RC and TEL from label
                Regex rr = new Regex(rcPattern);
                string labelTmp = rr.Replace(label, "");
                Regex rrr = new Regex(phonePattern);
                labelTmp = rrr.Replace(labelTmp, "");

                // The first space-separated part becomes sureName and the trimmed rest becomes
                // foreName. "Aaa Bbb Ccc" gives "Aaa" and "Bbb Ccc", while a one-word label such
                // as "Aaa" sets both to "Aaa". A leading space makes sureName empty.
                string[] labelParts = labelTmp.Split(' ');
                this.sureName = labelParts[0];

                if (labelParts.Length > 1)
                {
                    this.foreName = labelTmp.Substring(this.sureName.Length).Trim();
                }
                else
                {
                    this.foreName = labelParts[0].Trim();
                }

                // RC
                Regex rc = new Regex(rcPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                // Values are read from the unmodified note (body), not from the stripped copy, and
                // only the first match of each pattern is used.
                Match m = rc.Match(body);

                if (m.Success)
                {
                    string rcTmp = m.Groups[1].Value;
                    // A value without a slash gets one after its sixth character: "8001011234"
                    // becomes "800101/1234".
                    if (!rcTmp.Contains('/'))
                    {
                        rcTmp = String.Format("{0}/{1}", rcTmp.Substring(0, 6), rcTmp.Substring(6));
                    }
                    this.rc = rcTmp;
                }
                else
                {
                    this.rc = string.Empty;
                }

                // TEL
                Regex tel = new Regex(phonePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                m = tel.Match(body);

                if (m.Success)
                {
                    // Group 1 holds only the number, without the "tel" prefix.
                    this.phone = m.Groups[1].Value;
                }
                else
                {
                    this.phone = string.Empty;
                }

                // INSURANCE_CODE
                Regex inco = new Regex(zpPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                m = inco.Match(body);
                if (m.Success)
                {
                    this.insuranceCode = m.Groups[1].Value;
                }
                else 
                {
                    this.insuranceCode = string.Empty;
                }

                // email
                Regex emailRegex = new Regex(emailPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                m = emailRegex.Match(body);
                if (m.Success)
                {
                    this.email = m.Value;
                }
                else
                {
                    this.email = string.Empty;
                }

                // gneder
                Regex genderRegex = new Regex(genderPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                m = genderRegex.Match(body);
                if (m.Success)
                {
                    this.gender = m.Groups["GENDER"].Value;
                }
                else
                {
                    this.gender = string.Empty;
                }

                // birth
                Regex birthDateRegex = new Regex(birthDatePattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                m = birthDateRegex.Match(body);
                if (m.Success)
                {
                    this.birth = m.Groups["BIRTH"].Value;
                }
                else
                {
                    this.birth = string.Empty;
                }
                #endregion
            }
        }

        /// <summary>
        /// Performs the same copy as esApp, taking the document from the first element of
        /// app.EsAppointments. First throws InvalidOperationException when that sequence is empty.
        /// </summary>
        private void parsePatientFromEsXml(Appointment app)
        {
            #region *** parse es xml ***
            XmlElement esApp = app.EsAppointments.First();

            XmlNode emailAddressTag = esApp.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/emailaddress");

            if (emailAddressTag != null)
            {
                email = emailAddressTag.InnerText;
            }

            XmlNode mobileNumber = esApp.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/mobilenumber");
            if (mobileNumber != null)
            {
                phone = mobileNumber.InnerText;
            }

            XmlNode firstName = esApp.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/firstname");
            if (firstName != null)
            {
                foreName = firstName.InnerText;
            }

            XmlNode lastName = esApp.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patient/lastname");
            if (lastName != null)
            {
                sureName = lastName.InnerText;
            }

            XmlNode patientNote = esApp.OwnerDocument.DocumentElement.SelectSingleNode("/appointment/patientnote");
            if (patientNote != null)
            {
                note = patientNote.InnerText;
            }
            #endregion
        }

    }
}
