/*
 * Client-side COM starter of the booking client, the object EBooking.ComStarter64 (EBooking64) creates
 * in its process and ComStarterAsync wraps in-process. It keeps one EBookingClient for the host session:
 * Init/Initialize (or Init2) start the warm-up, Login passes the host's user, Open (Open2) shows the
 * main window; the host's data calls (G2 functions, waiting-room lists, import, patient to create,
 * cancel, patient to appointment) go to the DataManager once the warm-up has made it, and the
 * open/create-patient requests of the client go back to the host as observables.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;
using cz.valvivex.com.EBooking;
using EbookingContract;
using Dialog.Goblin;

namespace EBooking
{
    public class ComStarter : IEBookingComStarter
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComStarter).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ComStarter).ToString(), "1");

        /// <summary>Products started with the practice database (as ComStarterAsync.Init).</summary>
        private static readonly string[] Products = { "{8FE2C676-72E8-4024-9066-710FE32112E8}", "{CF314AF7-682B-4C77-B164-6FB0080D2726}", "{F449DCDA-0C08-4356-A091-A20C6CB3672E}" };

        private readonly EBookingClient client = new EBookingClient();
        private string appType;

        public object ComDpHandle
        {
            get { return client.ComDpHandle; }
            set { client.ComDpHandle = value; }
        }

        public object ComMsmHandle
        {
            get { return client.ComMsmHandle; }
            set { client.ComMsmHandle = value; }
        }

        public string G2ExtendedInfo
        {
            get { return client.Core.G2ExtendedInfo; }
            set { client.Core.G2ExtendedInfo = value; }
        }

        public IntPtr WindowHandle => client.WindowHandle;

        #region start
        public void Init(string appType, string netType)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|Init|{DateTime.Now:o}|{appType}|{netType}");
            this.appType = appType;
        }

        /// <summary>
        /// The host's initialization document (aisDb/aisType, aisDb/aisUrl, ServerName, ServerPort, ...).
        /// </summary>
        public void Initialize(XmlElement initializeDoc)
        {
            var doc = new InitializeDocW(initializeDoc);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|Initialize|{DateTime.Now:o}|{doc}");
            client.Core.DentistConnectionString = doc.ConnectionString;
            Init2(new InitStruct
            {
                AisType = string.IsNullOrWhiteSpace(doc.AisType) ? appType : doc.AisType,
                AisUrl = doc.AisUrl,
                ServerName = doc.ServerName,
                ServerPort = doc.ServerPort,
                G2SharedFolderRootDir = doc.G2SharedFolderRootDir,
                Products = Products,
                Modules = new IInitModule[] { new InitModule { Module = "ebooking", Version = 1 } }
            });
        }

        public void Init2(IInitStruct initStruct)
        {
            client.Init2(initStruct);
        }

        public void Login(string userId)
        {
            client.Login(userId);
        }

        public void Open(int userId, int g2CalenId, bool isWorkUnit, int pacId, string activity, string datetime = null, string appointmentId = null, string calendarId = null)
        {
            Open2(new OpenStruct
            {
                Activity = activity ?? string.Empty,
                AppointmentId = appointmentId ?? string.Empty,
                CalendarId = calendarId ?? string.Empty,
                Datetime = datetime ?? string.Empty,
                G2CalenId = g2CalenId,
                IsWorkUnit = isWorkUnit,
                PacId = pacId,
                UserId = userId
            });
        }

        public void Open2(IOpenStruct openStruct)
        {
            client.Open2(openStruct);
        }

        public void WaitForWindowHandle()
        {
            client.WaitForWindowHandle();
        }

        public void Activate()
        {
            client.Activate();
        }

        public void Close()
        {
            client.Close();
        }
        #endregion

        #region host callbacks
        // The host subscribes right after Initialize: the requests flow once the warm-up has made the DataManager.
        public IObservable<string> GetG2CreatePatientObsSharp() => client.DataManagerReady.SelectMany(dm => dm.G2CreatePatientDataRequestObserver);

        public IObservable<string> GetG2OpenPatientObsSharp() => client.DataManagerReady.SelectMany(dm => dm.G2OpenPatientDataRequestObserver);

        public IObservable<string> GetG2OpenPatientPersonalDataObsSharp() => client.DataManagerReady.SelectMany(dm => dm.G2OpenPatientPersonalDataRequestObserver);

        public object GetG2CreatePatientObs() => new ComObservableStringWrap(GetG2CreatePatientObsSharp(), nameof(GetG2CreatePatientObs));

        public object GetG2OpenPatientObs() => new ComObservableStringWrap(GetG2OpenPatientObsSharp(), nameof(GetG2OpenPatientObs));

        /// <summary>
        /// A function of the client the host calls: PrehledTerminuPacienta or DenniRozpisDleDoktoru.
        /// </summary>
        public IObservable<XmlElement> GetG2FuncObserverSharp(string func, XmlElement funcDef) => client.DataManagerReady.SelectMany(dm => dm.GetG2FuncObserver(func, funcDef));

        /// <summary>The DocPortal message of the host goes to the eServices client.</summary>
        public void DpJson(string json)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|DpJson|{DateTime.Now:o}|{json}");
            client.DpJson(json);
        }
        #endregion

        #region host data
        /// <summary>
        /// Writes the patient of the appointment the host is to create (AppToPatientWrapper) to the stream.
        /// </summary>
        public void GetPatientToCreate(string appId, IStream newPatientStream)
        {
            var dm = client.WaitForDataManager();
            var app = dm.GetAppointmentById(Guid.Parse(appId));
            using (var stream = new StreamAdaptor(newPatientStream))
            {
                dm.PutPatientToStream(new AppToPatientWrapper(DataManager.AppCli2App(app)), stream);
            }
        }

        public void ImportDataFromAIS(string dbId, IStream g2Data)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|ImportDataFromAIS|{DateTime.Now:o}|{dbId}");
            ImportDataFromAIS2(g2Data);
        }

        public void ImportDataFromAIS2(IStream g2Data)
        {
            client.ImportDataFromAIS2(readXml(g2Data));
        }

        /// <summary>
        /// Writes the queue of the doctor's calendar for the day (yyyyMMdd, or today) to the stream.
        /// </summary>
        public void GetWaitListForDay(string zamidText, IStream fronta, string datum)
        {
            DateTime day = DateTime.Today;
            if (!string.IsNullOrWhiteSpace(datum) && !DateTime.TryParseExact(datum.Trim(), new[] { "yyyyMMdd", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
            {
                throw new ArgumentException($"Neplatné datum {datum}", nameof(datum));
            }
            using (var stream = new StreamAdaptor(fronta))
            {
                client.WaitForDataManager().GetWaitListForDay(int.Parse(zamidText, CultureInfo.InvariantCulture), stream, day);
            }
        }

        public void WaitListTodayOpen(string frontaId, int zamid, int period)
        {
            client.WaitForDataManager().WaitListTodayOpen(frontaId, zamid, period);
        }

        public void WaitListTodayFetch(string frontaId, IStream resultStream, int timeoutMs)
        {
            using (var stream = new StreamAdaptor(resultStream))
            {
                client.WaitForDataManager().WaitListTodayFetch(frontaId, stream, timeoutMs);
            }
        }

        public void WaitListTodayClose(string frontaId)
        {
            client.WaitForDataManager().WaitListTodayClose(frontaId);
        }

        /// <summary>
        /// Cancels the appointment in the host's name: by the given AIS user, else by the logged one.
        /// </summary>
        public void CancelAppointment(string appointmentIdString, object user)
        {
            var dm = client.WaitForDataManager();
            int aisUserId;
            if (user == null || user is Missing || !int.TryParse(Convert.ToString(user, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out aisUserId))
            {
                aisUserId = dm.InitialAisUserId;
            }
            dm.CancelG2Appointment(Guid.Parse(appointmentIdString), aisUserId);
        }

        /// <summary>
        /// The host has created (or found) the patient of an appointment booked without one: the appointment gets him.
        /// </summary>
        public void SetPacToApp(string appId, string pacId)
        {
            var dm = client.WaitForDataManager();
            var origApp = dm.GetAppointmentById(Guid.Parse(appId));
            var patient = dm.GetPatientInfo(int.Parse(pacId, CultureInfo.InvariantCulture));
            if (origApp == null || patient == null)
            {
                throw new ArgumentException($"Termín {appId} nebo pacient {pacId} neexistuje");
            }
            var app = DataManager.AppCli2App(origApp).CloneUsingDataContractSerializer();
            app.Patients = new[] { patient }.ToList();
            dm.SetAppointment(app, DataManager.AppCli2App(origApp));
        }

        public void SetAlcatrazService(object alcatrazService)
        {
            client.Core.AlcatrazService = alcatrazService;
        }
        #endregion

        private static XmlElement readXml(IStream stream)
        {
            var doc = new XmlDocument { XmlResolver = null };
            using (var sa = new StreamAdaptor(stream))
            {
                doc.Load(sa);
            }
            return doc.DocumentElement;
        }
    }
}
