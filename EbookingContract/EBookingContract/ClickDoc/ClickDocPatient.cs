/*
 * Converts a patient between three shapes: a domain Patient, a database row whose columns follow
 * GetTableDescription, and the key-value pairs of a ClickDoc persons request. Personal fields are
 * kept in a single private JSON object. The Patient constructor fills it, and the AisData property
 * exposes it as a string for storage and parses it back when loaded from a row. The read-only
 * getters look up individual keys in that JSON and fall back to an empty string, false or null
 * when a key is missing. GenerateClickDocParamsRequest reads only through those getters plus AisId
 * and Blocked.
 */
using cz.valvivex.com.EBooking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EbookingContract.ClickDoc
{
    public class ClickDocPatient
    {
        /// <summary>
        /// These are the key names inside the AisData JSON. The birthdate format is shared by the
        /// writer in the Patient constructor and the parser in BirthDate, so changing it would make
        /// earlier stored JSON unreadable as a date.
        /// </summary>
        private const string JSON_BIRTHDATE = "birthdate";
        private const string JSON_BIRTHDATE_FORMAT = "yyyyMMdd";
        private const string JSON_EMAIL = "email";
        private const string JSON_EXCLUDED = "excluded";
        private const string JSON_FIRSTNAME = "firstname";
        private const string JSON_INSURANTID = "insurantid";
        private const string JSON_LASTNAME = "lastname";
        private const string JSON_MOBILE = "mobile";
        private const string JSON_PHONE = "phone";
        private const string JSON_ZP = "zp";
        //Patient properties embedded in Ais data
        private JObject jAisData;

        public ClickDocPatient()
        {

        }
        /// <summary>
        /// Keys are added only when a value is present. The getters then return their defaults for
        /// anything omitted. patient.Contacts must not be null, because FirstOrDefault is called on
        /// it directly.
        /// </summary>
        public ClickDocPatient(Patient patient) : this()
        {
            this.AisId = patient.PatientAisId;
            this.ClickDocId = string.Empty;
            // The external systems are joined with commas, so {"A","B"} becomes "A,B". A null
            // collection becomes an empty string.
            this.AisExtSystem = patient.ExternalSystem == null ? string.Empty : string.Join(",", patient.ExternalSystem);
            var jNewAisData = new JObject();
            jNewAisData.Add(JSON_FIRSTNAME, patient.ForeName);
            jNewAisData.Add(JSON_LASTNAME, patient.SureName);
            if (patient.Birthday != null)
                jNewAisData.Add(JSON_BIRTHDATE, patient.Birthday.Value.ToString(JSON_BIRTHDATE_FORMAT));
            // A "?" value is treated as unknown and leaves the key out, the same as an empty
            // value.
            if (!string.IsNullOrEmpty(patient.Rc) && (patient.Rc != "?"))
                jNewAisData.Add(JSON_INSURANTID, patient.Rc);
            if (!string.IsNullOrEmpty(patient.ZP) && (patient.ZP != "?"))
                jNewAisData.Add(JSON_ZP, patient.ZP);
            // Only the first contact of each type is used. A matching contact with an empty value
            // adds no key.
            var email = patient.Contacts.FirstOrDefault(c => c.Type == ContactType.PersonalEmail);
            if (email != null)
                if (!string.IsNullOrEmpty(email.ContactValue))
                {
                    jNewAisData.Add(JSON_EMAIL, email.ContactValue);
                }
            var mobile = patient.Contacts.FirstOrDefault(c => c.Type == ContactType.PersonalMobile);
            if (mobile != null)
                if (!string.IsNullOrEmpty(mobile.ContactValue))
                {
                    jNewAisData.Add(JSON_MOBILE, mobile.ContactValue);
                }
            var phone = patient.Contacts.FirstOrDefault(c => c.Type == ContactType.HomePhone);
            if (phone != null)
                if (!string.IsNullOrEmpty(phone.ContactValue))
                {
                    jNewAisData.Add(JSON_PHONE, phone.ContactValue);
                }
            // Excluded is always written, so the Excluded getter finds it for objects built here.
            jNewAisData.Add(JSON_EXCLUDED, patient.Excluded);

            this.jAisData = jNewAisData;

            //ClickDoc data, normally not set by this constructor, but set by read of the same data
            //when patient record already exists in ClickDoc
            Active = false;
            Blocked = false;
            IsSync = false;
        }
        /// <summary>
        /// Column indices must match the order from GetTableDescription. A null element throws on
        /// ToString. Columns 5 to 7 must hold boxed bools, or the casts throw InvalidCastException.
        /// Column 4 is parsed with the current culture.
        /// </summary>
        public ClickDocPatient(Object[] rec) : this()
        {
            this.AisId = rec[0].ToString();
            this.ClickDocId = rec[1].ToString();
            this.AisExtSystem = rec[2].ToString();
            // Goes through the AisData setter, so the stored text must be valid JSON or
            // JObject.Parse throws.
            this.AisData = rec[3].ToString();
            this.AisVerified = DateTime.Parse(rec[4].ToString());
            this.Active = (bool)rec[5];
            this.Blocked = (bool)rec[6];
            this.IsSync = (bool)rec[7];
        }
        public bool Active { get; set; }
        public string AisData
        {
            get
            {
                // Serializes the current JSON object. After the parameterless constructor it is
                // still null, and Json.NET then returns the text "null".
                return JsonConvert.SerializeObject(this.jAisData);
            }
            set
            {
                this.jAisData = JObject.Parse(value);
            }
        }
        public string AisExtSystem { get; set; }
        public string AisId { get; set; }
        public DateTime AisVerified { get; set; }
        public DateTime? BirthDate
        {
            get
            {
                // Only text exactly in yyyyMMdd form, parsed with the invariant culture, yields a
                // date. For example "19800131" gives 31 January 1980, while any other text gives
                // null rather than throwing.
                DateTime? birthDate = null;
                if (this.jAisData != null)
                {
                    if (this.jAisData.TryGetValue(JSON_BIRTHDATE, out JToken jBirthDate))
                    {
                        if (DateTime.TryParseExact((string)jBirthDate,
                            JSON_BIRTHDATE_FORMAT,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out DateTime dBirthDate))
                            birthDate = dBirthDate;
                    }
                }
                return birthDate;
            }
        }
        public bool Blocked { get; set; }
        public string ClickDocId { get; set; }
        public string EmailAddress
        {
            get
            {
                string email = string.Empty;
                if (this.jAisData != null)
                {
                    if (this.jAisData.TryGetValue(JSON_EMAIL, out JToken jEmail))
                        email = (string)jEmail;
                }
                return email;
            }
        }
        public bool Excluded
        {
            get
            {
                // The token is cast directly to bool, so stored JSON needs a boolean or
                // boolean-convertible value under "excluded".
                bool excluded = false;
                if (this.jAisData != null)
                {
                    if (this.jAisData.TryGetValue(JSON_EXCLUDED, out JToken jExcluded))
                        excluded = (bool)jExcluded;
                }
                return excluded;
            }
        }
        public string FirstName
        {
            get
            {
                string firstName = string.Empty;
                if (this.jAisData != null)
                {
                    JToken jFirstName;
                    if (this.jAisData.TryGetValue(JSON_FIRSTNAME, out jFirstName))
                        firstName = (string)jFirstName;
                }
                return firstName;
            }
        }
        /// <summary>
        /// Returns the value stored under "insurantid", which the Patient constructor takes from
        /// Rc.
        /// </summary>
        public string InsurantionId
        {
            get
            {
                string insuranceId = string.Empty;
                if (this.jAisData != null)
                {
                    if (this.jAisData.TryGetValue(JSON_INSURANTID, out JToken jInsuranceId))
                        insuranceId = (string)jInsuranceId;
                }
                return insuranceId;
            }
        }
        public bool IsSync { get; set; }
        public string LastName
        {
            get
            {
                string lastName = string.Empty;
                if (this.jAisData != null)
                {
                    if (this.jAisData.TryGetValue(JSON_LASTNAME, out JToken jLastName))
                        lastName = (string)jLastName;
                }
                return lastName;
            }
        }
        public string MobileNumber
        {
            get
            {
                string mobilePhone = string.Empty;
                if (this.jAisData != null)
                {
                    if (this.jAisData.TryGetValue(JSON_MOBILE, out JToken jMobilePhone))
                        mobilePhone = (string)jMobilePhone;
                }
                return mobilePhone;
            }
        }
        public string PhoneNumber
        {
            get
            {
                string phone = string.Empty;
                if (this.jAisData != null)
                {
                    if (this.jAisData.TryGetValue(JSON_PHONE, out JToken jPhone))
                        phone = (string)jPhone;
                }
                return phone;
            }
        }

        /// <summary>
        /// Defines column order for rows read by the Object[] constructor, whose indices depend on
        /// this sequence.
        /// </summary>
        public static string[] GetTableDescription()
        {
            //New item will be added as NULL to older records
            //Any delete or change in order is not allowed
            return new string[] {
                "ais_id",
                "clickdoc_id",
                "ais_extsystem",
                "ais_data",
                "ais_verified",
                "active",
                "blocked",
                "is_sync"
            };
        }

        /// <summary>
        /// Create List of Tuples (key, value) for parameters of request like.
        /// These key-value pairs are then converted to url parameter.
        /// </summary>
        /// <returns>List of key-value pairs, value can be null</returns>
        public List<Tuple<string, string>> GenerateClickDocParamsRequest(int index)
        {
            // The index selects the persons[] slot, so several patients can share one request.
            // With index 2, the first name goes under "persons[2][first_name]". The method always
            // returns the same 12 keys in a fixed order.
            var parParams = new List<Tuple<string, string>>();

            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][remote_person_id]", index), string.Empty));
            // AisId must be set, since ToString is called on it.
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][local_person_id]", index), AisId.ToString()));
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][first_name]", index), this.FirstName));
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][family_name]", index), this.LastName));
            //Each of phone and mobile falls back to the other one
            var telephone = string.IsNullOrEmpty(PhoneNumber) ? MobileNumber : PhoneNumber;
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][telephone]", index), telephone));
            // With PhoneNumber "" and MobileNumber "123", both telephone and mobile are sent as
            // "123". When both are empty, both are sent empty.
            var mobile = string.IsNullOrEmpty(MobileNumber) ? PhoneNumber : MobileNumber;
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][mobile]", index), mobile));
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][email]", index), this.EmailAddress));
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][inss]", index), this.InsurantionId));
            // Reformats the stored yyyyMMdd birthdate as yyyy-MM-dd. A missing or unparseable date
            // is sent as an empty value.
            var birthday = this.BirthDate.HasValue ? this.BirthDate.Value.ToString("yyyy-MM-dd") : string.Empty;
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][birthdate]", index), birthday));
            // The language is fixed to "cs" for every patient.
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][language]", index), "cs"));
            //Blocked patient is sent with status 0, otherwise 1
            if (this.Blocked)
                parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][status]", index), "0"));
            else
                parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][status]", index), "1"));
            //Always not deleted
            parParams.Add(new Tuple<string, string>(string.Format("persons[{0}][deleted]", index), "0"));

            // The pairs are not URL-encoded here. Encoding is left to whatever turns them into
            // request parameters.
            return parParams;
        }
    }
}
