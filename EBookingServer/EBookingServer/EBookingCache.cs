/*
 * Holds the server's booking, user, configuration, messaging and schema-reader data in the
 * process-wide MemoryCache.Default, and exposes it through Get, TryGet, Set and Revoke methods
 * grouped by kind of data. Most methods turn their arguments into a string key through the private
 * builders at the end of the class, so a Set, its matching read and its Revoke reach the same
 * entry only when they build the same key; each kind of data has its own key prefix. Set methods
 * attach a CacheItemPolicy whose absolute lifetime is counted from the moment of the Set, from
 * minutes up to a day or with no time limit for generated ids, while schema readers get a sliding
 * window instead. Reads do not load anything on a miss: they return null or false and leave
 * loading and storing to the caller, except the two id getters, which create and store a Guid
 * under a shared lock. Most methods write entry and exit trace lines through one BooleanSwitch,
 * and the bulk revokes scan every cache key for a prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Runtime.Caching;

using valvivex.lib;
using valvivex.servermanager;
using MSQL;

using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EbookingContract;

using ECommunicationServerService.eMessage;

namespace EBookingServer
{
    /// <summary>
    /// Třída je <see cref="IEBookingCache"/> implementována s využitím třídy <see cref="System.Runtime.Caching.MemoryCache"/>
    /// pro ukládání dat v paměti.
    /// </summary>
    public class EBookingCache : IEBookingCache, IEBookingCacheRevoke, IEBookingCacheMapUsrAVro,
        EBooking.IConfigCache, IDatabaseAisInfoCache, IDatabaseAisInfoResolver, ISchemaReaderCache,
        ICachedG2ConnectorAdaptorCache
    {
        /// <summary>
        /// Static switch named after the lowercased type name and shared by every instance; its
        /// default value "0" leaves tracing off until the switch is turned on through diagnostics
        /// configuration. Its DisplayName is the bracketed tag at the start of each trace line. The
        /// message passed to Trace.WriteLineIf is built by String.Format before the switch is
        /// checked, so the formatting cost, and any member read inside those arguments, is paid
        /// even when tracing is off.
        /// </summary>
        private static BooleanSwitch ssIntf =
            new BooleanSwitch(typeof(EBookingCache).Name.ToLowerInvariant(),
                              String.Concat("Protokoluje rozhranni ", typeof(EBookingCache).ToString()), "0");

        /// <summary>
        /// Fixed key for the whole catalog of database infos; it carries no database id, so one
        /// catalog is cached per process and each SetDatabaseAisInfos replaces it.
        /// </summary>
        private const string DATABASEAISINFOSKEY = "DatabaseAisInfos";

        /// <summary>
        /// Public prefix used by workingHoursExceptionsKey to build each exception key and by
        /// RevokeAllWHExceptions to find them again; any other key in the default cache that begins
        /// with these characters is deleted by that revoke as well.
        /// </summary>
        public const string WHEXCEPTIONS_ROOT_KEY = "WHEXCEPTIONS";

        /// <summary>
        /// Assigned once in the constructor and used by every method; it points at a cache shared
        /// across the process rather than one owned by this object.
        /// </summary>
        private MemoryCache cache;

        /// <summary>
        /// Static, so one lock covers every instance; it makes the read-then-store steps in
        /// GetNationalHolidayAppointment and GetWHBlockedAppointment atomic, which also means those
        /// two methods wait on each other even for unrelated hashes.
        /// </summary>
        private static readonly object idLock = new object();

        /// <summary>Konstruktor instance</summary>
        public EBookingCache()
        {
            // MemoryCache.Default is a single process-wide cache, so separate EBookingCache
            // objects see the same entries: a value set through one is readable through all
            // others, and a revoke through one removes it for all. The keys also share space with
            // any other code using the default cache, which is why each key kind carries its own
            // prefix.
            cache = MemoryCache.Default;
        }


        #region Implementace IEBookingCache

        /// <summary>3.1. Metoda pro získání odpovídajících oprávnění pro uživatele aplikace Objednávání na
        /// základě dbid a AIS userid
        /// </summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <returns>Pole oprávnění nebo null, pokud je cache prázdná</returns>
        public UserPermissionsCacheWrapper[] GetAllUserPermissions(Guid dbid)
        {
            // Entry trace; the lines in this class follow the pattern "[switch name]|+Method|local
            // time in round-trip format|R<managed thread id>|arguments", with "+" on entry and "-"
            // on exit, so a call can be paired with its end by thread id.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetAllUserPermissions|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Key is "userpermissions_" plus the database id in hyphenated form, the same key
            // SetAllUserPermissions writes for three minutes and RevokeUserPermissions removes.
            // The "as" cast yields null both on a miss and when the entry holds another type.
            var res = cache.Get(userPermissionsDbKey(dbid)) as UserPermissionsCacheWrapper[];
            // Exit trace records only whether an array was found, not its contents.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetAllUserPermissions|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>3.2. Metoda pro získání odpovídajících časových úseků rezervací pro specifikovaný kalendář a rok</summary>
        /// <param name="dateSegmentRef">DateSegmentRef</param>
        /// <returns>Pole časových úseků rezervace pro specifikovaný kalendář a rok nebo <c>null</c>, pokud je cache prázdná</returns>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointments(cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));

            cz.valvivex.com.EBooking.Appointment[] appointments = null;
            // A null reference or an empty calendar id skips the cache and returns null;
            // SetAppointments and RevokeAppointments apply the same check, so such references
            // never have an entry.
            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                // The cached value is the AppointmentsForDateSegmentRef wrapper written by
                // SetAppointments or SetAppointmentsForDateSegmentRef; "?." gives null when no
                // wrapper is cached, otherwise its Appointments array, which is itself null if a
                // null array was wrapped.
                appointments = (cache.Get(appointmentsKey(dateSegmentRef)) as AppointmentsForDateSegmentRef)?.
                    Appointments;
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetAppointments|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef, appointments != null ? appointments.Length.ToString() : ""));

            return appointments;
        }

        /// <summary>Metoda pro získání obsahu rezervace pro zvolený kalendář a rok</summary>
        /// <param name="dateSegmentRef">DateSegmentRef</param>
        /// <returns>Obsah rezervace specifikované kalendářem a rokem nebo <c>null</c>, pokud je cache prázdná</returns>
        public AppointmentsForDateSegmentRef GetAppointmentsForDateSegmentRef(DateSegmentRef dateSegmentRef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetAppointmentsForDateSegmentRef|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));

            AppointmentsForDateSegmentRef appointmentsForDateSegmentRef = null;
            // Same guard as in GetAppointments, so both views of the entry answer null for
            // references without a calendar.
            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                // Reads the same key as GetAppointments but returns the whole wrapper; on a miss
                // Get returns null and the cast passes that null through.
                appointmentsForDateSegmentRef =
                    (AppointmentsForDateSegmentRef)cache.Get(appointmentsKey(dateSegmentRef));
            }

            // Exit trace reports the wrapper's Length, or an empty field when nothing was found.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetAppointmentsForDateSegmentRef|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef, appointmentsForDateSegmentRef != null ? appointmentsForDateSegmentRef.Length.ToString() : ""));

            return appointmentsForDateSegmentRef;
        }

        /// <summary>3.3. Metoda pro získání odpovídajících informací o uživateli</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <returns><see cref="Authuser"/>[] pole uživatelů nebo <c>null</c>, pokud je cache prázdná</returns>
        public cz.valvivex.com.EBooking.AuthorizedUser[] GetAuthUsers(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetAuthUsers|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Key "authusers_<dbid hyphenated>"; SetAuthUsers stores it for five minutes and
            // RevokeAuthUsers can drop it sooner.
            AuthorizedUser[] res = cache.Get(authUsersAisDbKey(dbid)) as AuthorizedUser[];
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetAuthUsers|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>3.4. Metoda pro získání seznamu Kalendářů</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <returns><see cref="Calendar[]"/> pole Kalendářů nebo <c>null</c></returns>
        public cz.valvivex.com.EBooking.Calendar[] GetCalendars(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetCalendars|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Key "calendars_<dbid hyphenated>", kept three minutes after SetCalendars.
            cz.valvivex.com.EBooking.Calendar[] res = cache.Get(CalendarsAisDbKey(dbid)) as cz.valvivex.com.EBooking.Calendar[];
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetCalendars|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>3.5. Metoda pro získání odpovídajících seskupení kalendářů</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <returns>Pole seskupení kalendářů nebo <c>null</c>, pokud je cache prázdná</returns>
        public CalendarsGroup[] GetCalendarsGroups(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetCalendarsGroups|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            cz.valvivex.com.EBooking.CalendarsGroup[] res = cache.Get(calendarsGroupsAisDbKey(dbid)) as cz.valvivex.com.EBooking.CalendarsGroup[];
            // Logs the array length, or -1 on a miss, so an empty cached array (0) can be told
            // apart from no entry at all.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetCalendarsGroups|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null ? res.Length : -1)));
            return res;
        }

        /// <summary>3.6. Metoda pro získání odpovídajících typů výkonů Kalendáře</summary>
        /// <param name="calendarId">ID Kalendáře</param>
        /// <returns>Typy výkonů vybraného Kalendáře nebo null, pokud je cache prázdná</returns>
        public CalendarWHDef GetCalendarWHDefinition(Guid calendarId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+CalendarWHDef|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), calendarId));
            // Keyed by calendar id rather than database id: "calendarwhdef_<calendarId
            // hyphenated>", stored for one hour by SetCalendarWHDefinition.
            CalendarWHDef res = cache.Get(CalendarWHDefKey(calendarId)) as CalendarWHDef;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-CalendarWHDef|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>3.7. Metoda pro získání dostupných kategorií</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <returns>Množina kategorií nebo <c>null</c>, pokud v cache nejsou žádné kategorie</returns>
        public cz.valvivex.com.EBooking.Category[] GetCategories(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetCategories|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // SetCategories stores nothing for a null array, so a null here means the categories
            // were never stored, were revoked or their 20 minutes have run out.
            cz.valvivex.com.EBooking.Category[] res = cache.Get(categoriesKey(dbid)) as cz.valvivex.com.EBooking.Category[];
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetCategories|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null ? res.Length : -1)));
            return res;
        }

        /// <summary>Metoda pro ziskani dat ClickDoc Korelatoru ze ServerCache</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <returns><see cref="ClickDocCorrelators"/> nebo <c>null</c>, pokud neexistují v cache</returns>
        public cz.valvivex.com.EBooking.ClickDocCorrelators GetClickDocCorrelators(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetClickDocCorrelators|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // The lifetime of this entry depends on the flag given to SetClickDocCorrelators: ten
            // minutes for short storage, sixty otherwise.
            ClickDocCorrelators res = cache.Get(ClickDocCorrelatorsAisDbKey(dbid)) as ClickDocCorrelators;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetClickDocCorrelators|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>7.11.1 Metoda pro získání informace o systému dokumentů ClickDoc
        /// v kontextu zadané nemocnice
        /// </summary>
        /// <param name="dbid">Identifikátor nemocnice (identifikátor databáze AISu)</param>
        /// <returns><see cref="ClickDocInfo"/> nebo <c>null</c>, pokud neexistují v cache</returns>
        public cz.valvivex.com.EBooking.ClickDocInfo GetClickDocInfo(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetClickDocInfo|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Key "clickdocinfo_<dbid hyphenated>", kept 20 minutes after SetClickDocInfo.
            ClickDocInfo res = cache.Get(ClickDocInfoAisDbKey(dbid)) as ClickDocInfo;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetClickDocInfo|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>
        /// Returns the cached XML configuration for one combination of database, AIS user and
        /// computer, or null. The key has the form "config.&lt;dbId without
        /// hyphens&gt;.&lt;aisUserId&gt;.&lt;computerName&gt;"; for dbId
        /// 9f1c2e3a-5b6d-4e7f-8a9b-0c1d2e3f4a5b, user "u1" and computer "PC7" it is
        /// "config.9f1c2e3a5b6d4e7f8a9b0c1d2e3f4a5b.u1.PC7". SetConfig keeps it 20 minutes;
        /// RevokeConfig drops this one entry and RevokeConfigAllUsr drops every entry of the
        /// database through the shared prefix.
        /// </summary>
        public XmlElement GetConfig(Guid dbId, string aisUserId, string computerName)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetConfig|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId, aisUserId, computerName));
            XmlElement config = cache.Get(configKey(
                                              dbId: dbId,
                                              aisUserId: aisUserId,
                                              computerName: computerName
                                          )) as XmlElement;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetConfig|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId, aisUserId, computerName, (config != null)));
            return config;
        }

        /// <summary>
        /// Looks up one database info under "GetDatabaseAisInfo_&lt;dbId hyphenated&gt;".
        /// SetDatabaseAisInfo derives the key from the stored object's Dbid, so a lookup hits only
        /// when that property equals the id passed here. These entries live 20 minutes, separately
        /// from the catalog read by GetDatabaseAisInfos.
        /// </summary>
        public IDatabaseAisInfo GetDatabaseAisInfoByDbId(Guid dbId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetConfig|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId));
            IDatabaseAisInfo res = cache.Get(databaseAisInfoKey(dbId)) as IDatabaseAisInfo;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetConfig|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId, res != null));
            return res;
        }

        /// <summary>
        /// Returns the catalog stored under the fixed DATABASEAISINFOSKEY, or null once its one
        /// hour after SetDatabaseAisInfos has passed.
        /// </summary>
        public DatabaseAisInfosCatalog GetDatabaseAisInfos()
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetDatabaseAisInfos|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            DatabaseAisInfosCatalog res = cache.Get(DATABASEAISINFOSKEY) as DatabaseAisInfosCatalog;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetDatabaseAisInfos|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), res));
            return res;
        }

        /// <summary>
        /// Per-appointment entry under "g2queueapps_&lt;appId hyphenated&gt;";
        /// SetG2QueueAppointment keys it by the object's AppointmentId and keeps it three minutes.
        /// </summary>
        public G2QueueAppointment GetG2QueueAppointment(Guid appId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetG2QueueAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId));
            G2QueueAppointment g2QueueAppointment = cache.Get(g2QueueAppsKeys(appId)) as G2QueueAppointment;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetG2QueueAppointments|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), g2QueueAppointment != null));
            return g2QueueAppointment;
        }

        /// <summary>
        /// Activities for a whole database, stored 20 minutes by SetGlobalActivities; the exit
        /// trace writes the count (-1 on a miss) before the database id.
        /// </summary>
        public GlobalActivityDef[] GetGlobalActivities(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetGlobalActivities|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            GlobalActivityDef[] cached_res = cache.Get(globalActivitiesKey(dbid)) as GlobalActivityDef[];
            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format("[{0}]|-GetGlobalActivities|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (cached_res != null) ? cached_res.Length : -1, dbid)
            );
            return cached_res;
        }


        /// <summary>7.12.1. Metoda pro získání hodnoty manifestové položky pro danou nemocnici</summary>
        /// <param name="propertyname">Jméno požadované manifestové položky</param>
        /// <param name="dbid">Identifikátor nemocnice</param>
        /// <returns>Hodnota položky z manifestu aplikace uložená v cache nebo <c>null</c></returns>
        public string GetManifestValue(string propertyname, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetManifestValue|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), propertyname));
            string res = cache.Get(manifestAisDBKey(dbid, propertyname)) as string;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetManifestValue|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null ? res.Length : -1)));
            return res;
        }


        /// <summary>Ziska z cache zmapovany AboPatientAisID z vazby dle patientaisidFull</summary>
        /// <param name="patientaisidFull">Plne mapovane ID pacienta v roz</param>
        public EsAbstractPatient GetMapUrsAV(string patientaisidFull)
        {
            // The argument itself is the key, with no prefix, so any entry stored under exactly
            // that text is found, and a value of another type gives null. MemoryCache.Get rejects
            // a null key with ArgumentNullException, so patientaisidFull must not be null.
            return cache.Get(patientaisidFull) as EsAbstractPatient;
        }

        /// <summary>3.8. Metoda pro získání ID nepracovního dne, nepracovního období nebo
        /// pozdějšího začátku pracovní doby.
        /// </summary>
        /// <param name="hash">Klíč pro operaci s nimi</param>
        /// <returns>ID uložené v cache pro daný klíč, případně nově vygenerované ID</returns>
        public Guid GetNationalHolidayAppointment(string hash)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetNationalHolidayAppointmentId|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), hash));
            Guid? id;
            // Without the lock, two threads missing at the same moment would each create a Guid
            // and the later Set would replace the earlier one, so callers could hold different ids
            // for the same hash; inside the lock the read and the store act as one step.
            lock (idLock)
            {
                // The cached value is a boxed Guid; "as Guid?" unboxes it and yields null on a
                // miss.
                id = cache.Get(NationalHolidayAppointmentKey(hash)) as Guid?;
                if (id == null)
                {
                    id = Guid.NewGuid();
                    // Stored with no time limit, so later calls with the same hash return this
                    // Guid for as long as the entry stays in the cache.
                    SetNationalHolidayAppointment(hash, id.Value);
                }
            }
            // Non-null here, either read from the cache or just created.
            return id.Value;
        }

        /// <summary>
        /// 3.9. Metoda pro získání informací pacienta
        /// </summary>
        /// <param name="patientId">ID pacienta</param>
        /// <param name="dbid">Identifikátor nemocnice</param>
        /// <returns>Informace o zvoleném pacientovi</returns>
        public Patient GetPatient(string patientId, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetPatient|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patientId));

            Patient patient = null;
            // A null patient id returns null without a lookup.
            if (patientId != null)
            {
                // Key "PatientKey_<dbid hyphenated>_<patientId>"; SetPatient builds it from
                // patient.PatientAisId, so this must be called with that same id. The entry lasts
                // one hour.
                patient = (Patient)cache.Get(PatientKey(patientId, dbid));
            }

            // Exit trace logs the patient's Name, or an empty field on a miss.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetPatient|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patientId, patient != null ? patient.Name : ""));

            return patient;
        }

        /// <summary>
        /// 3.10. Returns (from cache) activities available in aplication for specified user
        /// </summary>
        public UserActivityDef[] GetUserActivities(Guid dbid, string userid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUserActivities|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // Key "useracts_<dbid hyphenated>_<userid>", so each user of each database has a
            // separate entry, kept 20 minutes.
            UserActivityDef[] cached_res = cache.Get(userActivitiesAisDBKey(dbid, userid)) as UserActivityDef[];
            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format("[{0}]|-GetUserActivities|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (cached_res != null) ? cached_res.Length : -1)
            );
            return cached_res;
        }

        /// <summary>3.11. Metoda pro získání všech uživateli</summary>
        /// <returns>Pole uživatelů nebo <c>null</c>, pokud je cache prázdná</returns>
        public UserRedirect[] GetUserRedirects()
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUserRedirects|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // One key for the whole process, not per database; each SetUserRedirects replaces the
            // single array.
            UserRedirect[] cache_res = cache.Get(userRedirectsKey()) as UserRedirect[];
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetUserRedirects|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (cache_res != null) ? cache_res.Length : -1));
            return cache_res;
        }

        /// <summary>3.12. Metoda pro získání všech uživatelů</summary>
        /// <param name="dbid">Identifikátor databáze AIS</param>
        /// <returns>Pole uživatelů nebo <c>null</c>, pokud je cache prázdná</returns>
        public User[] GetUsers(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetUsers|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // The lifetime of this entry is chosen in SetUsers from the GetUsersRevocationMinutes
            // app setting, five minutes by default.
            User[] res = cache.Get(UsersAisDbKey(dbid)) as User[];
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetUsers|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>
        /// 3.13. Metoda pro získání ID nepracovního dne, nepracovního období nebo blokování pro navázání do kalendáře.
        /// </summary>
        /// <param name="hash">Klíč pro operaci s nimi</param>
        /// <returns>ID uložené v cache pro daný klíč, případně nově vygenerované ID</returns>
        public Guid GetWHBlockedAppointment(string hash)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetWHBlockedAppointment|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), hash));
            Guid? id;
            // Shares idLock and the read-or-create pattern of GetNationalHolidayAppointment but
            // uses another key prefix, so the same hash yields independent ids: hash "h1" maps to
            // "NationalHolidayAppointmentKey_h1" there and "WHBlockedAppointmenKey_h1" here.
            lock (idLock)
            {
                id = cache.Get(WHBlockedAppointmentKey(hash)) as Guid?;
                if (id == null)
                {
                    id = Guid.NewGuid();
                    // Stored without a time limit, like the national-holiday ids.
                    SetWHBlockedAppointment(hash, id.Value);
                }
            }
            // id has a value at this point, so the exit trace logs True.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetWHBlockedAppointment|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), id.HasValue));
            return id.Value;
        }

        /// <summary>3.14. Get Working Hour Exceptions for selected source</summary>
        /// <param name="id">Source ID</param>
        /// <returns>Array of WHException</returns>
        public WHExceptionDef[] GetWHExceptionBySource(Guid id)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetWHExceptionBySource|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), id));

            // Key "WHEXCEPTIONS_<source id without hyphens>", kept three minutes after
            // SetWHExceptionBySource; RevokeAllWHExceptions removes these entries by prefix.
            WHExceptionDef[] res = cache.Get(workingHoursExceptionsKey(id)) as WHExceptionDef[];
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetWHExceptionBySource|{1}|{2}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (res != null)));
            return res;
        }

        /// <summary>
        /// 3.15. Metoda pro získání časových úseků v pracovní době
        /// </summary>
        /// <param name="dateSegmentRef">DateSegmentRef</param>
        /// <returns>Časové úseky, ve kterých je kalendář otevřen pro rezervace ve specifikovaný rok nebo <c>null</c>, pokud je cache prázdná.
        /// Pole časových úseků pracovní doby pro specifikovaný kalendář a rok
        /// </returns>
        public cz.valvivex.com.EBooking.TimeSegment[] GetWorkingHours(DateSegmentRef dateSegmentRef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetWorkingHours|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));

            TimeSegment[] timeSegments = null;
            // Same calendar guard as the appointment methods, shared with SetWorkingHours and
            // RevokeWorkingHours.
            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                // Key "workingHours_<calendar id without hyphens>_<yyyy-MM-dd>", so only the day
                // of Date matters: a reference at 14:30 and one at midnight on the same day read
                // the same entry. A miss returns null and the cast passes it through.
                timeSegments =
                    (TimeSegment[])cache.Get(workingHoursKey(dateSegmentRef));
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetWorkingHours|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef, timeSegments != null ? timeSegments.Length.ToString() : ""));

            return timeSegments;
        }

        /// <summary>
        /// 4.1.1. Obsluha metody <see cref="Service1.InvalidateAllWHExceptions"/>
        /// </summary>
        public void RevokeAllWHExceptions()
        {
            // Keys are gathered first and removed in a second pass, keeping the deletions out of
            // the enumeration of the cache.
            Queue<string> q = new Queue<string>();
            // Enumerates the whole shared default cache, so every entry of every kind is visited
            // and the cost grows with the total entry count, not with the number of exceptions.
            foreach (KeyValuePair<string, object> e in cache)
            {
                // The prefix match catches each per-source key built by workingHoursExceptionsKey,
                // such as "WHEXCEPTIONS_9f1c2e3a5b6d4e7f8a9b0c1d2e3f4a5b".
                if (e.Key.StartsWith(WHEXCEPTIONS_ROOT_KEY))
                {
                    q.Enqueue(e.Key);
                }
            }
            if (q.Count > 0)
            {
                foreach (string s in q)
                {
                    // A failing removal is written with Trace.TraceError whatever the switch says,
                    // and the loop carries on with the remaining keys.
                    try
                    {
                        cache.Remove(s);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(e.Message);
                    }
                }
            }
        }

        /// <summary>4.1.2. Obsluha metody <see cref="Service1.InvalidateAppointments(DateSegmentRef)"/></summary>
        public void RevokeAppointments(cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));

            // Skips null references and empty calendar ids, which never have an entry.
            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                // Drops the single wrapper that both GetAppointments and
                // GetAppointmentsForDateSegmentRef read, so both views are cleared together; the
                // key keeps only the day of Date.
                cache.Remove(appointmentsKey(dateSegmentRef));
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));
        }

        /// <summary>4.1.3. Obsluha metody <see cref="Service1.InvalidateAuthUsers(Guid)"/></summary>
        /// <param name="dbid">Identifikátor databáze</param>
        public void RevokeAuthUsers(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeAuthUsers|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // MemoryCache.Remove returns null and changes nothing when the key is absent, so
            // revoking before any Set, or twice in a row, is harmless; the other single-key
            // revokes behave the same way.
            cache.Remove(authUsersAisDbKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeAuthUsers|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>4.1.4. Obsluha metody <see cref="Service1.InvalidateCalendars(Guid)"/></summary>
        public void RevokeCalendars(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeCalendars|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // Removes the "calendars_<dbid>" entry, so the next GetCalendars misses until
            // SetCalendars runs again.
            cache.Remove(CalendarsAisDbKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeCalendars|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>4.1.5. Obsluha metody <see cref="Service1.InvalidateCalendarsGroups(Guid)"/></summary>
        public void RevokeCalendarsGroups(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeCalendarsGroups|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // Removes the groups entry for one database only; other databases keep theirs.
            cache.Remove(calendarsGroupsAisDbKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeCalendarsGroups|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>4.1.6. Obsluha metody <see cref="Service1.InvalidateCalendarWHDefinition(Guid)"/></summary>
        public void RevokeCalendarWHDefinition(Guid calendarId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeCalendarWHDefinition|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // Keyed by calendar id, so only that calendar's definition is dropped.
            cache.Remove(CalendarWHDefKey(calendarId));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeCalendarWHDefinition|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>4.1.7. Obsluha metody <see cref="Service1.InvalidateCategories(Guid)"/></summary>
        public void RevokeCategories(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeCategories|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // Clears one database's categories; until SetCategories stores a non-null array again,
            // GetCategories returns null.
            cache.Remove(categoriesKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeCategories|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }


        /// <summary>Metoda pro smazani dat ClickDoc korelatoru z ServerCache</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        public void RevokeClickDocCorrelators(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeClickDocCorrelators|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Removes the correlators whichever lifetime they were stored with.
            cache.Remove(ClickDocCorrelatorsAisDbKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeClickDocCorrelators|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>7.11.2 Metoda pro smazani informace o systému dokumentů ClickDoc
        /// v kontextu zadané nemocnice
        /// </summary>
        /// <param name="dbid">Identifikátor nemocnice (identifikátor databáze AISu)</param>
        public void RevokeClickDocInfo(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeClickDocInfo|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Removes "clickdocinfo_<dbid>" for one database.
            cache.Remove(ClickDocInfoAisDbKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeClickDocInfo|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Removes the entry of one database, user and computer combination; the same user on
        /// another computer keeps its entry, which RevokeConfigAllUsr clears along with the rest of
        /// the database.
        /// </summary>
        public void RevokeConfig(Guid dbId, string aisUserId, string computerName)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeConfig|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId, aisUserId, computerName));
            cache.Remove(configKey(dbId, aisUserId, computerName));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeConfig|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId, aisUserId, computerName));
        }

        public void RevokeConfigAllUsr(Guid dbId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeConfigAllUsr|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId));

            // Keys are collected first and removed afterwards, as in RevokeAllWHExceptions.
            Queue<string> q = new Queue<string>();
            foreach (KeyValuePair<string, object> e in cache)
            {
                // The prefix "config.<dbId without hyphens>." must match the start of configKey,
                // which also writes the id in the "N" format; if either format changes, the bulk
                // revoke stops matching. The prefix string is rebuilt for each entry of the shared
                // cache being scanned.
                if (e.Key.StartsWith(String.Format("config.{0}.", dbId.ToString("N"))))
                {
                    q.Enqueue(e.Key);
                }
            }
            if (q.Count > 0)
            {
                foreach (string s in q)
                {
                    try
                    {
                        cache.Remove(s);
                    }
                    catch (Exception e)
                    {
                        // Unlike RevokeAllWHExceptions, a failure here is logged only when the
                        // switch is on; the loop still continues with the next key.
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|xRevokeConfigAllUsr|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), e.ToString()));
                    }
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeConfigAllUsr|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId));
        }

        public void RevokeDatabaseAisInfo(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeDatabaseAisInfo|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Removes one database's info; the catalog under DATABASEAISINFOSKEY is a separate
            // entry and stays.
            cache.Remove(databaseAisInfoKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeDatabaseAisInfo|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
        }


        /// <summary>Metoda pro zahodeni DayNote z cache pameti</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <param name="day">DateTime dne</param>
        public void RevokeDayNote(Guid dbid, DateTime day)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeDayNote|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), day));
            // The key uses only the date part, so any time on that day removes the same entry,
            // including the marker SetDayNote stores for "no note".
            cache.Remove(dayNoteKey(dbid, day));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeDayNote|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), day));
        }

        public void RevokeG2QueueAppointment(Guid appId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeG2QueueAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId));
            // Removes one queue appointment by its appointment id.
            cache.Remove(g2QueueAppsKeys(appId));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeG2QueueAppointments|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void RevokeGlobalActivities(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeGlobalActivities|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Clears the activities of one database; the per-user entries under "useracts_" are
            // separate and stay.
            cache.Remove(globalActivitiesKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeGlobalActivities|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
        }

        /// <summary>7.12.2. Metoda pro revokaci manifestové položky pro danou nemocnici</summary>
        /// <param name="dbid">Identifikátor nemocnice</param>
        /// <param name="propertyname">Jméno manifestové položky, kterou chceme zahodit</param>
        public void RevokeManifestValue(Guid dbid, string propertyname)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeManifestValue|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), propertyname));
            // Removes one manifest item; other items of the same database keep their twelve-hour
            // entries.
            cache.Remove(manifestAisDBKey(dbid, propertyname));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeManifestValue|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void RevokePatient(string patientId, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokePatient|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patientId));
            // Removes the entry built from patientId and dbid in the same way as GetPatient.
            cache.Remove(PatientKey(patientId, dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokePatient|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patientId));
        }

        /// <summary>Smazani PatientNote z cache</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <param name="patId">Patient ID</param>
        public void RevokePatientNote(Guid dbid, string patId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokePatientNote|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patId));
            // Removes either a stored note or the "no note" marker, so the next TryGetPatientNote
            // returns false.
            cache.Remove(patientNoteKey(dbid, patId));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokePatientNote|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patId));
        }

        public void RevokeSmsStatusOnClient(Guid dbid, Guid smsId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeSmsStatusOnClient|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, smsId));
            // The key holds either the pending marker or a status document, so removal takes the
            // sms out of both GetSmsForStatusCheckOnClient and TryGetSmsStatusOnClient.
            cache.Remove(smsStatusOnClientKey(dbid, smsId));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeSmsStatusOnClient|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), smsId));
        }

        public void RevokeSchemaReader(string moniker, bool createNew, string baseDir, IEvroVioConfig evroVioConfig)
        {
            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format(
                    "[{0}]|+RevokeSchemaReader|{1}|{2}|{3}|{4}|{5}",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                    moniker,
                    createNew,
                    baseDir,
                    evroVioConfig
                )
            );
            // Removes the reader cached for this moniker, createNew and baseDir, the three values
            // the key is built from.
            cache.Remove(schemaReaderKey(moniker, createNew, baseDir, evroVioConfig));
            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format(
                    "[{0}]|-RevokeSchemaReader|{1}|{2}|{3}|{4}|{5}",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                    moniker,
                    createNew,
                    baseDir,
                    evroVioConfig
                )
            );
        }

        public void RevokeUnsynchronizedAppointments(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeUnsynchronizedAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));
            // Removes "UNSYNCHRONIZEDAPPOINTMENTS_<dbid without hyphens>"; nothing changes when no
            // entry is stored under that key.
            cache.Remove(unsynchronizedAppointmentsKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeUnsynchronizedAppointments|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void RevokeUserActivities(Guid dbid, string userid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeUserActivities|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), userid));
            // Removes one user's activities in one database.
            cache.Remove(userActivitiesAisDBKey(dbid, userid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeUserActivities|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void RevokeUserPermissions(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeUserPermissions|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // Removes the permissions array of one database.
            cache.Remove(userPermissionsDbKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeUserPermissions|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>4.1.23. Obsluha metody <see cref="Service1.InvalidateUsers(Guid)"/></summary>
        public void RevokeUsers(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeUsers|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            // Removes the users array; the next SetUsers applies the configured lifetime afresh.
            cache.Remove(UsersAisDbKey(dbid));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeUsers|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>4.1.24. Obsluha metody <see cref="Service1.InvalidateWHExceptionBySource(Guid)"/></summary>
        public void RevokeWHExceptionBySource(Guid id)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeWHExceptionBySource|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), id));
            // Removes exceptions for one source; RevokeAllWHExceptions removes them for every
            // source at once.
            cache.Remove(workingHoursExceptionsKey(id));
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeWHExceptionBySource|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void RevokeWorkingHours(cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+RevokeWorkingHours|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));

            // Same guard as SetWorkingHours.
            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                // Only the day of Date enters the key, so this drops the working hours stored for
                // that whole day.
                cache.Remove(workingHoursKey(dateSegmentRef));
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-RevokeWorkingHours|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));
        }

        /// <summary>8.1.2. Metoda pro naplnění cache odpovídajícími oprávněními pro uživatele aplikace Objednávání
        /// na základě dbid a AIS userid
        /// </summary>
        /// <param name="ups">Pole oprávnění přislušejících dotazovanému uživateli a databázi</param>
        /// <param name="dbid">Identifikátor databáze AIS</param>
        public void SetAllUserPermissions(UserPermissionsCacheWrapper[] ups, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetAllUserPermissions|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (ups != null)));

            CacheItemPolicy cip = new CacheItemPolicy();
            // The deadline is fixed at now plus three minutes and reads do not extend it; Set
            // replaces any existing entry together with its policy.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(3);
            // MemoryCache.Set rejects a null value with ArgumentNullException, so ups must not be
            // null.
            cache.Set(userPermissionsDbKey(dbid), ups, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetAllUserPermissions|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>8.1.2. Metoda pro naplnění cache odpovídajícími časovými úseky rezervací pro specifikovaný
        /// kalendář a rok
        /// </summary>
        /// <param name="dateSegmentRef">DateSegmentRef</param>
        /// <param name="appointments">Pole časových úseků rezervace pro specifikovaý kalendář a rok</param>
        public void SetAppointments(cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef, cz.valvivex.com.EBooking.Appointment[] appointments)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetAppointments|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef, appointments != null ? appointments.Length.ToString() : ""));

            // References without a calendar are ignored, so nothing is stored and Get keeps
            // returning null for them.
            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                CacheItemPolicy cip = new CacheItemPolicy();
                // Fourteen-minute absolute lifetime, the same as SetAppointmentsForDateSegmentRef
                // uses.
                cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(14);
                // Wrapping keeps the cached value non-null even when appointments is null, so
                // MemoryCache.Set accepts it, and GetAppointments unwraps the array again.
                AppointmentsForDateSegmentRef appointmentsForDateSegmentRef = new AppointmentsForDateSegmentRef(appointments);
                cache.Set(appointmentsKey(dateSegmentRef), appointmentsForDateSegmentRef, cip);
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));
        }

        /// <summary>
        /// Stores an already built wrapper under the same key as SetAppointments, replacing
        /// whatever that method wrote; the wrapper must not be null because MemoryCache.Set rejects
        /// null values.
        /// </summary>
        public void SetAppointmentsForDateSegmentRef(DateSegmentRef dateSegmentRef, AppointmentsForDateSegmentRef appointmentsForDateSegmentRef)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetAppointmentsForDateSegmentRef|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef, appointmentsForDateSegmentRef));

            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                CacheItemPolicy cip = new CacheItemPolicy();
                // Same fourteen minutes as SetAppointments, so both writers give the entry an
                // equal lifetime.
                cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(14);
                cache.Set(appointmentsKey(dateSegmentRef), appointmentsForDateSegmentRef, cip);
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetAppointmentsForDateSegmentRef|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));
        }

        /// <summary>8.1.3. Metoda pro naplnění cache odpovídajícími uživately</summary>
        /// <param name="authusers">Pole uživatelů přislušejících dotazovanému databázi</param>
        /// <param name="dbid">Identifikátor databáze</param>
        public void SetAuthUsers(cz.valvivex.com.EBooking.AuthorizedUser[] authusers, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetAuthUsers|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, (authusers != null)));

            CacheItemPolicy cip = new CacheItemPolicy();
            // Five minutes from now; authusers must not be null for MemoryCache.Set.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(5);
            cache.Set(authUsersAisDbKey(dbid), authusers, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetAuthUsers|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>8.1.4. Metoda pro naplnění cache odpovídajícími Kalendáři</summary>
        /// <param name="calendars">Pole Kalendářů</param>
        /// <param name="dbid">Identifikátor databáze</param>
        public void SetCalendars(cz.valvivex.com.EBooking.Calendar[] calendars, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetCalendars|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (calendars != null)));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Three minutes; calendars must not be null for MemoryCache.Set.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(3);
            cache.Set(CalendarsAisDbKey(dbid), calendars, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetCalendars|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>8.1.5. Metoda pro naplnění cache odpovídajícími seskupeními kalendářů</summary>
        /// <param name="calendarsGroups">Pole seskupení kalendářů přislušejících dotazovanému databázi</param>
        /// <param name="dbid">Identifikátor databáze</param>
        public void SetCalendarsGroups(cz.valvivex.com.EBooking.CalendarsGroup[] calendarsGroups, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetCalendarsGroups|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (calendarsGroups != null ? calendarsGroups.Length.ToString() : "null")));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Twenty minutes; the trace logs the length or "null".
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
            cache.Set(calendarsGroupsAisDbKey(dbid), calendarsGroups, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetCalendarsGroups|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (calendarsGroups != null ? calendarsGroups.Length.ToString() : "null")));
        }

        /// <summary>8.1.6. Metoda pro naplnění cache odpovídajícími typy výkonů Kalendáře</summary>
        /// <param name="calendarId">ID Kalendáře</param>
        /// <param name="calendarWHDef"><see cref="CalendarWHDef"/>, které chceme uložit do cache</param>
        public void SetCalendarWHDefinition(Guid calendarId, CalendarWHDef calendarWHDef)
        {
            // calendarWHDef must not be null: its CalendarId is read while building the trace
            // text, which happens even when tracing is off.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetCalendarWHDefinition|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), calendarWHDef.CalendarId));
            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddHours(1);
            // The key comes from the calendarId parameter, not from calendarWHDef.CalendarId, so
            // GetCalendarWHDefinition must be called with the same parameter value; lifetime one
            // hour.
            cache.Set(CalendarWHDefKey(calendarId), calendarWHDef, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetCalendarWHDefinition|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>8.1.7. Metoda pro naplnění cache dostupnými kategoriemi</summary>
        /// <param name="categories">Pole kategorií</param>
        /// <param name="dbid">Identifikátor databáze AIS</param>
        public void SetCategories(cz.valvivex.com.EBooking.Category[] categories, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetCategories|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (categories != null ? categories.Length.ToString() : "null")));

            // A null array stores nothing and leaves any existing entry in place until it expires.
            if (categories != null)
            {
                CacheItemPolicy cip = new CacheItemPolicy();
                cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
                cache.Set(categoriesKey(dbid), categories, cip);
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetCategories|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (categories != null ? categories.Length.ToString() : "null")));
        }

        /// <summary>Ukladani ClickDoc korelatoru do ServerCache s dlouhou expirací</summary>
        /// <param name="clickDocCorrelators">Data vratena do cache</param>
        /// <param name="onlyShortStorage">Priznak pro nastaveni kratke expirace v cache</param>
        /// <param name="dbid">Identifikátor databáze AIS</param>
        public void SetClickDocCorrelators(cz.valvivex.com.EBooking.ClickDocCorrelators clickDocCorrelators, Guid dbid, bool onlyShortStorage)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetClickDocCorrelators|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (clickDocCorrelators != null)));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Chooses the lifetime: ten minutes when onlyShortStorage is true, sixty otherwise;
            // the reading side cannot tell which one was used.
            if (onlyShortStorage)
            {
                cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(10);
            }
            else
            {
                cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(60);
            }
            cache.Set(ClickDocCorrelatorsAisDbKey(dbid), clickDocCorrelators, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetClickDocCorrelators|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (clickDocCorrelators != null)));
        }

        /// <summary>7.11.3 Metoda pro ulozeni informace o systému dokumentů ClickDoc
        /// v kontextu zadané nemocnice
        /// </summary>
        /// <param name="clickDocInfo">Informace o systému dokumentů ClickDoc pro danou nemocnici</param>
        /// <param name="dbid">Identifikátor nemocnice (identifikátor databáze AISu)</param>
        public void SetClickDocInfo(ClickDocInfo clickDocInfo, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetClickDocInfo|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (clickDocInfo != null)));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Twenty minutes; clickDocInfo must not be null for MemoryCache.Set.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
            cache.Set(ClickDocInfoAisDbKey(dbid), clickDocInfo, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetClickDocInfo|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (clickDocInfo != null)));
        }

        public void SetConfig(Guid dbId, string aisUserId, string computerName, XmlElement config)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetConfig|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId, aisUserId, computerName, config != null));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Twenty minutes from now, after which GetConfig returns null until SetConfig runs
            // again.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
            // Key built from the same three values as GetConfig and RevokeConfig, and starting
            // with the prefix RevokeConfigAllUsr scans for.
            cache.Set(configKey(dbId, aisUserId, computerName), config, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetConfig|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbId, aisUserId, computerName));
        }

        public void SetDatabaseAisInfo(IDatabaseAisInfo databaseAisInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetDatabaseAisInfo|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), databaseAisInfo));
            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
            // Key comes from databaseAisInfo.Dbid, so the object must not be null and must carry
            // the id later passed to GetDatabaseAisInfoByDbId; lifetime 20 minutes.
            cache.Set(databaseAisInfoKey(databaseAisInfo.Dbid), databaseAisInfo, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetDatabaseAisInfo|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), databaseAisInfo));
        }

        public void SetDatabaseAisInfos(DatabaseAisInfosCatalog x)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetDatabaseAisInfos|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            CacheItemPolicy cip = new CacheItemPolicy();
            // One hour; the whole catalog is replaced in one Set.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddHours(1);
            cache.Set(DATABASEAISINFOSKEY, x, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetDatabaseAisInfos|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }


        /// <summary>Metoda pro ulozeni DayNote do cache pameti</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <param name="date">DateTime dne</param>
        /// <param name="dayNode">Poznamka dne</param>
        public void SetDayNote(Guid dbid, DateTime date, DayNote dayNode)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetDayNote|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), date, dayNode));

            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
            // MemoryCache.Set rejects null values, so a null note is stored as a plain object
            // marker; TryGetDayNote then returns true with a null note, meaning "known to have no
            // note", while a real miss returns false.
            object cached_value = (dayNode == null) ? new object() : (object)dayNode;
            // The key keeps only the day of date; lifetime twenty minutes.
            cache.Set(dayNoteKey(dbid, date), cached_value, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetDayNote|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), date, dayNode));
        }

        /// <summary>
        /// Stores the last reminder message id of an appointment: entry.Key is the appointment id
        /// and entry.Value the message id, which must not be null.
        /// </summary>
        public void SetLastReminderEmessageIdsForAppointmentId(KeyValuePair<Guid, string> entry)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetLastReminderEmessageIdsForAppointmentId|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), String.Format("{0},{1}", entry.Key, entry.Value)));

            CacheItemPolicy cip = new CacheItemPolicy();
            // Kept for one day from now.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddDays(1);
            cache.Set(lastReminderEmessageIdsForAppointmentIdKey(entry.Key), entry.Value, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetLastReminderEmessageIdsForAppointmentId|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Keyed by appointment and by appChangeRef in round-trip format, so one appointment can
        /// hold a separate message id for each change reference; kept one day.
        /// </summary>
        public void SetNextReminderEmessageIdsForAppointmentId(Guid appId, DateTime appChangeRef, string eMessageId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetNextReminderEmessageIdsForAppointmentId|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), String.Format("{0},{1},{2}", appId, appChangeRef, eMessageId)));

            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddDays(1);
            // Lookups must pass an appChangeRef with the same ticks and Kind: the round-trip
            // format writes "Z" for UTC, an offset for local time and nothing for unspecified, so
            // equal instants of different Kind give different keys.
            cache.Set(nextReminderEmessageIdsForAppointmentIdKey(appId, appChangeRef), eMessageId, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetNextReminderEmessageIdsForAppointmentId|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void SetG2QueueAppointment(G2QueueAppointment g2QueueAppointment)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetG2QueueAppointments|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), g2QueueAppointment != null));

            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration =
                DateTimeOffset.UtcNow.AddMinutes(3);

            // The argument must not be null, since its AppointmentId forms the key; lifetime three
            // minutes.
            cache.Set(g2QueueAppsKeys(g2QueueAppointment.AppointmentId), g2QueueAppointment, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetG2QueueAppointments|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>7.10.3. Metoda pro ulozeni doklady o zidentifikovatelnych (uz uz se jedna o registrovane nebo prolnouzene) akcich uzivatele do ServerCache</summary>
        /// <param name="dbid">Identifikátor databáze AIS</param>
        /// <param name="activities">Doklady o identifikovatelnych akcich uzivatele</param>
        public void SetGlobalActivities(Guid dbid, GlobalActivityDef[] activities)
        {
            // activities must not be null: its Length is read while building the trace text,
            // before the Set.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetGlobalActivities|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), activities.Length, dbid));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Twenty minutes from now.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);

            cache.Set(globalActivitiesKey(dbid), activities, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetGlobalActivities|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), activities.Length, dbid));
        }

        /// <summary>8.1.8. Metoda pro naplneni hodnoty manifestové položky do cache pro danou nemocnici</summary>
        /// <param name="propertyname">Jméno manifestové položky, kterou chceme uložit</param>
        /// <param name="value">Hodnota manifestové položky</param>
        /// <param name="dbid">Identifikátor nemocnice</param>
        public void SetManifestValue(string propertyname, string value, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetManifestValue|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), propertyname, value));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Twelve hours, the longest fixed lifetime here apart from the one-day and unlimited
            // entries.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddHours(12);
            cache.Set(manifestAisDBKey(dbid, propertyname), value, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetManifestValue|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void SetPatient(Patient patient, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetPatient|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, patient != null ? patient.PatientAisId : ""));

            // A null patient is ignored, leaving any existing entry untouched.
            if (patient != null)
            {
                CacheItemPolicy cip = new CacheItemPolicy();
                cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddHours(1);
                // Key from PatientAisId, so GetPatient must be asked with that id; lifetime one
                // hour.
                cache.Set(PatientKey(patient.PatientAisId, dbid), patient, cip);
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetPatient|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patient != null ? patient.PatientAisId : ""));
        }


        /// <summary>Metoda pro ulozeni PatientNote do cache pameti</summary>
        /// <param name="patId">Patient identifikator</param>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <param name="patNote">Poznamka Pacienta</param>
        public void SetPatientNote(Guid dbid, string patId, PatientNote patNote)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetDayNote|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patId, patNote));

            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
            // Same null-marker scheme as SetDayNote, read back by TryGetPatientNote as true with a
            // null note.
            object cached_value = (patNote == null) ? new object() : (object)patNote;
            // Key "patientnote.<dbid without hyphens>.<patId>", kept twenty minutes.
            cache.Set(patientNoteKey(dbid, patId), cached_value, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetDayNote|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), patId, patNote));
        }

        public void SetSmsForStatusCheckOnClient(Guid dbid, Guid smsId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetSmsForStatusCheckOnClient|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, smsId));

            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddDays(1);
            // Registers smsId as awaiting a status check by storing a plain object under the sms
            // key for one day; GetSmsForStatusCheckOnClient lists such markers, and a later
            // SetSmsStatusOnClient for the same id replaces the marker with the document.
            cache.Set(smsStatusOnClientKey(dbid, smsId), new object(), cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetSmsForStatusCheckOnClient|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void SetSmsStatusOnClient(Guid dbid, EmessageEventDoc smsStatusDoc, bool onlyShortStorage)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetSmsStatusOnClient|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, (smsStatusDoc != null) ? smsStatusDoc.Id.ToString() : "null", onlyShortStorage));

            // Documents that are null or carry an empty Id are ignored; the key is taken from
            // smsStatusDoc.Id.
            if (smsStatusDoc != null && smsStatusDoc.Id != Guid.Empty)
            {
                CacheItemPolicy cip = new CacheItemPolicy();
                // Twenty minutes for short storage, fifty otherwise. After the document expires or
                // is revoked, the id is not listed by GetSmsForStatusCheckOnClient unless a marker
                // is set again.
                if (onlyShortStorage)
                {
                    cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
                }
                else
                {
                    cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(50);
                }
                // Overwrites a pending marker for the same id, which takes the sms out of the
                // GetSmsForStatusCheckOnClient result.
                cache.Set(smsStatusOnClientKey(dbid, smsStatusDoc.Id), smsStatusDoc, cip);
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetSmsStatusOnClient|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void SetSchemaReader(string moniker, bool createNew, string baseDir, IEvroVioConfig evroVioConfig, ISchemaReader schemaReader)
        {
            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format(
                    "[{0}]|+SetSchemaReader|{1}|{2}|{3}|{4}|{5}|{6}",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                    moniker,
                    createNew,
                    baseDir,
                    evroVioConfig,
                    schemaReader
                )
            );

            CacheItemPolicy cip = new CacheItemPolicy();
            // Sliding expiration: each read through TryGetSchemaReader restarts a ten-second
            // window, so a reader used at least every ten seconds stays cached and an idle one is
            // dropped.
            cip.SlidingExpiration = TimeSpan.FromSeconds(10);
            // Key "schemaReader|<moniker>|<createNew>|<baseDir>", with createNew written as True
            // or False.
            cache.Set(schemaReaderKey(moniker, createNew, baseDir, evroVioConfig), schemaReader, cip);

            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format(
                    "[{0}]|-SetSchemaReader|{1}|{2}|{3}|{4}|{5}",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                    moniker,
                    createNew,
                    baseDir,
                    evroVioConfig
                )
            );
        }

        /// <summary>7.10.4. Metoda pro ulozeni doklady o zidentifikovatelnych (uz uz se jedna o registrovane nebo prolnouzene) akcich konkretniho uzivatele do ServerCache</summary>
        /// <param name="dbid">Identifikátor databáze AIS</param>
        /// <param name="userActivities">Doklady o identifikovatelnych akcich uzivatele</param>
        /// <param name="userid">Id uzivatele</param>
        public void SetUserActivities(Guid dbid, string userid, UserActivityDef[] userActivities)
        {
            // userActivities must not be null: its Length is read for the trace text before the
            // Set.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetUserActivities|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), userid, userActivities.Length));
            CacheItemPolicy cip = new CacheItemPolicy();
            // Twenty minutes from now.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);

            cache.Set(userActivitiesAisDBKey(dbid, userid), userActivities, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetUserActivities|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>8.1.9. Metoda pro naplněni cache odpovídajícími uživately</summary>
        /// <param name="userRedirects">Pole uživatelů</param>
        public void SetUserRedirects(cz.valvivex.com.EBooking.UserRedirect[] userRedirects)
        {
            // userRedirects must not be null: its Length is read while building both trace lines.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetUserRedirects|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), userRedirects.Length));
            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
            // Twenty minutes under the single process-wide key.
            cache.Set(userRedirectsKey(), userRedirects, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetUserRedirects|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), userRedirects.Length));
        }

        /// <summary>8.1.10. Metoda pro naplnění cache odpovídajícími uživately</summary>
        /// <param name="users">Pole uživatelů přislušejících dotazovanému databázi</param>
        /// <param name="dbid">Identifikátor databáze</param>
        public void SetUsers(cz.valvivex.com.EBooking.User[] users, Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetUsers|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), (users != null), dbid));

            CacheItemPolicy cip = new CacheItemPolicy();
            // Read on every call, so the lifetime follows the app setting's current value.
            string revocationAppSetting = System.Configuration.ConfigurationManager.AppSettings["GetUsersRevocationMinutes"];
            int revocationInMinutes;
            int defaultRevocationInMinutes = 5;
            // Only a non-blank value that parses as an integer replaces the five-minute default:
            // "10" gives ten minutes, while a missing value or "ten" keeps five.
            if (!String.IsNullOrWhiteSpace(revocationAppSetting) && Int32.TryParse(revocationAppSetting, out revocationInMinutes))
            {
                defaultRevocationInMinutes = revocationInMinutes;
            }
            // Deadline counted from the current UTC time.
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(defaultRevocationInMinutes);

            // users must not be null for MemoryCache.Set.
            cache.Set(UsersAisDbKey(dbid), users, cip);

            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format("[{0}]|-SetUsers|{1}|",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}",
                        DateTime.Now,
                        System.Threading.Thread.CurrentThread.ManagedThreadId
                    )
                )
            );
        }

        /// <summary>Metoda pro ulozeni informace o e-sluzbach v kontextu zadané nemocnice</summary>
        /// <param name="eservicesInfo">Informace o e-sluzbach pro danou nemocnici</param>
        /// <param name="dbid">Identifikátor nemocnice (identifikátor databáze AISu)</param>
        public void SetVxInstitutionKey(Guid dbid, EServicesInfo eservicesInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetVxInstitutionKey|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), eservicesInfo != null));
            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddHours(1);
            // One hour under "VxInstitution_<dbid hyphenated>", read back by
            // TryGetVxInstitutionKey; eservicesInfo must not be null.
            cache.Set(VxInstitutionKey(dbid), eservicesInfo, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetVxInstitutionKey|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        public void SetWHExceptionBySource(Guid id, WHExceptionDef[] sourceExc)
        {
            // Logs the id in its 32-digit form, as it appears in the key.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetWHExceptionBySource|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), id.ToString("N")));
            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(3);

            // Three minutes under "WHEXCEPTIONS_<id without hyphens>", so RevokeAllWHExceptions
            // can find the entry by prefix.
            cache.Set(workingHoursExceptionsKey(id), sourceExc, cip);

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetWHExceptionBySource|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// 8.1.11. Metoda pro naplnění cache odpovídajícími časovými úseky pracovní doby
        /// pro specifikovaný kalendář a rok
        /// </summary>
        /// <param name="dateSegmentRef">DateSegmentRef</param>
        /// <param name="timeSegments">Pole časových úseků pracovní doby pro specifikovaý kalendář a rok</param>
        public void SetWorkingHours(cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef, cz.valvivex.com.EBooking.TimeSegment[] timeSegments)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetWorkingHours|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef, timeSegments != null ? timeSegments.Length.ToString() : ""));

            // Same calendar guard as GetWorkingHours and RevokeWorkingHours.
            if (dateSegmentRef != null && dateSegmentRef.CalendarId != Guid.Empty)
            {
                CacheItemPolicy cip = new CacheItemPolicy();
                // Twenty minutes; the key drops the time of day, and timeSegments must not be null
                // for MemoryCache.Set.
                cip.AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(20);
                cache.Set(workingHoursKey(dateSegmentRef), timeSegments, cip);
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetWorkingHours|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dateSegmentRef));
        }

        /// <summary>Metoda pro ziskani DayNote z cache pameti</summary>
        /// <param name="dbid">Identifikátor databáze</param>
        /// <param name="day">DateTime dne</param>
        /// <param name="dayNote">DayNote, pokud je k dispozic (out)</param>
        public bool TryGetDayNote(Guid dbid, DateTime day, out DayNote dayNote)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format(
                "[{0}]|+TryGetDayNote|{1}|{2}",
                ssIntf.DisplayName,
                String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                day.ToString("s")
            ));

            // Counts any cached value as a hit, including the marker SetDayNote stores for a null
            // note.
            object cached_value = cache.Get(dayNoteKey(dbid, day));
            bool res = cached_value != null;
            // For the marker this yields null, so (true, null) means "no note for that day" and
            // (false, null) means "not cached".
            dayNote = cached_value as DayNote;

            Trace.WriteLineIf(ssIntf.Enabled, String.Format(
                "[{0}]|-TryGetDayNote|{1}|{2}|{3}|{4}",
                ssIntf.DisplayName,
                String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                day.ToString("s"),
                res,
                dayNote
            ));

            return res;
        }

        /// <summary>
        /// Returns true when a message id stored by SetLastReminderEmessageIdsForAppointmentId is
        /// still within its one-day lifetime.
        /// </summary>
        public bool TryGetLastReminderEmessageIdsForAppointmentId(Guid appId, out string emessageId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+TryGetLastReminderEmessageIdsForAppointmentId|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId.ToString()));

            object cached_value = cache.Get(lastReminderEmessageIdsForAppointmentIdKey(appId));
            bool res = cached_value != null;
            emessageId = cached_value as string;

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-TryGetLastReminderEmessageIdsForAppointmentId|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId.ToString(), res, emessageId));

            return res;
        }

        public bool TryGetNextReminderEmessageIdsForAppointmentId(Guid appId, DateTime appChangeRef, out string eMessageId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+TryGetNextReminderEmessageIdsForAppointmentId|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId.ToString(), appChangeRef));

            // Needs the same appointment id and appChangeRef, including its Kind, that
            // SetNextReminderEmessageIdsForAppointmentId used.
            object cached_value = cache.Get(nextReminderEmessageIdsForAppointmentIdKey(appId, appChangeRef));
            bool res = cached_value != null;
            eMessageId = cached_value as string;

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-TryGetNextReminderEmessageIdsForAppointmentId|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId.ToString(), res, eMessageId));

            return res;
        }

        public bool TryGetPatientNote(Guid dbid, string patId, out PatientNote patNote)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format(
                "[{0}]|+TryGetPatientNote|{1}|{2}",
                ssIntf.DisplayName,
                String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                patId
            ));

            object cached_value = cache.Get(patientNoteKey(dbid, patId));
            // Same marker handling as TryGetDayNote: a stored "no note" marker gives true with a
            // null note.
            bool res = cached_value != null;
            patNote = cached_value as PatientNote;

            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format(
                    "[{0}]|-TryGetPatientNote|{1}|{2}|{3}|{4}",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                    patId,
                    res,
                    patNote
                )
            );

            return res;
        }

        public Guid[] GetSmsForStatusCheckOnClient(Guid dbid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+GetSmsForStatusCheckOnClient|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid));

            // Prefix "smsStatusOnClientKey.<dbid without hyphens>."; each per-sms key of this
            // database begins with it.
            string keyPrefix = smsStatusOnClientKeyPrefix(dbid);

            // The result is never null: with no pending markers it is an empty array.
            List<Guid> res = new List<Guid>();
            // Scans the whole shared default cache, so the cost grows with the total number of
            // entries.
            foreach (KeyValuePair<string, object> e in cache)
            {
                Guid id;

                // Keeps entries of this database whose value is not a status document, that is the
                // markers from SetSmsForStatusCheckOnClient, and whose remaining key text parses
                // as a Guid: prefix plus "0c1d2e3f4a5b4c6d8e9f9a8b7c6d5e4f" yields id
                // 0c1d2e3f-4a5b-4c6d-8e9f-9a8b7c6d5e4f, since TryParse accepts the 32-digit form.
                if (e.Key.StartsWith(keyPrefix) &&
                    !(e.Value is EmessageEventDoc) &&
                    Guid.TryParse(e.Key.Substring(keyPrefix.Length), out id))
                {
                    res.Add(id);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-GetSmsForStatusCheckOnClient|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, res.Count));

            // No sort is applied; the order is whatever the cache enumeration produced.
            return res.ToArray();
        }


        public bool TryGetSmsStatusOnClient(Guid dbid, Guid smsId, out EmessageEventDoc smsStatusDoc)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+TryGetSmsStatusOnClient|{1}|{2}|{3}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, smsId.ToString()));

            object cached_value = cache.Get(smsStatusOnClientKey(dbid, smsId));

            // Only a status document counts as a hit: a pending marker and a miss both give false
            // with a null document.
            smsStatusDoc = cached_value as EmessageEventDoc;

            bool res = smsStatusDoc != null;

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-TryGetSmsStatusOnClient|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid, smsId.ToString(), res));

            return res;
        }

        public bool TryGetSchemaReader(string moniker, bool createNew, string baseDir, IEvroVioConfig evroVioConfig, out ISchemaReader schemaReader)
        {
            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format(
                    "[{0}]|+TryGetSchemaReader|{1}|{2}|{3}|{4}|{5}",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                    moniker,
                    createNew,
                    baseDir,
                    evroVioConfig
                )
            );

            // Get also restarts the reader's ten-second sliding window.
            schemaReader = cache.Get(schemaReaderKey(moniker, createNew, baseDir, evroVioConfig)) as ISchemaReader;
            bool result = schemaReader != null;

            Trace.WriteLineIf(
                ssIntf.Enabled,
                String.Format(
                    "[{0}]|-TryGetSchemaReader|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                    ssIntf.DisplayName,
                    String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId),
                    moniker,
                    createNew,
                    baseDir,
                    evroVioConfig,
                    result,
                    schemaReader
                )
            );

            return result;
        }

        public bool TryGetVxInstitutionKey(Guid dbid, out EServicesInfo eservicesInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+TryGetVxInstitutionKey|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid.ToString()));
            object cached_value = cache.Get(VxInstitutionKey(dbid));
            // True for any cached value; in this class only SetVxInstitutionKey writes this key,
            // so a hit holds an EServicesInfo.
            bool res = cached_value != null;
            eservicesInfo = cached_value as EServicesInfo;

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-TryGetVxInstitutionKey|{1}|{2}|{3}|{4}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), dbid.ToString(), res, eservicesInfo));

            return res;
        }

        #endregion Implementace IEBookingCache



        #region Klíče objektů v MemoryCache

        /// <summary>
        /// Static, unlike the other builders; the "N" format writes 32 hex digits without hyphens,
        /// which the RevokeConfigAllUsr prefix relies on.
        /// </summary>
        private static string configKey(Guid dbId, string aisUserId, string computerName)
        {
            return String.Format("config.{0}.{1}.{2}", dbId.ToString("N"), aisUserId, computerName);
        }

        private string appointmentsKey(cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef)
        {
            // The reference must not be null, so callers check it first; only the day of Date is
            // kept, e.g. calendar 9f1c2e3a-5b6d-4e7f-8a9b-0c1d2e3f4a5b gives
            // "appointments_9f1c2e3a5b6d4e7f8a9b0c1d2e3f4a5b_<yyyy-MM-dd>".
            return String.Format("appointments_{0}_{1}", dateSegmentRef.CalendarId.ToString("N"), dateSegmentRef.Date.ToString("yyyy-MM-dd"));
        }

        private string authUsersAisDbKey(Guid dbId)
        {
            // "d" writes the hyphenated form, e.g.
            // "authusers_9f1c2e3a-5b6d-4e7f-8a9b-0c1d2e3f4a5b".
            return String.Format("authusers_{0}", dbId.ToString("d"));
        }

        private string CalendarsAisDbKey(Guid dbId)
        {
            return String.Format("calendars_{0}", dbId.ToString("d"));
        }

        private string calendarsGroupsAisDbKey(Guid dbId)
        {
            return String.Format("calendarsgroups_{0}", dbId.ToString("d"));
        }

        private string CalendarWHDefKey(Guid calendarId)
        {
            return String.Format("calendarwhdef_{0}", calendarId.ToString("d"));
        }

        private string categoriesKey(Guid dbid)
        {
            return String.Format("categories_{0}", dbid.ToString("d"));
        }

        private string ClickDocCorrelatorsAisDbKey(Guid dbId)
        {
            return String.Format("clickdoccorrelators_{0}", dbId.ToString("d"));
        }
        
        private string ClickDocInfoAisDbKey(Guid dbId)
        {
            return String.Format("clickdocinfo_{0}", dbId.ToString("d"));
        }

        private string databaseAisInfoKey(Guid dbId)
        {
            // Guid.ToString() without a format gives the same hyphenated form as "d".
            return String.Format("GetDatabaseAisInfo_{0}", dbId.ToString());
        }

        private string dayNoteKey(Guid dbid, DateTime day)
        {
            // Day only, so notes are held per calendar day per database, with the database id
            // written without hyphens.
            return String.Format("daynote.{0}.{1}", dbid.ToString("N"), day.ToString("yyyy-MM-dd"));
        }

        private string lastReminderEmessageIdsForAppointmentIdKey(Guid appointmentId)
        {
            return String.Format("lastReminderEmessageIdsForAppointmentIdKey.{0}", appointmentId.ToString());
        }

        private string nextReminderEmessageIdsForAppointmentIdKey(Guid appointmentId, DateTime appChangeRef)
        {
            // The "o" format keeps full tick precision, so appChangeRef values one tick apart map
            // to different keys.
            return String.Format("nextReminderEmessageIdsForAppointmentIdKey.{0}.{1}", appointmentId.ToString(), appChangeRef.ToString("o"));
        }

        private string g2QueueAppsKeys(Guid appId)
        {
            return String.Format("g2queueapps_{0}", appId.ToString("d"));
        }

        private string globalActivitiesKey(Guid dbid)
        {
            return String.Format("global_activities_{0}", dbid.ToString());
        }

        private string manifestAisDBKey(Guid dbId, string propname)
        {
            return String.Format("manifest_{0}_{1}", dbId.ToString(), propname);
        }

        private string NationalHolidayAppointmentKey(string hash)
        {
            // Prefix differs from WHBlockedAppointmentKey, keeping national-holiday and
            // blocked-appointment ids for the same hash apart.
            return String.Format("NationalHolidayAppointmentKey_{0}", hash);
        }

        private string PatientKey(string id, Guid dbid)
        {
            // Parameters come as (id, dbid) but the key writes the database id first:
            // "PatientKey_<dbid hyphenated>_<id>".
            return String.Format("PatientKey_{0}_{1}", dbid, id);
        }

        private string patientNoteKey(Guid dbid, string patId)
        {
            return String.Format("patientnote.{0}.{1}", dbid.ToString("N"), patId);
        }

        private string smsStatusOnClientKeyPrefix(Guid dbid)
        {
            // Ends with a dot so smsStatusOnClientKey only appends the sms id, and
            // GetSmsForStatusCheckOnClient can cut the id off by the prefix length.
            return String.Format("smsStatusOnClientKey.{0}.", dbid.ToString("N"));
        }

        private string smsStatusOnClientKey(Guid dbid, Guid smsId)
        {
            // dbid 9f1c2e3a-5b6d-4e7f-8a9b-0c1d2e3f4a5b and sms id
            // 0c1d2e3f-4a5b-4c6d-8e9f-9a8b7c6d5e4f give
            // "smsStatusOnClientKey.9f1c2e3a5b6d4e7f8a9b0c1d2e3f4a5b.0c1d2e3f4a5b4c6d8e9f9a8b7c6d5e4f".
            return String.Format("{0}{1}", smsStatusOnClientKeyPrefix(dbid), smsId.ToString("N"));
        }

        private string schemaReaderKey(string moniker, bool createNew, string baseDir, IEvroVioConfig evroVioConfig)
        {
            // Built from moniker, createNew and baseDir in that order, separated by "|".
            return String.Format("schemaReader|{0}|{1}|{2}", moniker, createNew, baseDir);
        }

        /// <summary>
        /// Called only from GetNationalHolidayAppointment while idLock is held;
        /// DateTimeOffset.MaxValue sets no time-based expiry.
        /// </summary>
        private void SetNationalHolidayAppointment(string hash, Guid id)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetNationalHolidayAppointmentId|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), id.ToString("N")));
            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.MaxValue;
            cache.Set(NationalHolidayAppointmentKey(hash), id, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetNationalHolidayAppointmentId|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Counterpart for blocked-appointment ids, called only from GetWHBlockedAppointment under
        /// the same lock and also stored without a time limit.
        /// </summary>
        private void SetWHBlockedAppointment(string hash, Guid id)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetWHBlockedAppointment|{1}|{2}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), id.ToString("N")));
            CacheItemPolicy cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.MaxValue;
            cache.Set(WHBlockedAppointmentKey(hash), id, cip);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetWHBlockedAppointment|{1}|", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
        }

        private string unsynchronizedAppointmentsKey(Guid dbid)
        {
            return String.Format("UNSYNCHRONIZEDAPPOINTMENTS_{0}", dbid.ToString("N"));
        }

        private string userActivitiesAisDBKey(Guid dbId, string userid)
        {
            return String.Format("useracts_{0}_{1}", dbId.ToString(), userid);
        }

        private string userPermissionsDbKey(Guid dbid)
        {
            return String.Format("userpermissions_{0}", dbid.ToString("d"));
        }

        private string userRedirectsKey()
        {
            // Constant key; String.Format with no arguments returns the text unchanged.
            return String.Format("userRedirects");
        }

        private string UsersAisDbKey(Guid dbId)
        {
            return String.Format("users_{0}", dbId.ToString("d"));
        }

        private string VxInstitutionKey(Guid dbId)
        {
            return String.Format("VxInstitution_{0}", dbId.ToString("d"));
        }

        private string WHBlockedAppointmentKey(string hash)
        {
            return String.Format("WHBlockedAppointmenKey_{0}", hash);
        }

        private string workingHoursExceptionsKey(Guid sourceID)
        {
            // Source id 9f1c2e3a-5b6d-4e7f-8a9b-0c1d2e3f4a5b gives
            // "WHEXCEPTIONS_9f1c2e3a5b6d4e7f8a9b0c1d2e3f4a5b".
            return String.Format("{0}_{1}", EBookingCache.WHEXCEPTIONS_ROOT_KEY, sourceID.ToString("N"));
        }

        private string workingHoursKey(cz.valvivex.com.EBooking.DateSegmentRef dateSegmentRef)
        {
            // Same layout as appointmentsKey apart from the prefix, so working hours and
            // appointments for one calendar day are held in separate entries.
            return String.Format("workingHours_{0}_{1}", dateSegmentRef.CalendarId.ToString("N"), dateSegmentRef.Date.ToString("yyyy-MM-dd"));
        }

        #endregion Klíče objektů v MemoryCache
    }
}
