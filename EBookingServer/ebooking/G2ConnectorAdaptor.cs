/*
 * Wraps an IG2Interface2 so the rest of the server can call it with typed arguments and get domain
 * objects back. Each public method builds a JObject request, usually adding userid and authuserid
 * from an ILoginInfo, and calls Inner.Invoke with a method name. It then turns the JObject reply
 * into users, patients or crates, either by splitting pipe-delimited strings or by reading nested
 * objects key by key. The static BooleanSwitch gates "+" entry and "-" exit trace lines. The
 * G2ServerCapabilities instance, keyed by dbid, lets GetUpdatedPatients skip a call the server has
 * failed before and lets TryGetAuthUsers record such a failure. Batch patient lookups split their
 * ids into chunks of 200 and make one GetPacsIV call per chunk.
 */
namespace EBooking
{
    using valvivex.lib.service;
    using valvivex.servermanager;
    using cz.valvivex.com.EBooking;
    using EBookingServer;
    using EBookingServer.EServices;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using EBooking.EServices;

    public class G2ConnectorAdaptor
    {
        /// <summary>
        /// Static, so every adaptor instance shares one switch. It is named after the lower-cased
        /// class name and given a default value of "1", which leaves it enabled unless
        /// configuration overrides it. Only the calls that test ssIntf.Enabled depend on it; a few
        /// plain Trace.WriteLine calls below always write.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G2ConnectorAdaptor).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G2ConnectorAdaptor), "1");
        /// <summary>
        /// Identifies the server database behind this adaptor. It keys the capability records, it
        /// is the prefix of the global patient ids "{dbid}_{aisId}" built in MapUsrAV and ValidApp,
        /// and MapUsrAV uses it to filter its input ids.
        /// </summary>
        private Guid dbid;
        private IG2Interface2 inner;
        private G2ServerCapabilities g2Capabilities;

        /// <summary>
        /// A null capabilities argument is replaced by a new G2ServerCapabilities. Every method can
        /// then call g2Capabilities without a null check.
        /// </summary>
        public G2ConnectorAdaptor(Guid dbid, IG2Interface2 g2Interface, G2ServerCapabilities g2Capabilities)
        {
            this.dbid = dbid;
            inner = g2Interface;

            if (g2Capabilities != null)
            {
                this.g2Capabilities = g2Capabilities;
            }
            else
            {
                this.g2Capabilities = new G2ServerCapabilities();
            }
        }

        public string AisType
        {
            get { return inner.AisType; }
        }

        public Guid Dbid
        {
            get { return dbid; }
        }

        public G2ServerCapabilities G2Capabilities
        {
            get { return g2Capabilities; }
        }

        public IG2Interface2 Inner
        {
            get { return inner; }
        }

        /// <summary>
        /// Releases nothing; the wrapped interface is not disposed here.
        /// </summary>
        public void Dispose()
        { }

        /// <summary>
        /// Each row from getUsers is split on '|'. Field 0 is the AIS id (int.Parse, so a
        /// non-numeric id throws) and fields 1 to 6 are name, short name, abbreviation, role, ICP
        /// and specialty. An optional field 7 equal to "1" marks the user disabled. For example,
        /// "12|Name|Short|AB|R|123|S|1" gives AisId 12 and IsDisabled true. Rows whose id is 0 are
        /// dropped. Every kept row needs at least seven fields, or the indexing throws.
        /// </summary>
        public User[] GetAllUsers(ILoginInfo loginInfo)
        {
            var users = new Queue<User>();
            // getUsers is a lazy iterator, so the "GetUsers" invoke only runs when the foreach
            // below starts enumerating.
            var userStrings = getUsers("GetUsers", loginInfo);

            foreach (var userString in userStrings)
            {
                var user = new User();
                var userParts = userString.Split('|');
                // The disabled flag is read before the id is parsed; rows with only seven fields
                // are simply treated as enabled.
                if (userParts.Length > 7 && userParts[7] == "1")
                {
                    user.IsDisabled = true;
                }

                user.AisId = int.Parse(userParts[0]);
                if (user.AisId != 0)
                {
                    user.Name = userParts[1];
                    user.ShortName = userParts[2];
                    // The short name is capped at 32 characters; a longer one keeps its first 32.
                    if (user.ShortName.Length > 32) user.ShortName = user.ShortName.Substring(0, 32);
                    user.Abbrev = userParts[3];
                    user.Role = userParts[4];
                    user.ICP = userParts[5];
                    user.Specialty = userParts[6];
                    users.Enqueue(user);
                }
            }

            return users.ToArray();
        }

        /// <summary>
        /// Asks the server without the key, so getEServicesInfo always returns key as null and
        /// VxInstitutionKey stays null. The institution id is the first '|' field of the trimmed
        /// result. Split always yields at least one element, so an empty result sets the id to "".
        /// </summary>
        public EServicesInfo GetEServicesInfo(ILoginInfo loginInfo)
        {
            var includeKey = false;
            var eServicesInfo = new EServicesInfo();
            string key;
            var result = getEServicesInfo(includeKey, out key, loginInfo);
            var resultParts = result.Split('|');
            if (resultParts.Length > 0)
            {
                eServicesInfo.VxInstitutionId = resultParts[0];
            }
            eServicesInfo.VxInstitutionKey = key;

            return eServicesInfo;
        }

        /// <summary>
        /// Same as GetEServicesInfo, but the request sets includeKey to "1". VxInstitutionKey then
        /// takes the reply's "key" value, or null when the reply has none or it is not a scalar.
        /// </summary>
        public EServicesInfo GetEServicesInfoWithKey(ILoginInfo loginInfo)
        {
            var includeKey = true;
            var eServicesInfo = new EServicesInfo();
            string key;
            var result = getEServicesInfo(includeKey, out key, loginInfo);
            var resultParts = result.Split('|');
            if (resultParts.Length > 0)
            {
                eServicesInfo.VxInstitutionId = resultParts[0];
            }
            eServicesInfo.VxInstitutionKey = key;

            return eServicesInfo;
        }

        /// <summary>
        /// Sends an empty object to "GetAuthUsers". Each property value of the reply that is a
        /// JObject is deserialized into an AuthorizedUser, and scalar or array values are ignored.
        /// The exit trace joins the users' ToString output with '^'.
        /// </summary>
        public AuthorizedUser[] GetG2AuthUsers()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.GetG2AuthUsers|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            var auQueue = new Queue<AuthorizedUser>();
            var jIn = new JObject();

            var jOut = Inner.Invoke("GetAuthUsers", jIn);

            foreach (var jToken in jOut.PropertyValues())
            {
                if (jToken is JObject)
                {
                    // Round-trips through a string so that Json.NET's default deserializer maps
                    // the object's properties onto AuthorizedUser.
                    var au = JsonConvert.DeserializeObject<AuthorizedUser>(jToken.ToString());
                    auQueue.Enqueue(au);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.GetG2AuthUsers|{1}{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), string.Join("^", auQueue)));

            return auQueue.ToArray();
        }

        /// <summary>
        /// Parses the '|' string returned by GetPacI. Fields 0 to 2 are name, birth number
        /// (normalized, so " 123/456 " becomes "123456") and AIS id. Fields 3 and 5 are phones, 4
        /// is an e-mail, and 6 is stored both as a Memo contact and as ZP. Returns null when the
        /// reply is empty or has fewer than three fields.
        /// </summary>
        public cz.valvivex.com.EBooking.Patient GetPatientInfo(string patientId)
        {
            Patient pac = null;
            var result = getPatInfo(patientId);

            if (!string.IsNullOrEmpty(result))
            {
                var parts = result.Split('|');
                if (parts.Length >= 3)
                {
                    pac = new Patient();
                    pac.Name = parts[0];
                    pac.Rc = NormalizeRc(parts[1]);
                    pac.PatientAisId = parts[2];
                    pac.Contacts = new List<Contact>();

                    // Empty fields are skipped, so no blank contacts are added.
                    if (parts.Length >= 4 && parts[3].Length > 0)
                        pac.Contacts.Add(new Contact(ContactType.HomePhone, parts[3]));

                    if (parts.Length >= 5 && parts[4].Length > 0)
                        pac.Contacts.Add(new Contact(ContactType.PersonalEmail, parts[4]));
                }

                // Six or more fields imply at least three, so pac has always been created by the
                // block above when this runs.
                if (parts.Length >= 6)
                {
                    if (parts[5].Length > 0)
                        pac.Contacts.Add(new Contact( ContactType.HomePhone, parts[5]));

                    if (parts.Length >= 7 && parts[6].Length > 0)
                    {
                        pac.Contacts.Add(new Contact(ContactType.Memo, parts[6]));
                        // The same field 6 value feeds both the Memo contact and ZP.
                        pac.ZP = parts[6];
                    }
                }
            }

            return pac;
        }

        /// <summary>
        /// Exceptions from the lookup are logged and turned into null. A reply that carries no PAC
        /// value still comes back from GetPatIdByRc as "" rather than null, so callers must treat
        /// both null and "" as "not found".
        /// </summary>
        public string GetPatientIdByRc(string patRc)
        {
            string result = null;
            try
            {
                var patIdFromG2 = GetPatIdByRc(patRc);
                if (patIdFromG2 != null)
                {
                    result = patIdFromG2;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Pages through patients matching a name fragment. lastPatientName is the paging anchor,
        /// number is sent as an invariant-culture string, and direction true/false is sent as
        /// "1"/"-1". Each row gives name, birth number (not normalized here, unlike
        /// GetPatientInfo), AIS id and an optional excluded flag. The switch walks only the fields
        /// actually present, so missing trailing fields keep their defaults and extra fields are
        /// ignored.
        /// </summary>
        public Patient[] GetPatients(string searchFragment, string lastPatientName, int number = 100, bool direction = true, ILoginInfo loginInfo = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatients|{1}|{2}|{3}|{4}|{5}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                 searchFragment, lastPatientName, number, direction));

            var patQueue = new Queue<Patient>();
            // getPats is lazy; the "GetPacs" invoke and any exception it throws happen at the
            // first step of the foreach below.
            var strings = getPats(searchFragment, lastPatientName, number.ToString(CultureInfo.InvariantCulture), direction ? "1" : "-1", loginInfo);
            foreach (var item in strings)
            {
                var pq = new Patient();
                var sp = item.Split('|');

                for (var i = 0; i < sp.Length; ++i)
                {
                    switch (i)
                    {
                        case 0:
                            pq.Name = sp[i];
                            break;
                        case 1:
                            pq.Rc = sp[i];
                            break;
                        case 2:
                            pq.PatientAisId = sp[i];
                            break;
                        case 3:
                            {
                                int temp = 0;
                                // Any non-zero integer means excluded, and an unparsable value
                                // means not excluded: "0" gives false, "2" gives true, "x" gives
                                // false.
                                pq.Excluded = int.TryParse(sp[i], out temp) ? temp != 0 : false;

                                break;
                            }
                    }
                }
                patQueue.Enqueue(pq);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return patQueue.ToArray();
        }

        /// <summary>
        /// Sends the ids to GetPacsIV in chunks of 200, so 450 ids make calls with 200, 200 and 50
        /// ids. Only crates that carry a Patient are kept. If any chunk throws, everything
        /// collected so far is discarded and every id is looked up again one by one with
        /// GetPatientInfo. Each failed id is logged and left out.
        /// </summary>
        public Patient[] GetPatientsInfo(string[] patientIds, ILoginInfo loginInfo)
        {
            var result = new List<Patient>();
            var fallback = false;

            try
            {
                if (patientIds != null && patientIds.Length > 0)
                {
                    const int SIZE = 200;
                    int start = 0;

                    while (start < patientIds.Length)
                    {
                        // Skip and Take copy at most SIZE ids starting at start; the last chunk
                        // holds whatever remains.
                        var currentids = patientIds.Skip(start).Take(SIZE).ToArray();

                        var pacCrates = this.getPacsInfoV(currentids, new string[] { "paci" }, loginInfo);
                        result.AddRange(pacCrates.Where(x => x?.Patient != null).Select(x => x.Patient));

                        start += SIZE;
                    }
                }
            }
            catch (Exception ex)
            {
                fallback = true;
                // Cleared because the fallback redoes every id, including those from chunks that
                // already succeeded, and would otherwise add duplicates.
                result.Clear();
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }

            if (fallback)
            {
                // Only reachable after an exception inside the non-null branch, so patientIds is
                // non-null here.
                foreach (var patId in patientIds)
                {
                    try
                    {
                        Patient pat = this.GetPatientInfo(patId);
                        if (pat != null)
                        {
                            result.Add(pat);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError($"GetPatientInfo fallback failed. pacid={patId}, ex={ex}");
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Same chunked GetPacsIV lookup as GetPatientsInfo, without the per-id fallback. On an
        /// exception the patients from chunks finished before the failure are still returned, so
        /// the result may be partial with no signal other than the trace error.
        /// </summary>
        public Patient[] GetPatientsInfoVector(string[] patientIds, ILoginInfo loginInfo)
        {
            var result = new List<Patient>();

            try
            {
                if (patientIds != null && patientIds.Length > 0)
                {
                    const int SIZE = 200;
                    int start = 0;

                    while (start < patientIds.Length)
                    {
                        var currentids = patientIds.Skip(start).Take(SIZE).ToArray();

                        var pacCrates = this.getPacsInfoV(currentids, new string[] { "paci" }, loginInfo);
                        result.AddRange(pacCrates.Where(x => x?.Patient != null).Select(x => x.Patient));

                        start += SIZE;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }

            return result.ToArray();
        }

        /// <summary>
        /// The caller chooses the query sections sent to GetPacsIV. Every crate is returned,
        /// including those without a Patient, so last visit, preventions, finances and note can be
        /// read even when the basic info is missing. Exceptions are not caught here.
        /// </summary>
        public PaciCrate[] GetPatientsInfo2(string[] patientIds, string[] paciInfoRequest, ILoginInfo loginInfo)
        {
            var result = new List<PaciCrate>();

            if (patientIds != null && patientIds.Length > 0)
            {
                const int SIZE = 200;
                int start = 0;

                while (start < patientIds.Length)
                {
                    var currentids = patientIds.Skip(start).Take(SIZE).ToArray();

                    var pacCrates = this.getPacsInfoV(currentids, paciInfoRequest, loginInfo);
                    result.AddRange(pacCrates);

                    start += SIZE;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns patients changed since refDateTime, or null (not an empty array) when the server
        /// is recorded as unable to run "getupdatedpacs" and no bypass is asked for. On any
        /// exception the method is recorded as unsupported for this dbid and null is returned. Rows
        /// are "aisId|name", which is the reverse of the GetPatients field order.
        /// </summary>
        public Patient[] GetUpdatedPatients(DateTime refDateTime, ILoginInfo loginInfo = null, bool bypassG2CapabilitiesCache = false)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetUpdatedPatients|{1}|{2}|{3}", ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), refDateTime, bypassG2CapabilitiesCache));

            Patient[] result = null;
            // Evaluated outside the try, so an exception from the capability lookup itself
            // propagates to the caller.
            var usesCapabilities = g2Capabilities.IsServerCapableOfMethod(dbid, "getupdatedpacs");
            try
            {
                if (bypassG2CapabilitiesCache || usesCapabilities)
                {
                    var patQueue = new Queue<Patient>();
                    // Lazy, so the "GetUpdatedPacs" invoke runs inside the foreach and its
                    // failures are caught by the catch below.
                    var strings = this.GetUpdatedPats(refDateTime, loginInfo);

                    foreach (var item in strings)
                    {
                        var pq = new Patient();
                        var sp = item.Split('|');

                        for (var i = 0; i < sp.Length; ++i)
                        {
                            switch (i)
                            {
                                case 0:
                                    pq.PatientAisId = sp[i];
                                    break;
                                case 1:
                                    pq.Name = sp[i];
                                    break;
                            }
                        }

                        patQueue.Enqueue(pq);
                    }

                    result = patQueue.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a transport error and not only an unsupported method,
                // marks "getupdatedpacs" unsupported for this dbid. Later calls then return null
                // unless bypassG2CapabilitiesCache is set.
                g2Capabilities.AddServerToMethodIncapability(dbid, "getupdatedpacs");

                Trace.TraceError(ex.ToString());
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetUpdatedPatients|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return result;
        }

        /// <summary>
        /// Calls "UConf" with the user id and, when non-blank, the auth user id. The reply is
        /// converted to an XmlDocument whose root element is "UConf".
        /// </summary>
        public XmlDocument GetUserConfig(int userId, string AisAuthUserId)
        {
            JObject input = new JObject();
            input["userid"] = userId;

            if (!string.IsNullOrWhiteSpace(AisAuthUserId))
            {
                input["authuserid"] = AisAuthUserId;
            }

            JObject jOut = Inner.Invoke("UConf", input);

            //array je take v moc vnorenym xml, odstranime ho.
            if(jOut[""] != null)
            {
                jOut.Remove("");
            }

            // Written unconditionally, unlike the switch-gated traces.
            Trace.WriteLine(jOut.ToString());

            // Serialized from the reply after the empty-named property has been removed.
            return JsonConvert.DeserializeXmlNode(jOut.ToString(), "UConf");
        }

        /// <summary>
        /// Lazy and public; the name of the remote function is a parameter, and GetAllUsers passes
        /// "GetUsers". Only scalar property values are yielded, as strings, and object or array
        /// values are skipped. The exit trace runs only if the caller enumerates to the end.
        /// </summary>
        public IEnumerable<string> getUsers(string getUsersFunctionName, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.{1}|{2}",
                ssIntf.DisplayName, getUsersFunctionName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            var jIn = new JObject();

            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                // An empty auth user id is omitted rather than sent.
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = authuserid;
                }
            }

            var jOut = Inner.Invoke(getUsersFunctionName, jIn);

            foreach (var jToken in jOut.PropertyValues())
            {
                if (jToken is JValue)
                {
                    yield return ((JValue)jToken).Value.ToString();
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.{1}|{2}",
                ssIntf.DisplayName, getUsersFunctionName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Serializes the change info with MSerializer, adds the login ids and calls "LogAppCh";
        /// the reply is not used. Here authuserid is sent whenever it is non-null, including "",
        /// while most other methods here skip an empty value.
        /// </summary>
        public void LogAppointmentChange(AppointmentChangeInfo info, string oldPhysicianAisId, string newPhysicianAisId, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.LogAppointmentChange|{1}|{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), info));

            var jIn = MSerializer.ToJson(info);
            
            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (authuserid != null)
                {
                    jIn["authuserid"] = authuserid;
                }
            }

            JObject jOut = Inner.Invoke("LogAppCh", jIn);

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.LogAppointmentChange|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Expects ids shaped "{guid}_{aisId}". Only ids whose guid equals this dbid and whose AIS
        /// part is non-empty are sent, each as a numbered property holding
        /// {"patient":{"patientaisid":aisId}}. Every reply property whose patient.patientaisid is
        /// non-blank becomes an entry keyed "{Dbid}_{aisId}", and a repeated id overwrites the
        /// earlier entry.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, EsAbstractPatient> MapUsrAV(IEnumerable<string> pacIds, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.MapUsrAV|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            var paciDt = new Dictionary<string, EsAbstractPatient>();

            var jIn = new JObject();

            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = loginInfo.AisAuthUserId;
                }
            }

            int i = 0;
            foreach (string guidPatientAisId in pacIds)
            {
                // Each id needs at least one '_' and a GUID before it: with no underscore
                // values[1] throws, and Guid.Parse throws on a non-GUID. With several underscores
                // only the second segment is used.
                string[] values = guidPatientAisId.Split('_');
                Guid guid = System.Guid.Parse(values[0]);
                string iPacId = values[1];

                if (!guid.Equals(this.dbid) || string.IsNullOrEmpty(iPacId))
                {
                    continue;
                }

                // The counter advances only for sent ids, so keys stay contiguous. For dbid D, the
                // input ["D_15", "E_7", "D_"] sends only "0" with patientaisid "15".
                jIn.Add(i++.ToString(), new JObject(new JProperty("patient", new JObject(new JProperty("patientaisid", iPacId)))));
            }

            // Request and reply are traced unconditionally, not through ssIntf.
            System.Diagnostics.Trace.WriteLine($"jIn|{jIn}");

            JObject jOut = Inner.Invoke("MapUsrAV", jIn);

            System.Diagnostics.Trace.WriteLine($"jOut|{jOut}");

            foreach (var patientApp in ((JToken)jOut).Children<JProperty>())
            {
                var patientAisIdTok = patientApp.Value.SelectToken("patient.patientaisid");

                if (patientAisIdTok != null)
                {
                    var patientAisId = patientAisIdTok.Value<string>();
                    if (!string.IsNullOrWhiteSpace(patientAisId))
                    {
                        var patient = EsAbstractPatient.CreateFromAppointmentJson(patientApp.Value);

                        var globalPatId = $"{Dbid}_{patientAisId}";
                        paciDt[globalPatId] = patient;
                    }
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.MapUsrAV|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return paciDt;
        }

        /// <summary>
        /// Converts the e-services patient's XML element to JSON, adds the login ids and calls
        /// "MapUsrE". pacId is the reply's patient.patientaisid as a plain AIS id with no dbid
        /// prefix, unlike ValidApp. It is null when that path is missing or its value is not a
        /// scalar.
        /// </summary>
        public void MapUsrE(IEservicesPatient esPatient, out string pacId, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.MapUsrE|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            var jIn = JObjectParser.Parse(JsonTools.SafeSerializeXmlNode(esPatient.Element));
            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = authuserid;
                }
            }

            JObject jOut = Inner.Invoke("MapUsrE", jIn);

            pacId = null;
            JToken jPat;
            if (jOut.TryGetValue("patient", out jPat) && jPat is JObject)
            {
                JToken jId;
                if (((JObject)jPat).TryGetValue("patientaisid", out jId) && jId is JValue)
                {
                    pacId = ((JValue)jId).Value.ToString();
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.MapUsrE|{1}|{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), pacId));
        }

        /// <summary>
        /// Gets auth users from vitaSuite, returns whether the method is capable to be invoked on the given server.
        /// </summary>
        public bool TryGetAuthUsers(out AuthorizedUser[] authUsers)
        {
            // Stays true unless GetG2AuthUsers throws.
            bool success = true;

            try
            {
                authUsers = GetG2AuthUsers();
            }
            catch (Exception ex)
            {
                // On any exception the server is recorded as not supporting GetAuthUsers for this
                // dbid. authUsers is set to an empty array rather than null, so callers can
                // iterate it without a check.
                g2Capabilities.SetMethodGetAuthUsersNotSupported(dbid);
                authUsers = new AuthorizedUser[] { };
                success = false;

                Trace.TraceError(ex.ToString());
            }

            return success;
        }

        /// <summary>
        /// Probes the connection by fetching all users with no login, which sends an empty request
        /// to "GetUsers". GetAllUsers fully enumerates the lazy getUsers sequence, so the invoke
        /// really happens. A parse error in the user rows also counts as unavailable.
        /// </summary>
        public bool TryG2procIsAvailable(ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.TryG2procIsAvailable|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            bool connSuccess = true;

            try
            {
                GetAllUsers(null);
            }
            catch (Exception ex)
            {
                connSuccess = false;
                Trace.TraceError(ex.ToString());
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.TryG2procIsAvailable|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return connSuccess;
        }

        /// <summary>
        /// Sends the appointment request's XML as JSON to "ValidApp". When the reply carries a
        /// non-empty patient.patientaisid, the caller's rq.PatientAisId is overwritten with
        /// "{dbid}_{aisId}". Otherwise rq is left unchanged. When the request cannot be parsed (jIn
        /// is null) nothing is sent.
        /// </summary>
        public void ValidApp(AppointmentRequest rq, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.ValidApp|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            var jIn = JObjectParser.Parse(JsonTools.SafeSerializeXmlNode(rq.Element));
            if(jIn != null)
            {
                if (loginInfo != null)
                {
                    jIn["userid"] = loginInfo.AisUserId;

                    string authuserid = loginInfo.AisAuthUserId;
                    if (!string.IsNullOrEmpty(authuserid))
                    {
                        jIn["authuserid"] = authuserid;
                    }
                }

                var jOut = Inner.Invoke("ValidApp", jIn);
                
                const string patientKey = "patient";
                const string patientAisIdKey = "patientaisid";

                JToken jTok;
                if (jOut.TryGetValue(patientKey, out jTok) && jTok is JObject)
                {
                    JToken jTok2;
                    if (((JObject)jTok).TryGetValue(patientAisIdKey, out jTok2) && jTok2 is JValue)
                    {
                        // A non-string scalar falls back to ToString, so a numeric id 42 becomes
                        // "42".
                        string patientAisId = ((JValue)jTok2).Value is string ? (string)((JValue)jTok2).Value : ((JValue)jTok2).Value.ToString();
                        if (!string.IsNullOrEmpty(patientAisId))
                        {
                            string patId = $"{dbid}_{patientAisId}";
                            rq.PatientAisId = patId;
                        }
                    }
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.ValidApp|{1}|{2}|{3}|{4}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), rq.PatientAisId, rq.RecommendedDecition, rq.RecommendedInstitutionNote));
        }

        /// <summary>
        /// Sends the same "ValidApp" request as ValidApp, but does not modify rq. The whole reply
        /// is wrapped in a ValidAppResponse tagged with the login's AisDbId, or with this adaptor's
        /// dbid when loginInfo is null or yields no value. Returns null when the request XML cannot
        /// be parsed.
        /// </summary>
        public ValidAppResponse ValidApp2(ILoginInfoServerSide2 loginInfo, AppointmentRequest rq)
        {
            ValidAppResponse ret = null;

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.ValidApp|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            var jIn = JObjectParser.Parse(JsonTools.SafeSerializeXmlNode(rq.Element));

            if (jIn != null)
            {
                if (loginInfo != null)
                {
                    jIn["userid"] = loginInfo.AisUserId;

                    string authuserid = loginInfo.AisAuthUserId;
                    if (!string.IsNullOrEmpty(authuserid))
                    {
                        jIn["authuserid"] = authuserid;
                    }
                }

                var jOut = Inner.Invoke("ValidApp", jIn);

                ret = new ValidAppResponse(loginInfo?.AisDbId ?? dbid, jOut);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.ValidApp|{1}|{2}|{3}|{4}|{5}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), rq.PatientAisId, rq.RecommendedDecition, rq.RecommendedInstitutionNote, ret));

            return ret;
        }

        /// <summary>
        /// Serializes the event array with MSerializer, adds the login ids (an empty authuserid is
        /// omitted) and calls "LogEvent"; the reply is discarded and exceptions propagate.
        /// </summary>
        internal void LogEvent(LogEventInfo[] info, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.LogEvent|{1}|{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), info));

            var jIn = MSerializer.ToJson(info);
            
            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = authuserid;
                }
            }

            JObject jOut = Inner.Invoke("LogEvent", jIn);

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.LogEvent|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Calls "GetPacI" with the id under "PAC". Returns the scalar found under "result", or
        /// else under the empty-named property, as a string. Returns "" when neither is present or
        /// the value is not a scalar. No login ids are sent.
        /// </summary>
        private string getPatInfo(string patientId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.GetPatInfo|{1}|{2}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patientId));

            var jIn = new JObject();
            jIn.Add(new JProperty("PAC", patientId.ToString()));

            var jOut = Inner.Invoke("GetPacI", jIn);

            JToken jTok;
            string result = string.Empty;

            // Replies may carry their single value either under a named key or under an empty key.
            // The named key wins, and the same fallback is used in GetPatIdByRc, getEServicesInfo
            // and getPacsInfoV.
            if (!jOut.TryGetValue("result", out jTok))
            {
                if (!jOut.TryGetValue("", out jTok))
                {
                    jTok = null;
                }
            }

            if (jTok != null && jTok is JValue)
            {
                result = ((JValue)jTok).Value.ToString();
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.GetPatInfo|{1}|{2}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result));

            return result;
        }

        /// <summary>
        /// Calls "RCpac" with the birth number under "RC" and no login ids. Reads "PAC", or else
        /// the empty-named property, and returns "" when no scalar is found.
        /// </summary>
        private string GetPatIdByRc(string patRc)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.GetPatIdByRc|{1}|{2}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), patRc));

            var jIn = new JObject();
            jIn.Add(new JProperty("RC", patRc));

            var jOut = Inner.Invoke("RCpac", jIn);

            JToken jTok;
            string result = string.Empty;

            if (!jOut.TryGetValue("PAC", out jTok))
            {
                if (!jOut.TryGetValue("", out jTok))
                {
                    jTok = null;
                }
            }

            if (jTok != null && jTok is JValue)
            {
                result = ((JValue)jTok).Value.ToString();
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.GetPatIdByRc|{1}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return result;
        }

        /// <summary>
        /// Builds the "GetPacs" request: login ids, g2extendedinfo when non-blank, and the paging
        /// fields, all as strings. Lazy like getUsers, so the exit trace, which dumps the whole
        /// reply, runs only after full enumeration.
        /// </summary>
        private IEnumerable<string> getPats(string nameFrg, string lastPat, string num, string direct, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.GetPats|{1}|{2}|{3}|{4}|{5}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                 nameFrg, lastPat, num, direct));

            var jIn = new JObject();

            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = authuserid;
                }

                if (!string.IsNullOrWhiteSpace(loginInfo.G2ExtendedInfo))
                {
                    jIn["g2extendedinfo"] = loginInfo.G2ExtendedInfo;
                }
            }

            jIn.Add(new JProperty("nameFrg", nameFrg));
            jIn.Add(new JProperty("lastPat", lastPat));
            jIn.Add(new JProperty("num", num));
            jIn.Add(new JProperty("direct", direct));

            var jOut = Inner.Invoke("GetPacs", jIn);

            foreach (var jToken in jOut.PropertyValues())
            {
                if (jToken is JValue)
                {
                    yield return ((JValue)jToken).Value.ToString();
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.GetPats|{1}|{2}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), jOut));
        }

        /// <summary>
        /// Lazy; the invoke runs on the first MoveNext, which in GetUpdatedPatients happens inside
        /// its try block.
        /// </summary>
        private IEnumerable<string> GetUpdatedPats(DateTime refDateTime, ILoginInfo loginInfo = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.GetUpdatedPacs|{1}|{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), refDateTime));

            var jIn = new JObject();

            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = authuserid;
                }
            }

            // Sends the time as a 14-digit stamp (year, month, day, 24-hour hour, minute, second,
            // no separators) taken from refDateTime as given, with no time-zone conversion.
            jIn.Add(new JProperty("refdt", refDateTime.ToString("yyyyMMddHHmmss")));

            var jOut = Inner.Invoke("GetUpdatedPacs", jIn);

            foreach (var jToken in jOut.PropertyValues())
            {
                if (jToken is JValue)
                {
                    yield return ((JValue)jToken).Value.ToString();
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.GetUpdatedPacs|{1}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Strips non-XML characters and whitespace, then first tries invariant culture with only a
        /// decimal point and a leading sign allowed, so "-12.5" parses. On failure it retries with
        /// the current culture's default style, which also accepts thousands separators; for
        /// example "12,5" parses as 12.5 under a comma-decimal culture. When both fail the result
        /// is false and value is 0.
        /// </summary>
        private bool getDoubleValue(JProperty jInfo, out double value)
        {
            var tmpString = this.TrimString(jInfo.Value.ToString());

            var ret = double.TryParse(tmpString, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
            if (!ret)
            {
                ret = double.TryParse(tmpString, out value);
            }

            return ret;
        }

        /// <summary>
        /// Calls "EServInf" with includeKey as "1" or "0" plus the login ids. Returns the trimmed
        /// scalar from "result", or else from the empty-named property, and "" when neither is
        /// found. key is read from "key" only when includeKey is true and is otherwise null.
        /// </summary>
        private string getEServicesInfo(bool includeKey, out string key, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.GetEServicesInfo|{1}",
                 ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = string.Empty;

            var jIn = new JObject(new JProperty("includeKey", includeKey ? "1" : "0"));

            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = authuserid;
                }
            }

            var jOut = Inner.Invoke("EServInf", jIn);

            JToken jTok;
            if (!jOut.TryGetValue("result", out jTok))
            {
                if (!jOut.TryGetValue("", out jTok))
                {
                    jTok = null;
                }
            }

            if (jTok != null && jTok is JValue)
            {
                result = ((JValue)jTok).Value.ToString().Trim();
            }

            if (includeKey && jOut.TryGetValue("key", out jTok) && jTok is JValue)
            {
                key = ((JValue)jTok).Value.ToString();
            }
            else
            {
                key = null;
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.GetEServicesInfo|{1}|{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), result));

            return result;
        }

        /// <summary>
        /// Calls "GetPacsIV" with the query section names and the ids as JSON arrays. The reply's
        /// "result" array, or else the empty-named array, yields one PaciCrate per element in reply
        /// order. Each crate takes the element's "id" plus whichever sections are present. A reply
        /// that is not an array gives an empty queue. The queue is built eagerly, so exceptions
        /// surface at the call.
        /// </summary>
        private IEnumerable<PaciCrate> getPacsInfoV(string[] patientIds, string[] paciInfoRequest, ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+G2ConnectorAdaptor.getPacsInfoV|{1}|{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                string.Join(",", patientIds)));

            var jIn = new JObject();

            if (loginInfo != null)
            {
                jIn["userid"] = loginInfo.AisUserId;

                string authuserid = loginInfo.AisAuthUserId;
                if (!string.IsNullOrEmpty(authuserid))
                {
                    jIn["authuserid"] = authuserid;
                }
            }

            jIn.Add(new JProperty("query", new JArray(paciInfoRequest)));
            jIn.Add(new JProperty("pacs", new JArray(patientIds)));

            var jOut = Inner.Invoke("GetPacsIV", jIn);

            JToken jTok;
            if (!jOut.TryGetValue("result", out jTok))
            {
                if (!jOut.TryGetValue("", out jTok))
                {
                    jTok = null;
                }
            }

            var paciShorts = new Queue<PaciCrate>();

            if (jTok != null && jTok is JArray)
            {
                foreach (var jToken in (JArray)jTok)
                {
                    var paciShort = new PaciCrate();


                    var pacId = jToken.Value<string>("id");
                    paciShort.PatientId = pacId;


                    var paciInfo = jToken.Value<JObject>("paci");
                    if (paciInfo == null)
                    {
                        // fallback
                        // missingpaci {"result":[{"id":"4"}]}
                        paciInfo = jToken.Value<JObject>("patient");
                    }

                    if (paciInfo != null)
                    {
                        // The AIS id comes from the element's "id", because ParsePacientInfo never
                        // sets it.
                        var pat = new Patient() { PatientAisId = pacId };
                        this.ParsePacientInfo(pat, paciInfo);
                        paciShort.Patient = pat;
                    }

                    var pacientLastVisit = jToken.Value<JObject>("pacilastvisit");
                    if (pacientLastVisit != null)
                    {
                        var v = this.ParsePacientLastVisit(pacientLastVisit);
                        paciShort.LastVisit = v;
                    }

                    var pacientLastPrevention = jToken.Value<JObject>("pacilastprevention");
                    if (pacientLastPrevention != null)
                    {
                        var v = this.ParsePacientLastPreventions(pacientLastPrevention);
                        paciShort.Preventions = v;
                    }

                    var pacientFinance = jToken.Value<JObject>("pacifinancies");
                    if (pacientFinance != null)
                    {
                        var v = this.ParsePacientFinance(pacientFinance);
                        paciShort.Finances = v;
                    }

                    var pacientNote = jToken.Value<JObject>("pacinote");
                    if (pacientNote != null)
                    {
                        var v = this.ParsePacientNote(pacientNote);
                        paciShort.Note = v;
                    }

                    paciShorts.Enqueue(paciShort);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2ConnectorAdaptor.getPacsInfoV|{1}|{2}",
                ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId), paciShorts));

            return paciShorts;
        }

        /// <summary>
        /// Returns null for an empty object. Only "credit", "saldo" and "income" are read, other
        /// keys are ignored, and a missing key leaves the PaciFinances default.
        /// </summary>
        private PaciFinances ParsePacientFinance(JObject jPaciFinance)
        {
            PaciFinances paciFinance = null;

            if (jPaciFinance.Properties().Count() > 0)
            {
                paciFinance = new PaciFinances();

                foreach (var jpf in jPaciFinance.Properties())
                {
                    switch (jpf.Name)
                    {
                        case "credit":
                            {
                                double val = 0;
                                // The parse result is ignored, so an unparsable amount is stored
                                // as 0.
                                this.getDoubleValue(jpf, out val);
                                paciFinance.Credit = val;
                                break;
                            }


                        case "saldo":
                            {
                                double val = 0;
                                this.getDoubleValue(jpf, out val);
                                paciFinance.Saldo = val;
                                break;
                            }

                        case "income":
                            {
                                double val = 0;
                                this.getDoubleValue(jpf, out val);
                                paciFinance.Income = val;
                                break;
                            }
                    }
                }
            }

            return paciFinance;
        }

        /// <summary>
        /// Replaces pac.Contacts with a new list, then maps each known key onto pac and ignores
        /// unknown keys. Most strings pass through TrimString, but "title" and "zp" are stored raw.
        /// </summary>
        private void ParsePacientInfo(Patient pac, JObject jPaciInfo)
        {
            pac.Contacts = new List<Contact>();

            foreach (var temp in jPaciInfo.Properties())
            {
                switch (temp.Name)
                {
                    case "firstname":
                        {
                            pac.ForeName = this.TrimString(temp.Value.ToString());
                            break;
                        }

                    case "lastname":
                        {
                            pac.SureName = this.TrimString(temp.Value.ToString());
                            break;
                        }

                    case "fullname":
                        {
                            pac.Name = this.TrimString(temp.Value.ToString());
                            break;
                        }

                    case "title":
                        {
                            var value = temp.Value.ToString();
                            if (false == string.IsNullOrEmpty(value))
                            {
                                // A non-empty title becomes the only element of DegreePref.
                                pac.DegreePref = new string[1] { value };
                            }

                            break;
                        }

                    case "insurantid":
                        {
                            // Normalized the same way as in GetPatientInfo.
                            pac.Rc = this.NormalizeRc(temp.Value.ToString());
                            break;
                        }

                    case "dayofbirth":
                        {
                            var value = temp.Value.ToString();
                            DateTime dt;
                            // Only an eight-character YYYYMMDD value is accepted. It is rewritten
                            // as YYYY-MM-DD before DateTime.TryParse, and any other length or an
                            // invalid date leaves Birthday unchanged.
                            if (false == string.IsNullOrEmpty(value) && 8 == value.Length && DateTime.TryParse($"{value.Substring(0, 4)}-{value.Substring(4, 2)}-{value.Substring(6, 2)}", out dt))
                            {
                                pac.Birthday = dt;
                            }

                            break;
                        }

                    case "mobilenumber":
                        {
                            var value = this.TrimString(temp.Value.ToString());
                            if (false == string.IsNullOrEmpty(value))
                            {
                                // Mobile and landline numbers both become HomePhone contacts, in
                                // the order the keys appear in the reply.
                                pac.Contacts.Add(new Contact(ContactType.HomePhone, value));
                            }

                            break;
                        }
                    case "phonenumber":
                        {
                            var value = this.TrimString(temp.Value.ToString());
                            if (false == string.IsNullOrEmpty(value))
                            {
                                pac.Contacts.Add(new Contact(ContactType.HomePhone, value));
                            }

                            break;
                        }

                    case "emailaddress":
                        {
                            var value = this.TrimString(temp.Value.ToString());
                            if (false == string.IsNullOrEmpty(value))
                            {
                                pac.Contacts.Add(new Contact(ContactType.PersonalEmail, value));
                            }

                            break;
                        }

                    case "zp":
                        {
                            pac.ZP = temp.Value.ToString();

                            break;
                        }

                    case "externalsystem":
                        {
                            var value = this.TrimString(temp.Value.ToString());
                            if (false == string.IsNullOrEmpty(value))
                            {
                                // Spaces are removed before splitting on commas and empty items
                                // are dropped, so "A, B,,C" becomes ["A", "B", "C"].
                                pac.ExternalSystem = value.Replace(" ", "").Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                            }

                            break;
                        }

                    case "excluded":
                        {
                            var value = this.TrimString(temp.Value.ToString());
                            if (false == string.IsNullOrEmpty(value))
                            {
                                int excluded = 0;
                                // Same rule as in GetPatients: a non-zero integer means excluded
                                // and an unparsable value means not excluded.
                                pac.Excluded = int.TryParse(value, out excluded) ? excluded != 0 : false;
                            }

                            break;
                        }
                }
            }
        }


        /// <summary>
        /// Returns null when "preventions" is missing or empty; otherwise one PaciPrevention per
        /// element in reply order. The date follows the same eight-character YYYYMMDD rule as the
        /// birthday, and an invalid date leaves Date unset.
        /// </summary>
        private PaciPrevention[] ParsePacientLastPreventions(JObject jPaciLastPrevention)
        {
            Queue<PaciPrevention> convenant = null;

            var preventions = jPaciLastPrevention.GetValue("preventions");
            if (preventions != null && preventions.Count() > 0)
            {
                convenant = new Queue<PaciPrevention>();
                foreach (var prevention in preventions)
                {
                    var pp = new PaciPrevention();
                    pp.Code = prevention.Value<string>("code");
                    pp.Name = prevention.Value<string>("name");

                    var dt = prevention.Value<string>("date");
                    DateTime dtTemp;
                    if (false == string.IsNullOrEmpty(dt) && 8 == dt.Length && DateTime.TryParse($"{dt.Substring(0, 4)}-{dt.Substring(4, 2)}-{dt.Substring(6, 2)}", out dtTemp))
                    {
                        pp.Date = dtTemp;
                    }

                    convenant.Enqueue(pp);
                }
            }


            if (convenant != null)
            {
                return convenant.ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for an empty object. "date" follows the YYYYMMDD rule. The Report is
        /// created by whichever of "dgcode", "dgname" or "codes" appears first, so a visit with
        /// none of them has no Report.
        /// </summary>
        private PaciLastVisit ParsePacientLastVisit(JObject jPaciLastVisit)
        {
            PaciLastVisit paciLastVisit = null;

            if (jPaciLastVisit.Properties().Count() > 0)
            {
                paciLastVisit = new PaciLastVisit();

                foreach (var pliv in jPaciLastVisit.Properties())
                {
                    switch (pliv.Name)
                    {
                        case "date":
                            {
                                var value = pliv.Value.ToString();
                                DateTime dt;
                                if (false == string.IsNullOrEmpty(value) && 8 == value.Length && DateTime.TryParse($"{value.Substring(0, 4)}-{value.Substring(4, 2)}-{value.Substring(6, 2)}", out dt))
                                {
                                    paciLastVisit.Date = dt;
                                }

                                break;
                            }


                        case "physicianid":
                            {
                                paciLastVisit.PhysicianId = this.TrimString(pliv.Value.ToString());
                                break;
                            }

                        case "physician":
                            {
                                paciLastVisit.PhysicianName = this.TrimString(pliv.Value.ToString());
                                break;
                            }

                        case "dgcode":
                            {
                                if (null == paciLastVisit.Report)
                                {
                                    paciLastVisit.Report = new PaciReport();
                                }

                                paciLastVisit.Report.DiagnoseCode = this.TrimString(pliv.Value.ToString());

                                break;
                            }

                        case "dgname":
                            {
                                if (null == paciLastVisit.Report)
                                {
                                    paciLastVisit.Report = new PaciReport();
                                }

                                paciLastVisit.Report.DiagnoseCodeName = this.TrimString(pliv.Value.ToString());

                                break;
                            }

                        case "codes":
                            {
                                if (null == paciLastVisit.Report)
                                {
                                    paciLastVisit.Report = new PaciReport();
                                }

                                // Each element of the "codes" array becomes one report row holding
                                // procedure and diagnosis code and name, appended in array order.
                                foreach (var item in jPaciLastVisit.GetValue("codes"))
                                {
                                    var row = new PaciReportRow();
                                    row.ProcedureCode = item.Value<string>("procedurecode");
                                    row.ProcedureName = item.Value<string>("procedurename");
                                    row.DiagnoseCode = item.Value<string>("dgcode");
                                    row.DiagnoseName = item.Value<string>("dgname");

                                    paciLastVisit.Report.ReportRows.Enqueue(row);
                                }

                                break;
                            }
                    }
                }
            }

            return paciLastVisit;
        }

        /// <summary>
        /// Returns null for an empty object; only "alergy" and "note" are read, both through
        /// TrimString.
        /// </summary>
        private PaciNote ParsePacientNote(JObject jPaciNote)
        {
            PaciNote paciNote = null;

            if (jPaciNote.Properties().Count() > 0)
            {
                paciNote = new PaciNote();

                foreach (var jpn in jPaciNote.Properties())
                {
                    switch (jpn.Name)
                    {
                        case "alergy":
                            {
                                paciNote.Alergy = this.TrimString(jpn.Value.ToString());
                                break;
                            }


                        case "note":
                            {
                                paciNote.Note = this.TrimString(jpn.Value.ToString());
                                break;
                            }
                    }
                }
            }

            return paciNote;
        }

        /// <summary>
        /// Null becomes "". XML-invalid characters are dropped and the value is trimmed, then every
        /// '/' and space is removed: " 123 / 456 " becomes "123456".
        /// </summary>
        private string NormalizeRc(string rc)
        {
            return this.TrimString(rc ?? string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty);
        }

        /// <summary>
        /// Drops every character that XmlConvert.IsXmlChar rejects, which includes most control
        /// characters and each half of a surrogate pair, so characters outside the Basic
        /// Multilingual Plane vanish too. Then trims whitespace. The input must be non-null.
        /// </summary>
        private string TrimString(string input)
        {
            string output = new string(input.Where(c => XmlConvert.IsXmlChar(c)).ToArray());
            return output.Trim();
        }
    }
}
