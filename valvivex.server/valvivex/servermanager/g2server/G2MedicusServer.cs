/*
 * Serves patient lookups for a tenant from a Firebird database. Each public method looks up the
 * tenant's connection string in a static cache shared by all instances, then calls a static
 * worker. The worker opens its own unpooled connection and transaction, runs its query and returns
 * a JObject. GetPacs pages through patients whose vyrazen is 'N', ordered by surname, first name
 * and id; each row it returns can be passed back as the cursor for the next page. GetPacsIV turns
 * a list of ids into detailed records in request order, and GetUpdatedPacs lists ids changed after
 * a timestamp.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Web;
using System.Linq;

namespace valvivex.servermanager.g2server
{
    public class G2MedicusServer
    {
        #region internal

        /// <summary>
        /// Filled by CreateConnectionString in the order user, password, database, datasource,
        /// port. Pooling=false makes every FbConnection open its own physical connection.
        /// </summary>
        private const string _ConnectionStringMask_Port_User_Pass = "Username={0};Password={1};Database={2};Datasource={3};Port={4};Dialect=3;Charset=WIN1250;Pooling=false;ServerType=0";

        /// <summary>
        /// Static, so every instance shares it; each access locks on the dictionary itself. Keys
        /// are compared by AisType plus AisUrl, ignoring case, although the cached string is built
        /// from AisUrl alone.
        /// </summary>
        private static readonly Dictionary<Tenant, string> _connStrCache = new Dictionary<Tenant, string>(new TenantEqualityComparer());

        /// <summary>
        /// Resolves the tenant's connection string, which is cached after the first call for that
        /// tenant, and passes it to the static overload that does the database work.
        /// </summary>
        public JObject GetPacs(Tenant tenant, JObject input, object state)
        {
            return GetPacs(GetConnectionString(tenant), input);
        }

        public JObject GetPacsIV(Tenant tenant, JObject input, object state)
        {
            return GetPacsIV(GetConnectionString(tenant), input);
        }

        public JObject GetUpdatedPacs(Tenant tenant, JObject input, object state)
        {
            return GetUpdatedPacs(GetConnectionString(tenant), input);
        }

        /// <summary>
        /// Reads "num" as the page size and an optional "lastPat" cursor. Returns an object keyed
        /// "1", "2", … in query order, each value being "surname first|rodcis|idpac|0".
        /// </summary>
        internal static JObject GetPacs(string cnString, JObject input)
        {
            Trace.WriteLine(String.Format("+GetPacs|{0}", input));

            string num = Convert.ToString(input["num"], CultureInfo.InvariantCulture);
            // Parsing to int and formatting back means only an integer's digits are concatenated
            // into the SQL. A non-numeric num throws FormatException before any connection is
            // opened.
            string rowLimit = Convert.ToInt32(num, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

            string lastPat = Convert.ToString(input["lastPat"], CultureInfo.InvariantCulture);
            int lastIdpac = 0; string lastPrijmeni = ""; string lastJmeno = "";
            string sql;
            // lastPat uses the same format as this method's own output rows, so a caller passes
            // the last row of one page to get the next page.
            if (!String.IsNullOrEmpty(lastPat))
            {
                ParselastPat(lastPat, out lastIdpac, out lastPrijmeni, out lastJmeno);
                // Keyset paging on (prijmeni, jmeno, idpac). After a cursor of ("Abc", "Def", 42),
                // a row qualifies if its surname sorts after "Abc", or has the same surname and a
                // later first name, or the same names and an idpac above 42. "rows 1 to N" then
                // caps the page at N rows.
                sql = ("SELECT kar.idpac, kar.prijmeni, kar.jmeno, kar.rodcis"
                  + " FROM kar"
                  + " WHERE kar.vyrazen = 'N' AND kar.idpac<>? AND ((kar.prijmeni>?) OR (kar.prijmeni=? AND kar.jmeno>?) OR (kar.prijmeni=? AND kar.jmeno=? AND kar.idpac>?))"
                  + " ORDER BY kar.prijmeni, kar.jmeno, kar.idpac"
                  + " rows 1 to " + rowLimit);
            }
            else
            {
                sql = ("SELECT kar.idpac, kar.prijmeni, kar.jmeno, kar.rodcis"
                  + " FROM kar"
                  + " WHERE kar.vyrazen = 'N'"
                  + " ORDER BY kar.prijmeni, kar.jmeno, kar.idpac"
                  + " rows 1 to " + rowLimit);
            }

            int i_item = 0;
            var ret = new JObject();

            using (var cn = new FirebirdSql.Data.FirebirdClient.FbConnection(cnString))
            {
                cn.Open();

                using (var tran = cn.BeginTransaction())
                {
                    // When the cursor carries an id, the stored names of that patient replace the
                    // names parsed from the cursor text, so a name that has since changed does not
                    // shift the page. If no row is found, the parsed names are kept.
                    if (lastIdpac != 0)
                    {
                        using (var cmdLast = new FirebirdSql.Data.FirebirdClient.FbCommand("SELECT kar.prijmeni, kar.jmeno FROM kar WHERE kar.idpac=?", cn, tran))
                        {
                            cmdLast.Parameters.AddWithValue("@lastIdpac", lastIdpac);
                            using (var drLast = cmdLast.ExecuteReader())
                            {
                                if (drLast.Read())
                                {
                                    lastPrijmeni = drLast.GetValue(0) as string ?? "";
                                    lastJmeno = drLast.GetValue(1) as string ?? "";
                                }
                            }
                        }
                    }
                    using (var cmd = new FirebirdSql.Data.FirebirdClient.FbCommand(sql, cn, tran))
                    {
                        // The '?' placeholders are bound by position, so the parameters must be
                        // added in the order they appear in the WHERE clause: idpac, prijmeni,
                        // prijmeni, jmeno, prijmeni, jmeno, idpac. The names given here do not
                        // select the slot.
                        if (!String.IsNullOrEmpty(lastPat))
                        {
                            cmd.Parameters.AddWithValue("@lastIdpac", lastIdpac);
                            cmd.Parameters.AddWithValue("@lastPrijmeni", lastPrijmeni);
                            cmd.Parameters.AddWithValue("@lastPrijmeni1", lastPrijmeni);
                            cmd.Parameters.AddWithValue("@lastJmeno", lastJmeno);
                            cmd.Parameters.AddWithValue("@lastPrijmeni2", lastPrijmeni);
                            cmd.Parameters.AddWithValue("@lastJmeno1", lastJmeno);
                            cmd.Parameters.AddWithValue("@lastIdpac1", lastIdpac);
                        }
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var IDPAC = dr.GetValue(dr.GetOrdinal("IDPAC"));
                                var PRIJMENI = dr.GetValue(dr.GetOrdinal("PRIJMENI")) as string;
                                var JMENO = dr.GetValue(dr.GetOrdinal("JMENO")) as string;
                                var RODCIS = dr.GetValue(dr.GetOrdinal("RODCIS"));
                                // Example: prijmeni "Abc", jmeno "Def", idpac 42 gives the value
                                // "Abc Def|<rodcis>|42|0" under key "1" for the first row.
                                ret[(++i_item).ToString(CultureInfo.InvariantCulture)] = String.Format("{0}|{1}|{2}|0", GenerateFullName(PRIJMENI, JMENO), RODCIS, IDPAC);
                            }
                        }
                    }
                    // Only reads are done; the commit ends the transaction before the connection
                    // is disposed.
                    tran.Commit();
                }
            }

            Trace.WriteLine(String.Format("-GetPacs|{0}", ret));
            return ret;
        }

        /// <summary>
        /// Takes "pacs", an array of patient ids. A missing array or an empty one is treated as no
        /// ids. Returns {"result": [...]}, with one item per requested id, in request order.
        /// </summary>
        internal static JObject GetPacsIV(string cnString, JObject input)
        {
            Trace.WriteLine(String.Format("+GetPacsIV|{0}", input));

            JArray pacs = input["pacs"] as JArray;
            if (pacs == null)
            {
                pacs = new JArray();
            }
            // One '?' per id: three ids give "?,?,?". With no ids the clause becomes "in (NULL)",
            // which is still valid SQL and matches no row.
            string paramListPlaceholders = pacs.Count == 0 ? "NULL" : String.Join(",", new string('?', pacs.Count).ToCharArray());
            // Each contact subquery picks one karkontakt row of its type (1, 2 or 3). It prefers
            // the highest auto_cgms, puts null auto_cgms last and breaks ties by the lowest
            // poradi. externalsystem is non-NULL only while a 'MEDDI' classification row is valid
            // today: its start date is empty or not later than today, and its end date is empty or
            // not earlier than today.
            string sql = (
                @"select kar.idpac, kar.prijmeni, kar.jmeno, kar.rodcis, kar.datnar, kar.trvulice, kar.trvobec, kar.trvpsc, kar.poj,
               (select first 1 kontakt from karkontakt where idpac = kar.idpac and typ = 1 order by auto_cgms desc nulls last, poradi asc) as telefon,
               (select first 1 kontakt from karkontakt where idpac = kar.idpac and typ = 2 order by auto_cgms desc nulls last, poradi asc) as mobil,
               (select first 1 kontakt from karkontakt where idpac = kar.idpac and typ = 3 order by auto_cgms desc nulls last, poradi asc) as email,
               (select MAX(kz.ID) from KARZARAZENI kz join ZARAZENI z on kz.IDZAR = z.IDZAR where kz.IDPAC = kar.IDPAC and z.NAZEV = 'MEDDI' and (kz.DATUM is NULL or kz.DATUM <= 'TODAY') and (kz.DATUMDO is NULL or kz.DATUMDO >= 'TODAY')) externalsystem
            from kar
            where idpac in (" + paramListPlaceholders + ")");

            var result = new JObject();
            var items = new JArray();

            // sestavit vysledek dictionary
            var dict = new Dictionary<int, JObject>();
            using (var cn = new FirebirdSql.Data.FirebirdClient.FbConnection(cnString))
            {
                cn.Open();

                using (var tran = cn.BeginTransaction())
                {
                    using (var cmd = new FirebirdSql.Data.FirebirdClient.FbCommand(sql, cn, tran))
                    {
                        // Parameters fill the placeholders positionally, so they follow the order
                        // of pacs. An entry that is not an integer throws FormatException.
                        for (int i = 0; i < pacs.Count; i++)
                        {
                            cmd.Parameters.AddWithValue(String.Format("@p{0}", i), Convert.ToInt32(pacs[i].ToString(), CultureInfo.InvariantCulture));
                        }
                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var IDPAC = dr.GetValue(dr.GetOrdinal("IDPAC"));
                                var PRIJMENI = dr.GetValue(dr.GetOrdinal("PRIJMENI"));
                                var JMENO = dr.GetValue(dr.GetOrdinal("JMENO"));
                                var RODCIS = dr.GetValue(dr.GetOrdinal("RODCIS"));
                                var DATNAR = dr.GetValue(dr.GetOrdinal("DATNAR"));
                                var ADDRESS = dr.GetValue(dr.GetOrdinal("TRVULICE"));
                                var CITY = dr.GetValue(dr.GetOrdinal("TRVOBEC"));
                                var POSTCODE = dr.GetValue(dr.GetOrdinal("TRVPSC"));
                                var POJ = dr.GetValue(dr.GetOrdinal("POJ"));
                                var TELEFON = dr.GetValue(dr.GetOrdinal("TELEFON"));
                                var MOBIL = dr.GetValue(dr.GetOrdinal("MOBIL"));
                                var EMAIL = dr.GetValue(dr.GetOrdinal("EMAIL"));
                                var EXTERNALSYSTEM = dr.GetValue(dr.GetOrdinal("EXTERNALSYSTEM"));

                                // First name comes before surname here, the reverse of
                                // GenerateFullName used by the other two queries.
                                var FULLNAME = String.Format("{0} {1}", JMENO, PRIJMENI);

                                var item = new JObject();
                                item["id"] = Convert.ToString(IDPAC, CultureInfo.InvariantCulture);
                                var patient = new JObject();

                                string street, guidenumber, housenumber;
                                // Splits the permanent street field into street name and numbers.
                                // Convert.ToString turns a DBNull street into "", so ParseAddress
                                // always receives a string.
                                ParseAddress(Convert.ToString(ADDRESS, CultureInfo.InvariantCulture), out street, out guidenumber, out housenumber);

                                var excluded = "0";
                                // The MAX subquery yields DBNull when no active 'MEDDI'
                                // classification exists. Any id means "meddi".
                                var externalsystem = DBNull.Value.Equals(EXTERNALSYSTEM) ? "" : "meddi";
                                var title = "";

                                // Database NULLs become "" through Convert.ToString, so every
                                // patient field is a string. RODCIS fills both birthnumber and
                                // insurantid.
                                patient["birthnumber"] = Convert.ToString(RODCIS, CultureInfo.InvariantCulture);
                                patient["city"] = Convert.ToString(CITY, CultureInfo.InvariantCulture);
                                // A date of birth becomes eight digits, year, month, day; a NULL
                                // date becomes "".
                                patient["dayofbirth"] = (DATNAR is DateTime) ? ((DateTime)DATNAR).ToString("yyyyMMdd") : "";
                                patient["emailaddress"] = Convert.ToString(EMAIL, CultureInfo.InvariantCulture);
                                patient["excluded"] = Convert.ToString(excluded, CultureInfo.InvariantCulture);
                                patient["externalsystem"] = Convert.ToString(externalsystem, CultureInfo.InvariantCulture);
                                patient["firstname"] = Convert.ToString(JMENO, CultureInfo.InvariantCulture);
                                patient["fullname"] = Convert.ToString(FULLNAME, CultureInfo.InvariantCulture);
                                patient["guidenumber"] = Convert.ToString(guidenumber, CultureInfo.InvariantCulture);
                                patient["housenumber"] = Convert.ToString(housenumber, CultureInfo.InvariantCulture);
                                patient["insurantid"] = Convert.ToString(RODCIS, CultureInfo.InvariantCulture);
                                patient["lastname"] = Convert.ToString(PRIJMENI, CultureInfo.InvariantCulture);
                                patient["mobilenumber"] = Convert.ToString(MOBIL, CultureInfo.InvariantCulture);
                                patient["phonenumber"] = Convert.ToString(TELEFON, CultureInfo.InvariantCulture);
                                patient["postcode"] = Convert.ToString(POSTCODE, CultureInfo.InvariantCulture);
                                patient["street"] = Convert.ToString(street, CultureInfo.InvariantCulture);
                                patient["title"] = Convert.ToString(title, CultureInfo.InvariantCulture);
                                patient["zp"] = Convert.ToString(POJ, CultureInfo.InvariantCulture);

                                item["patient"] = patient;

                                // Keyed by idpac so the loop below can emit records in request
                                // order rather than in database order.
                                dict.Add(Convert.ToInt32(IDPAC, CultureInfo.InvariantCulture), item);
                            }
                        }
                    }

                    tran.Commit();
                }
            }

            // zachovat poradi z parametru
            for (int i = 0; i < pacs.Count; i++)
            {
                // An id with no matching kar row still yields an item, holding only "id", so the
                // output has exactly one entry per requested id.
                var value = Convert.ToInt32(pacs[i].ToString(), CultureInfo.InvariantCulture);
                JObject obj;
                if (!dict.TryGetValue(value, out obj))
                {
                    obj = new JObject();
                    obj["id"] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                items.Add(obj);
            }

            result["result"] = items;

            Trace.WriteLine(String.Format("-GetPacsIV|{0}", result));
            return result;
        }

        /// <summary>
        /// "refdt" must be a timestamp in yyyyMMddHHmmss form. Returns an object keyed "1", "2", …
        /// whose values are "idpac|surname first".
        /// </summary>
        internal static JObject GetUpdatedPacs(string cnString, JObject input)
        {
            Trace.WriteLine(String.Format("+GetUpdatedPacs|{0}", input));

            string refdt = Convert.ToString(input["refdt"], CultureInfo.InvariantCulture);

            // The ids come from two sources: kar rows whose DATAKT is later than refdt, and LOG
            // rows with TABULKA=1 dated after refdt's date, or on that date with a later time.
            // UNION removes duplicate ids. The LEFT JOIN keeps ids that have no kar row; their
            // names read as NULL.
            string sql = ("SELECT idpacs.idpac,kar.prijmeni,kar.jmeno,kar.titul"
                   + " FROM (SELECT DISTINCT r.IDPAC"
                   + " FROM KAR r"
                   + " WHERE r.DATAKT>@refdt"
                   + " UNION"
                   + " SELECT DISTINCT r.IDPAC"
                   + " FROM \"LOG\" r"
                   + " WHERE r.TABULKA=1 AND (r.DATUM>CAST(@refdt AS DATE) OR (r.DATUM=CAST(@refdt AS DATE) AND r.CAS>CAST(@refdt AS TIME)))"
                   + ") idpacs"
                   + " LEFT OUTER JOIN KAR ON kar.idpac=idpacs.idpac"
                   + " ");

            int i_item = 0;
            var ret = new JObject();

            using (var cn = new FirebirdSql.Data.FirebirdClient.FbConnection(cnString))
            {
                cn.Open();

                using (var tran = cn.BeginTransaction())
                {
                    using (var cmd = new FirebirdSql.Data.FirebirdClient.FbCommand(sql, cn, tran))
                    {
                        // Any other text format, or a missing refdt, makes ParseExact throw
                        // FormatException. This happens after the connection is already open.
                        var refdtDate = DateTime.ParseExact(refdt, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        cmd.Parameters.AddWithValue("@refdt", refdtDate);

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var IDPAC = dr.GetValue(dr.GetOrdinal("IDPAC"));
                                var PRIJMENI = dr.GetValue(dr.GetOrdinal("PRIJMENI")) as string;
                                var JMENO = dr.GetValue(dr.GetOrdinal("JMENO")) as string;
                                var TITUL = dr.GetValue(dr.GetOrdinal("TITUL")) as string;

                                // For an id without a kar row, both names are null and
                                // GenerateFullName yields " ", so the value is "idpac| ".
                                ret[(++i_item).ToString(CultureInfo.InvariantCulture)] = String.Format("{0}|{1}", IDPAC, GenerateFullName(PRIJMENI, JMENO));
                            }
                        }
                    }
                    tran.Commit();
                }
            }

            Trace.WriteLine(String.Format("-GetUpdatedPacs|{0}", ret));
            return ret;
        }

        #region helper functionss

        /// <summary>
        /// The lookup and the store are separate locks, so two threads missing at once may both
        /// build the string. Both build it from the same AisUrl, and the later write simply
        /// overwrites the earlier one.
        /// </summary>
        internal String GetConnectionString(Tenant tenant)
        {
            string cnString = null;
            lock (_connStrCache)
            {
                if (_connStrCache.TryGetValue(tenant, out cnString))
                {
                    return cnString;
                }
            }
            // Built outside the lock, so the parsing and its exceptions never hold up other
            // tenants. A failure here leaves nothing cached.
            cnString = CreateConnectionString(tenant.AisUrl);

            lock (_connStrCache)
            {
                _connStrCache[tenant] = cnString;
            }

            return cnString;
        }

        /// <summary>
        /// An empty username or password falls back to "INTEGSRV" and to getETRZBYPwd(). An invalid
        /// AisUrl throws from parse_dbName before any formatting.
        /// </summary>
        private static string CreateConnectionString(string AisUrl, string username = "", string password = "")
        {
            string database, datasource; int port;
            parse_dbName(AisUrl, out database, out datasource, out port);
            return string.Format(
                                        _ConnectionStringMask_Port_User_Pass,
                                        username == "" ? "INTEGSRV" : username,
                                        password == "" ? getETRZBYPwd() : password,
                                        database,
                                        datasource,
                                        port
                                        );
        }

        private static string decodeString(string str, out string sRet)
        {
            sRet = "<password>";
            return sRet;
        }

        /// <summary>
        /// Surname first, single space. Null parts format as empty text, so ("Abc", null) gives
        /// "Abc ".
        /// </summary>
        private static string GenerateFullName(string prijmeni, string jmeno)
        {
            return String.Format("{0} {1}", prijmeni, jmeno);
        }

        /// <summary>
        /// Supplies the default password for CreateConnectionString through decodeString's out
        /// value.
        /// </summary>
        private static string getETRZBYPwd()
        {
            string etrzbyPwd; decodeString("<encoded-password>", out etrzbyPwd);
            return etrzbyPwd;
        }

        /// <summary>
        /// Whatever no pattern matches stays whole in street, with both numbers "". For "Main 12"
        /// the result is street "Main", guidenumber "12", housenumber "" (the CO group is absent,
        /// so its Value is empty).
        /// </summary>
        private static void ParseAddress(string trvulice, out string street, out string guidenumber, out string housenumber)
        {
            street = trvulice;
            guidenumber = "";
            housenumber = "";
            // Order matters. For "Main 12 / 3" the first pattern gives CP 12 and CO 3. The second
            // pattern alone would match too, yielding street "Main 12 /" and CP "3".
            var regexes = new string[]{ @"^(?<U>.*)\s+(?<CP>\d+)\s*/\s*(?<CO>\d+)\s*$", // street CP/CO
                                        @"^(?<U>.*)\s+(?<CP>\d+)\s*$", // street CP

                                      };
            // The first successful pattern wins; break stops later patterns from overwriting its
            // groups.
            foreach (var s in regexes)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(s, System.Text.RegularExpressions.RegexOptions.Singleline);
                var m = r.Match(trvulice);
                if (m.Success)
                {
                    street = m.Groups["U"].Value;
                    guidenumber = m.Groups["CP"].Value;
                    housenumber = m.Groups["CO"].Value;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the cursor "fullname|x|idpac|…". The id is taken from the third field, and a
        /// missing or empty third field gives 0. A non-numeric id throws FormatException.
        /// </summary>
        private static void ParselastPat(string lastPat, out int lastIdpac, out string lastPrijmeni, out string lastJmeno)
        {
            var lastPatCols = lastPat.Split('|');
            if (lastPatCols.Length > 2 && !string.IsNullOrEmpty(lastPatCols[2]))
            {
                lastIdpac = Convert.ToInt32(lastPatCols[2], CultureInfo.InvariantCulture);
            }
            else
            {
                lastIdpac = 0;
            }
            string fullname = lastPatCols[0];
            // Splits at the first space only. "Abc Def Ghi" gives surname "Abc" and first name
            // "Def Ghi", so a surname containing a space is cut short here.
            int spaceidx = fullname.IndexOf(' ');
            if (spaceidx == -1)
            {
                lastPrijmeni = fullname;
                lastJmeno = "";
            }
            else
            {
                lastPrijmeni = fullname.Substring(0, spaceidx).Trim();
                lastJmeno = fullname.Substring(spaceidx).Trim();
            }
        }

        /// <summary>
        /// Null, empty or blank input throws ArgumentNullException. A string that does not match
        /// the pattern throws ArgumentException.
        /// </summary>
        private static void parse_dbName(string dbName, out string database, out string datasource, out int port)
        {
            if (string.IsNullOrWhiteSpace(dbName))
            {
                throw new ArgumentNullException("dbName");
            }

            database = ""; datasource = ""; port = 0;
            var regexPattern = @"^firebird://(?<datasource>[^/]+)/(?<port>[^:]+):(?<database>[^$]+)";
            var match = System.Text.RegularExpressions.Regex.Match(dbName, regexPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("AisUrl '{0}' has invalid format. Required format is firebird://{machine}/{port}:{database}".Replace("{0}", dbName));
            }
            // Each part is URL-decoded, so "%20" and also "+" become spaces. A port that is not an
            // integer after decoding makes int.Parse throw FormatException.
            datasource = HttpUtility.UrlDecode(match.Result("${datasource}"));
            database = System.Web.HttpUtility.UrlDecode(match.Result("${database}"));
            port = int.Parse(HttpUtility.UrlDecode(match.Result("${port}")));
        }

        #endregion

        #region trace switches
        /// <summary>
        /// Named by the lowercase class name, and enabled by its "1" default unless configuration
        /// sets it otherwise.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(G2MedicusServer).Name.ToLowerInvariant(), "Protokoluje rozhrani " + typeof(G2MedicusServer).ToString(), "1");
        #endregion

        /// <summary>
        /// Matches tenants on AisType and AisUrl, ignoring case, so tenants that differ only in
        /// letter case share one cache entry.
        /// </summary>
        private class TenantEqualityComparer : IEqualityComparer<Tenant>
        {
            public bool Equals(Tenant x, Tenant y)
            {
                return StringComparer.OrdinalIgnoreCase.Equals(x.AisType, y.AisType) && StringComparer.OrdinalIgnoreCase.Equals(x.AisUrl, y.AisUrl);
            }

            /// <summary>
            /// XOR of the two case-insensitive hashes. OrdinalIgnoreCase.GetHashCode throws on
            /// null, so both properties must be non-null for a tenant to be cached.
            /// </summary>
            public int GetHashCode(Tenant obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.AisType) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.AisUrl);
            }
        }



        #endregion internal
    }

    #region helper classes
    public class Tenant
    {
        public string AisType { get { return aisType; } }

        public string AisUrl { get { return aisUrl; } }

        private readonly string aisType;

        private readonly string aisUrl;

        public Tenant(string aisType, string aisUrl)
        {
            this.aisType = aisType;

            this.aisUrl = aisUrl;
        }
    }
    #endregion
}
