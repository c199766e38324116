/*
 * Turns a flat list of property/value pairs into a typed settings object, and declares the data
 * contracts for cached appointment segments and patient information bundles. The ClickDocInfo
 * constructor looks up each known property name in the item list and parses it; a missing or
 * unparseable value falls back to a built-in default. Those settings then drive the Url property
 * and IsImplemented. The remaining classes are mostly plain serializable property bags.
 * DateSegmentRefAppointmentsKey adds equality so keys can be matched, and
 * PaciInfoDataRequestConstants lists the request names a caller can ask for.
 */
namespace cz.valvivex.com.EBooking
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ClickDocInfo
    {
        /// <summary>
        /// Starts as an empty array, so an instance built with the parameterless constructor holds
        /// no items. Every property then keeps its type default (0, null or false), not the
        /// fallbacks the other constructor applies.
        /// </summary>
        readonly ClickDocInfoItem[] clickDocInfoItems = new ClickDocInfoItem[] { };

        public ClickDocInfo() { }
        /// <summary>
        /// Each lookup takes the first item whose Property equals the name exactly
        /// (case-sensitive), so later duplicates are ignored. A null Items array makes the LINQ
        /// Where call throw ArgumentNullException.
        /// </summary>
        public ClickDocInfo(ClickDocInfoItem[] Items, string installation_id_default) : this()
        {
            clickDocInfoItems = Items;

            // installation_id_default is only a fallback. An "installation_id" item overrides it
            // even when that item's Value is null or empty.
            Installation_id = installation_id_default;

            var item = clickDocInfoItems.Where(itm => itm.Property == "client_id").FirstOrDefault();
            if (item != null) Client_id = item.Value;

            item = clickDocInfoItems.Where(itm => itm.Property == "client_secrect").FirstOrDefault();
            if (item != null) Client_secrect = item.Value;

            item = clickDocInfoItems.Where(itm => itm.Property == "installation_id").FirstOrDefault();
            if (item != null) Installation_id = item.Value;

            item = clickDocInfoItems.Where(itm => itm.Property == "app_row_version").FirstOrDefault();
            if (item != null)
            {
                // If the value does not parse, arw is 0, so App_row_version becomes 0 rather than
                // staying unset.
                int.TryParse(item.Value, out int arw);
                App_row_version = arw;
            }


            // The environment default depends on the credentials. With both Client_id and
            // Client_secrect null or empty it becomes PRODUCTION; if either has a value it stays
            // ACCEPTANCE. A non-empty "environment" item that Enum.TryParse accepts
            // (case-sensitive name or numeric text) overrides this choice.
            EbookingContract.ClickDoc.ClickDocEnvironment env = EbookingContract.ClickDoc.ClickDocEnvironment.ACCEPTANCE;
            if (string.IsNullOrEmpty(Client_id) && string.IsNullOrEmpty(Client_secrect))
            {
                env = EbookingContract.ClickDoc.ClickDocEnvironment.PRODUCTION;
            }

            item = clickDocInfoItems.Where(itm => itm.Property == "environment").FirstOrDefault();
            if (item != null && !string.IsNullOrEmpty(item.Value))
            {
                if (Enum.TryParse(item.Value, out EbookingContract.ClickDoc.ClickDocEnvironment xEnv)) env = xEnv;
            }
            Environment = env;

            DateTime? gpl_start = null;
            item = clickDocInfoItems.Where(itm => itm.Property == "gpl_start").FirstOrDefault();
            // Date settings must be exactly 14 digits in year, month, day, hour, minute, second
            // order with no separators, parsed with the invariant culture. Any other form leaves
            // the property null.
            if (item != null && DateTime.TryParseExact(item.Value, "yyyyMMddHHmmss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime xGplStart))
            {
                gpl_start = xGplStart;
            }
            Gpl_start = gpl_start;

            DateTime? gpl_end = null;
            item = clickDocInfoItems.Where(itm => itm.Property == "gpl_end").FirstOrDefault();
            if (item != null && DateTime.TryParseExact(item.Value, "yyyyMMddHHmmss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime xGplEnd))
            {
                gpl_end = xGplEnd;
            }
            Gpl_end = gpl_end;

            string gpl_lastpatient = string.Empty;
            item = clickDocInfoItems.Where(itm => itm.Property == "gpl_lastpatient").FirstOrDefault();
            if (item != null) gpl_lastpatient = item.Value;
            Gpl_lastpatient = gpl_lastpatient;

            // Numeric fallbacks used when the item is missing or not an integer: part period 10,
            // part limit 1000, short period 1440, long period 14400. A parsed value is taken as
            // is, including zero or negative numbers.
            int gpl_partperiod = 10;
            item = clickDocInfoItems.Where(itm => itm.Property == "gpl_partperiod").FirstOrDefault();
            if (item != null && int.TryParse(item.Value, out int xGplPartperiod)) gpl_partperiod = xGplPartperiod;
            Gpl_partperiod = gpl_partperiod;

            int gpl_partlimit = 1000;
            item = clickDocInfoItems.Where(itm => itm.Property == "gpl_partlimit").FirstOrDefault();
            if (item != null && int.TryParse(item.Value, out int xGplPartlimit)) gpl_partlimit = xGplPartlimit;
            Gpl_partlimit = gpl_partlimit;

            int gpl_shortperiod = 1440;
            item = clickDocInfoItems.Where(itm => itm.Property == "gpl_shortperiod").FirstOrDefault();
            if (item != null && int.TryParse(item.Value, out int xGplShortperiod)) gpl_shortperiod = xGplShortperiod;
            Gpl_shortperiod = gpl_shortperiod;

            int gpl_longperiod = 14400;
            item = clickDocInfoItems.Where(itm => itm.Property == "gpl_longperiod").FirstOrDefault();
            if (item != null && int.TryParse(item.Value, out int xGplLongperiod)) gpl_longperiod = xGplLongperiod;
            Gpl_longperiod = gpl_longperiod;

            EbookingContract.ClickDoc.ClickDocPatsSyncMode pats_sync_mode = EbookingContract.ClickDoc.ClickDocPatsSyncMode.NONE;
            item = clickDocInfoItems.Where(itm => itm.Property == "pats_sync_mode").FirstOrDefault();
            // When the item exists, TryParse writes its result over the NONE default. On failure
            // that result is the enum's zero value.
            if (item != null) Enum.TryParse(item.Value, out pats_sync_mode);
            Pats_sync_mode = pats_sync_mode;

            string pats_sync_extsystem = string.Empty;
            item = clickDocInfoItems.Where(itm => itm.Property == "pats_sync_extsystem").FirstOrDefault();
            if (item != null) pats_sync_extsystem = item.Value;
            Pats_sync_extsystem = pats_sync_extsystem;

            DateTime? pats_updcheck_start = null;
            item = clickDocInfoItems.Where(itm => itm.Property == "pats_updcheck_start").FirstOrDefault();
            if (item != null && DateTime.TryParseExact(item.Value, "yyyyMMddHHmmss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime xPatsUpdcheckStart))
            {
                pats_updcheck_start = xPatsUpdcheckStart;
            }
            Pats_updcheck_start = pats_updcheck_start;

            int pats_updcheck_period = 15;
            item = clickDocInfoItems.Where(itm => itm.Property == "pats_updcheck_period").FirstOrDefault();
            if (item != null && int.TryParse(item.Value, out int xPatsUpdcheckPeriod)) pats_updcheck_period = xPatsUpdcheckPeriod;
            Pats_updcheck_period = pats_updcheck_period;

            // The patient info part limit is derived from the already resolved gpl_partlimit, so
            // this step must follow that lookup. Example: 1000 gives 100; 50 gives 5, which is
            // raised to the floor of 10. An explicit "pats_info_partlimit" item replaces the
            // derived value without the floor.
            int pats_info_partlimit = gpl_partlimit / 10;
            if (pats_info_partlimit < 10) pats_info_partlimit = 10;
            item = clickDocInfoItems.Where(itm => itm.Property == "pats_info_partlimit").FirstOrDefault();
            if (item != null && int.TryParse(item.Value, out int xPatsInfoPartlimit)) pats_info_partlimit = xPatsInfoPartlimit;
            Pats_info_partlimit = pats_info_partlimit;

            // Automatch defaults to on. It is switched off only by a value bool.TryParse reads as
            // false, such as "false" or "False"; text it cannot parse keeps it on.
            bool appPat_automatch_on = true;
            item = clickDocInfoItems.Where(itm => itm.Property == "apppat_automatch_on").FirstOrDefault();
            if (item != null && bool.TryParse(item.Value, out bool xAppPatAutomatchOn)) appPat_automatch_on = xAppPatAutomatchOn;
            AppPat_automatch_on = appPat_automatch_on;

            int appPat_automatch_period = 10;
            item = clickDocInfoItems.Where(itm => itm.Property == "apppat_automatch_period").FirstOrDefault();
            if (item != null && int.TryParse(item.Value, out int xAppPatAutomatchPeriod)) appPat_automatch_period = xAppPatAutomatchPeriod;
            AppPat_automatch_period = appPat_automatch_period;

            bool appconsist_on = false;
            item = clickDocInfoItems.Where(itm => itm.Property == "appconsist_on").FirstOrDefault();
            // A failed parse sets appconsist_on to false, which is also its default, so only a
            // parseable "true" turns it on.
            if (item != null) bool.TryParse(item.Value, out appconsist_on);
            AppConsist_on = appconsist_on;

            DateTime? appconsist_start = null;
            item = clickDocInfoItems.Where(itm => itm.Property == "appconsist_start").FirstOrDefault();
            if (item != null && DateTime.TryParseExact(item.Value, "yyyyMMddHHmmss",
               CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime xAppconsist_start))
            {
                appconsist_start = xAppconsist_start;
            }
            AppConsist_start = appconsist_start;

            DateTime? appconsist_checkedto = null;
            item = clickDocInfoItems.Where(itm => itm.Property == "appconsist_checkedto").FirstOrDefault();
            if (item != null && DateTime.TryParseExact(item.Value, "yyyyMMddHHmmss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime xAppconsist_checkedto))
            {
                appconsist_checkedto = xAppconsist_checkedto;
            }
            AppConsist_checkedto = appconsist_checkedto;


            item = clickDocInfoItems.Where(itm => itm.Property == "correlators_agenda_backup").FirstOrDefault();
            // Unlike the other string settings, this one has no empty-string fallback, so it stays
            // null when the item is absent.
            if (item != null) Correlators_agenda_backup = item.Value;


            DateTime? correlators_agenda_dtstamp = null;
            item = clickDocInfoItems.Where(itm => itm.Property == "correlators_agenda_dtstamp").FirstOrDefault();
            if (item != null && DateTime.TryParseExact(item.Value, "yyyyMMddHHmmss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime xCorrelators_agenda_dtstamp))
            {
                correlators_agenda_dtstamp = xCorrelators_agenda_dtstamp;
            }
            Correlators_agenda_dtstamp = correlators_agenda_dtstamp;
        }

        [DataMember]
        public bool AppPat_automatch_on { get; set; }
        [DataMember]
        public int AppPat_automatch_period { get; set; }

        /// <summary>
        /// The three AppConsist properties carry no DataMember attribute, so DataContractSerializer
        /// leaves them out of the serialized form.
        /// </summary>
        public DateTime? AppConsist_checkedto { get; set; }

        public bool AppConsist_on { get; set; }


        public DateTime? AppConsist_start { get; set; }

        [DataMember]
        public int App_row_version { get; set; }

        [DataMember]
        public string Client_id { get; set; }

        [DataMember]
        public string Client_secrect { get; set; }

        [DataMember]
        public EbookingContract.ClickDoc.ClickDocEnvironment Environment { get; set; }


        [DataMember]
        public string Correlators_agenda_backup { get; set; }

        [DataMember]
        public DateTime? Correlators_agenda_dtstamp { get; set; }

        [DataMember]
        public DateTime? Gpl_end { get; set; }

        [DataMember]
        public string Gpl_lastpatient { get; set; }

        [DataMember]
        public int Gpl_longperiod { get; set; }

        [DataMember]
        public int Gpl_partlimit { get; set; }

        [DataMember]
        public int Gpl_partperiod { get; set; }

        [DataMember]
        public int Gpl_shortperiod { get; set; }

        [DataMember]
        public DateTime? Gpl_start { get; set; }

        [DataMember]
        public string Installation_id { get; set; }

        [DataMember]
        public int Pats_info_partlimit { get; set; }

        [DataMember]
        public string Pats_sync_extsystem { get; set; }

        [DataMember]
        public EbookingContract.ClickDoc.ClickDocPatsSyncMode Pats_sync_mode { get; set; }

        [DataMember]
        public int Pats_updcheck_period { get; set; }

        [DataMember]
        public DateTime? Pats_updcheck_start { get; set; }


        /// <summary>
        /// Maps Environment to a base address. Any value other than ACCEPTANCE or PRODUCTION yields
        /// an empty string.
        /// </summary>
        public string Url
        {
            get
            {
                string url = string.Empty;
                switch (Environment)
                {
                    case EbookingContract.ClickDoc.ClickDocEnvironment.ACCEPTANCE: url = "https://staging.clickdoc.be"; break;
                    case EbookingContract.ClickDoc.ClickDocEnvironment.PRODUCTION: url = "https://agenda.clickdoc.be"; break;
                }
                return url;
            }
        }

        /// <summary>
        /// Fixed identification string, the same for every instance.
        /// </summary>
        public string UserAgent => "eBooking/1.1 (C# Client; .NET Framework)";
        /// <summary>
        /// Returns a new two-element array of column names each call, matching the Property/Value
        /// shape of ClickDocInfoItem.
        /// </summary>
        public static string[] GetTableDescription() { return new string[] { "property", "value" }; }
        /// <summary>
        /// Return true if all minimal conditions for integration are precent.
        /// </summary>
        public bool IsImplemented()
        {
            // Both credentials must be non-empty. This is the same test that, inverted, makes the
            // constructor default to PRODUCTION.
            return !string.IsNullOrEmpty(Client_id) && !string.IsNullOrEmpty(Client_secrect);
        }
        public override string ToString()
        {
            // Joins Environment, both credentials and Installation_id with pipe characters. Null
            // strings appear as empty segments.
            return string.Format("{0}|{1}|{2}|{3}", Environment, Client_id, Client_secrect, Installation_id);
        }
    }


    /// <summary>
    /// One name/value pair consumed by the ClickDocInfo constructor. Property is matched there by
    /// exact, case-sensitive string equality.
    /// </summary>
    public class ClickDocInfoItem
    {
        public ClickDocInfoItem() { }
        public ClickDocInfoItem(string propName, string value) : this()
        {
            Property = propName;
            Value = value;
        }
        [DataMember]
        public string Property { get; set; }
        [DataMember]
        public string Value { get; set; }
    }


    /// <summary>
    /// Pairs a key for one date segment with the appointments stored for it.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DateSegmentRefAppointments
    {
        [DataMember]
        public Appointment[] Appointments { get; set; }
        [DataMember]
        public DateSegmentRefAppointmentsKey Key { get; set; }
        /// <summary>
        /// Builds a text key from the segment's date as eight digits (year, month, day) and
        /// CalendarId formatted with the "N" format string, joined by pipes. dsr must not be null.
        /// </summary>
        public static string GetAppointmentsKey(DateSegmentRef dsr) { return string.Format("DateSegmentRef|{0}|{1}", dsr.Date.ToString("yyyyMMdd"), dsr.CalendarId.ToString("N")); }
        /// <summary>
        /// Reports -1 for a null Appointments array, so it can be told apart from an empty array,
        /// which reports 0.
        /// </summary>
        public override string ToString() { return string.Format("DateSegmentRefAppointments|{0}|{1}", Key, Appointments != null ? Appointments.Length : -1); }
    }


    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DateSegmentRefAppointmentsKey : IEquatable<DateSegmentRefAppointmentsKey>
    {
        [DataMember]
        public DateSegmentRef DateSegment { get; set; }

        [DataMember]
        public string Hash { get; set; }
        /// <summary>
        /// Hides object.Equals(object, object). It returns true only when both arguments are keys
        /// with equal Hash strings and DateSegment values equal by object.Equals. A null or non-key
        /// argument gives false, even when both are null.
        /// </summary>
        public static new bool Equals(object a, object b)
        {
            bool ret = false;
            if (a is DateSegmentRefAppointmentsKey key && b is DateSegmentRefAppointmentsKey key2)
            {
                ret = string.Equals(key.Hash, key2.Hash) && object.Equals(key.DateSegment, key2.DateSegment);
            }
            return ret;
        }
        /// <summary>
        /// Both instance overloads route through the static Equals above, so all equality paths
        /// agree.
        /// </summary>
        public override bool Equals(object obj) { return Equals(this, obj); }
        public bool Equals(DateSegmentRefAppointmentsKey other) { return Equals(this, other); }
        /// <summary>
        /// Uses only DateSegment. Keys that are equal share a DateSegment, so they hash alike,
        /// while keys differing only in Hash fall in the same bucket and are told apart by Equals.
        /// </summary>
        public override int GetHashCode() { return DateSegment.GetHashCode(); }
        /// <summary>
        /// Reads DateSegment directly, so it needs DateSegment to be set.
        /// </summary>
        public override string ToString() { return string.Format("DateSegmentRefAppointmentsKey|{0}|{1}|{2}", DateSegment.CalendarId, DateSegment.Date, Hash); }
    }
    /// <summary>
    /// Result holds keys only, while NotCached carries full segment-and-appointments entries.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class GetAppointmentsDoc
    {
        [DataMember]
        public DateSegmentRefAppointments[] NotCached { get; set; }

        [DataMember]
        public DateSegmentRefAppointmentsKey[] Result { get; set; }
    }
    /// <summary>
    /// Bundles the separately requested parts of one patient's data under PatientId. Any part may
    /// be null if it was not filled in.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PaciCrate
    {
        [DataMember]
        public PaciFinances Finances { get; set; }

        [DataMember]
        public PaciLastVisit LastVisit { get; set; }

        [DataMember]
        public PaciNote Note { get; set; }

        [DataMember]
        public Patient Patient { get; set; }

        [DataMember]
        public string PatientId { get; set; }

        [DataMember]
        public PaciPrevention[] Preventions { get; set; }
    }
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PaciFinances
    {
        /// <summary>
        /// Marked obsolete but still a DataMember, so it is still written and read during
        /// serialization.
        /// </summary>
        [DataMember]
        [Obsolete]
        public double Credit { get; set; }

        [DataMember]
        public double Income { get; set; }

        [DataMember]
        public double Saldo { get; set; }
    }
    /// <summary>
    /// The string constants name the parts of patient data a request can include.
    /// </summary>
    public class PaciInfoDataRequestConstants
    {
        public const string FINANCIES = "pacifinancies";
        public const string LAST_PREVENTIONS = "pacilastprevention";
        public const string LAST_VISIT = "pacilastvisit";
        public const string NOTES = "pacinote";
        public const string PATIENT = "paci";

        /// <summary>
        /// Returns a new array each call, in the order patient, preventions, last visit, finances,
        /// notes, so callers may change it freely.
        /// </summary>
        public static string[] GetAllPaciInfoDataRequsts()
        {
            return new string[] { PATIENT, LAST_PREVENTIONS, LAST_VISIT, FINANCIES, NOTES };
        }

        /// <summary>
        /// Requests only the note part.
        /// </summary>
        public static string[] GetNotePaciInfoDataRequsts()
        {
            return new string[] { NOTES };
        }
    }
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PaciLastVisit
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string PhysicianId { get; set; }

        [DataMember]
        public string PhysicianName { get; set; }

        [DataMember]
        public PaciReport Report { get; set; }
    }
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PaciNote
    {

        [DataMember]
        public string Alergy { get; set; }

        [DataMember]
        public string Note { get; set; }
    }
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PaciPrevention
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PaciReport
    {
        /// <summary>
        /// The constructor gives ReportRows an empty queue. DataContractSerializer does not run
        /// constructors when deserializing, so after deserialization ReportRows holds whatever the
        /// payload supplied.
        /// </summary>
        public PaciReport()
        {
            ReportRows = new Queue<PaciReportRow>();
        }

        [DataMember]
        public string DiagnoseCode { get; set; }

        [DataMember]
        public string DiagnoseCodeName { get; set; }

        /// <summary>
        /// A Queue keeps the rows in insertion order and hands them out first in, first out.
        /// </summary>
        [DataMember]
        public Queue<PaciReportRow> ReportRows { get; set; }
    }
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PaciReportRow
    {
        [DataMember]
        public string DiagnoseCode { get; set; }

        [DataMember]
        public string DiagnoseName { get; set; }

        [DataMember]
        public string ProcedureCode { get; set; }

        [DataMember]
        public string ProcedureName { get; set; }
    }
}
