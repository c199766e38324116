/*
 * Sits between the UI and an asynchronous server-side data manager, exposing configuration,
 * calendars, calendar groups and several Rx streams through many interfaces. The constructor wires
 * three pipelines. The first keeps the latest deployment manifest and its server node. The second
 * loads configuration whenever a login user id appears: it fetches config and user config
 * together, wraps them, and signals `ConfigLoadedObservable` once. The third saves the current
 * config each time the save subject fires. Calendars and groups come from `ClientCache` and are
 * fetched from the server on a miss. `ServerVersion` drives which protocol each fetch uses,
 * preferring the parent's reported version over the manifest.
 */
namespace EBooking
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Reactive.Concurrency;
  using System.Diagnostics;
  using System.Drawing.Design;
  using System.Globalization;
  using System.Linq;
  using System.Resources;
  using System.Runtime.InteropServices;
  using System.Security.Cryptography;
  using System.ServiceModel;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Timers;
  using System.Windows.Forms;
  using System.Xml;
  using System.Reactive.Subjects;
  using System.Reactive.Linq;
  using System.Reactive.Threading.Tasks;
  using CalendarCntlTypes;
  using valvivex.lib;
  using valvivex.lib.service;
  using cz.valvivex.com;
  using cz.valvivex.com.EBooking;
  using EBooking.EServices;
  using EBooking.eMessage;
  using EBooking.G2Contract;
  using EBooking.Import;
  using EBooking.WorkingHours;
  using EbookingContract;
  using Calendar = cz.valvivex.com.EBooking.Calendar;

  /// <summary>
  /// Data manager of the EBooking application. Implements client's logic.
  /// Dispatches calls between the UI and (cached) service-based data manager.
  /// </summary>
  public partial class DataManager : ICalendarsManagement, IClientPermissionManager, IPatientSummaryDataManager, IPatientSearchDataManager,
                             IImplementationFormModelDataManager, IServerVersion, IClickDocDataManager,
                             IEsSummaryDataManager, ISummaryEmbededDataManager, IAppointmentEmbededDataManager, IAppointmentEventsDataManager,
                             ICategoryTypesDataManager, IHolidayDefinitionDataManager, IWorkingHoursDataManager, ICursorLabelControlDataManager, IActivePatientAppSummaryDataManager, IDisposable, IEservicesServer, IHolidayServer, IEservicesModelCoreParent, IPermissionManagerWrapperAisInfo,
                             IEMessageManagerParent, IEMessageManagerServerParent, IDayNoteModelDataManager, IDayNoteFormModelDataManager,
                             IPatientNoteModelDataManager, IPatientNoteFormModelDataManager, IServiceFunctionsDataManager, IPrintDataManager,
                             IWHExceptionsModelDataManager, IWHMainModelDataManager, IWorkingHoursModelDataManager, IActivityModelDataManager,
                             IEsUsersModelDatamanager, IClickDocCalsModelDatamanager, IPrehledTerminuPacientaBuilderParent, IAvatarsModelDataManager,
                             IMigrationModelDatamanager, IImportModelDataManager, ICalendarsGroupsManagement
  {
    private const string DENTISTCONNECTIONSTRING_ELEMENT = "DentistConnectionString";
    private const string DENTISTGUIDZZ_ELEMENT = "DentistGuidZZ";
    /// <summary>
    /// Created in the constructor with the parent; calendar and group lookups read from it first
    /// and fill it when it returns null.
    /// </summary>
    private readonly ClientCache cache;

    /// <summary>
    /// Null until the first configuration load finishes, then replaced on every later load; the
    /// previous instance is disposed first when it implements IDisposable.
    /// </summary>
    private EbookingContract.IConfig config;
    /// <summary>
    /// Kept so the load and save pipelines wired in the constructor can be unsubscribed.
    /// </summary>
    private IDisposable configLoadSubscription, configSaveSubscription;
    private DenniRozpisDleDoktoruBuilder denniRozpisDleDoktoruBuilder;
    /// <summary>
    /// Only assigned when the debugconnections app setting is exactly "1"; otherwise stays null.
    /// </summary>
    private IDisposable dumpServicePointSubscription;
    private EMessageManager eMessageManager;
    /// <summary>
    /// When null, InitializeElement generates a fresh element on every read instead of reusing one.
    /// </summary>
    private XmlElement initializeElement;
    
    /// <summary>
    /// Latest manifest pushed by the manifest observable; null until the first one arrives.
    /// </summary>
    private XmlElement manifest;

    /// <summary>
    /// Parent of the data manager.
    /// </summary>
    private IDataManagerParent parent;

    /// <summary>
    /// Permission manager with unrestricted permissions.
    /// </summary>
    private PermissionManager permissionAdmin;

    /// <summary>
    /// Service to the data manager at the server side.
    /// </summary>
    private IDataManagerServerAsync server;

    /// <summary>
    /// Server node from manifest.
    /// One of the nodes within deploy.xml code-group of the main application.
    /// Used to obtaing standalone server version number for current ebooking client version (specific patch level).
    /// Client (EM) might communicate with several server versions, the actual knowledge of server version will be used in highest priority.
    /// Manifest used as backup.
    /// </summary>
    private XmlElement serverNode;

    private IDisposable serverNodeSubscription;

    private UsersHash usersHash;

    /// <summary>
    /// Constructor of the data manager.
    /// </summary>
    /// <param name="server">Data manager at the server side</param>
    /// <param name="parent">Parent of the data manager</param>
    /// <param name="manifestObservable">Source of the deployment manifest</param>
    public DataManager(IDataManagerServerAsync server, IDataManagerParent parent, IObservable<XmlElement> manifestObservable)
    {
      // A missing setting yields null, and "1".Equals(null) is false, so only the exact value "1"
      // turns the dump on.
      string debugConns = ConfigurationManager.AppSettings["debugconnections"];
      if ("1".Equals(debugConns))
      {
        // Fires once per second on a scheduler thread for as long as the subscription lives,
        // resolving the endpoint from the server's name and port each time.
        dumpServicePointSubscription =
          Observable.Interval(TimeSpan.FromSeconds(1.0)).Subscribe((dummy) =>
          {
            StartupToolbox.DumpServicePoint(StartupToolbox.createEbookingEndopintAddress(server.ServerName, server.ServerPort).Uri);
          });
      }

      // Every manifest emitted overwrites both fields, so serverNode becomes null again if the
      // XPath finds nothing or a non-element. A manifest error is routed into configLoadedSubject
      // so anyone waiting on ConfigLoadedObservable sees the failure.
      serverNodeSubscription = manifestObservable.Subscribe(manifest =>
        {
          this.manifest = manifest;
          serverNode = manifest.SelectSingleNode("//deploy/product[@productCode='{CF314AF7-682B-4C77-B164-6FB0080D2726}']/s[@hn='']") as XmlElement;
        },
        ex =>
        {
          configLoadedSubject.OnError(ex);
          ValvivexContainer.FailException(ex, "ServerVersionLoad", new StackTrace(true), null, null);
        }
      );

      // Created with this instance as parent; the config subscriber below calls ResetEMessage on
      // it after every load.
      eMessageManager = new EMessageManager(this);

      if (server == null)
      {
        throw new ArgumentNullException("server", "Parametr server nesmi byt null");
      }

      permissionAdmin = new PermissionManager();
      this.parent = parent;
      this.server = server;
      cache = new ClientCache(parent);
      usersHash = new UsersHash();
      AuthInfo authInfo = new AuthInfo();
      
      // The parent must implement ILoginInfo; otherwise this cast throws InvalidCastException.
      var loginInfo = (ILoginInfo)parent;
      // Emits the user id once, and only when it is not -1, so a user already logged in at
      // construction still triggers a load.
      IObservable<int> LoginAisUserId =
        Observable.Return(loginInfo.AisUserId).Where((id) => { return id != -1; });

      // Merging the parent's login stream with the one-shot value makes the load start whether
      // login completes before or after construction; every id emitted starts a new fetch.
      configLoadSubscription =
        Observable.Merge(LoginInfo.LoginAisUserId, LoginAisUserId)
        .Do((int aisUserid) =>
        {
          Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "LoginAisUserId" + "|" + DateTime.Now.ToString("o") + "|" + aisUserid);
        })
        .ObserveOn(ThreadPoolScheduler.Instance)
        .SelectMany((aisuserid) =>
        {
          // Zip waits until both the config and the user config have arrived and pairs the first
          // of each.
          return
            Observable.Zip(
              this.GetConfigWithRetryAsync,
              this.GetUConfigWithRetryAsync,
              (configXml, uConfXml) =>
              {
                // Defaults to the new wrapper. Only when ServerVersion is strictly greater than
                // 1.1.1247.0 can a server setting newConfig of "0" select the legacy one. Example:
                // 1.1.1300.0 compares as greater, so the attribute is read; 1.1.1247.0 compares as
                // 0, so the new wrapper is kept. A null ServerVersion makes CompareTo return 1, so
                // the setting is not read.
                bool newConfig = true;

                if ((new Version("1.1.1247.0").CompareTo(this.ServerVersion)) < 0)
                {
                  XmlAttribute useNew = configXml.SelectSingleNode("server/serverAppSettings/newConfig/@value") as XmlAttribute;
                  if ((useNew != null) && ("0".Equals(useNew.Value)))
                  { newConfig = false; }
                }

                EbookingContract.IConfig conf = null;
                if (newConfig)
                {
                  // The new wrapper gets an adaptor over the server; the user id is formatted with
                  // the invariant culture.
                  conf = new ConfigWrapperNew(new DataManagerServerConfigAsyncAdaptor(server), configXml,
                    loginInfo.AisUserId.ToString(CultureInfo.InvariantCulture), Environment.MachineName, uConfXml);
                }
                else
                {
                  // ReSharper disable once CSharpWarnings::CS0618
                  conf = new ConfigWrapper(configXml, loginInfo.AisUserId.ToString(CultureInfo.InvariantCulture), Environment.MachineName, uConfXml);
                }

                return conf;
              });
        })
        .Subscribe(conf =>
        {
          // Disposes the previous configuration before the swap, so only one wrapper is alive at a
          // time.
          if (this.config is IDisposable)
          {
            ((IDisposable) this.config).Dispose();
            this.config = null;
          }

          this.config = conf;
          
          if (eMessageManager != null)
          {
            eMessageManager.ResetEMessage();
          }

          // configLoadedSubject is an AsyncSubject, so it publishes only on OnCompleted and
          // replays to late subscribers. Reloads after the first one still replace config but no
          // longer signal through this subject.
          configLoadedSubject.OnNext(new object());
          configLoadedSubject.OnCompleted();
          
          Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|LoadConfiguration - finished async|" + DateTime.Now.ToString("o") + "|" + this.config);
          Trace.WriteLineIf(ssIntf.Enabled, this.config.Element.OuterXml);
        },
        ex =>
        {
          configLoadedSubject.OnError(ex);
          ValvivexContainer.FailException(ex, "ConfigLoad", new StackTrace(true), null, null);
        });

      // Each value pushed into saveConfigurationSubject saves whatever config holds at that
      // moment. SelectMany lets saves overlap instead of queuing. An error ends the subscription,
      // after which further save requests are not processed.
      configSaveSubscription =
        saveConfigurationSubject.SelectMany((dummy) =>
        {
          return GetSetConfigWithRetryObservable(this.config);
        })
        .Subscribe((saveResult) =>
        {
          Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|SaveConfiguration - finished async|" + DateTime.Now.ToString("o") + "|" + saveResult);
        },
        ex =>
        {
          ValvivexContainer.FailException(ex, "ConfigSave", new StackTrace(true), null, null);
        });

      Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|-DataManager|" + DateTime.Now.ToString("o") + "|");
    }

   

    #region ICalendarsManagement Members

    public Guid AisDbId
    {
      // The private aisDbId also returns parent.AisDbId, so the value comes from the parent on
      // both branches.
      get { return aisDbId.Equals(Guid.Empty) ? parent.AisDbId : aisDbId; }
    }

    public string AisType
    {
      get { return parent.AisType; }
    }

    public string AisUrl
    {
      get { return parent.AisUrl; }
    }

    public int AisUserId
    {
      // Read live from the parent's ILoginInfo through the private aisUserId property.
      get { return aisUserId; }
    }

    public object AlcatrazService
    {
      get { return parent.AlcatrazService; }
    }
    public IAppointmentConfig AppointmentConfig
    {
      // Returns the loaded config as IAppointmentConfig; null before the first load completes.
      get { return this.config; }
    }
    public ClientCache Cache
    {
      get { return cache; }
    }
    #endregion
    #region IClickDocDataManager Members
    #region IClickDocDataManager Members
    public IDictionary<Guid, Calendar> CalendarDictionary
    {
      get
      {
        // A null from the cache means a miss. The calendars are then fetched via getCalendars,
        // stored in the cache and keyed by Id; ToDictionary throws if two calendars share an Id.
        var calendarDictionary = Cache.GetCalendars();
        if (calendarDictionary == null)
        {
          var dictCals = getCalendars().ToArray();
          if (dictCals != null)
          { Cache.SetCalendars(dictCals); }

          calendarDictionary = dictCals.ToDictionary((c) => { return c.Id; });
        }
        return calendarDictionary;
      }
    }

    public Calendar[] Calendars {
      // Builds a new array from the dictionary on every read.
      get { return CalendarDictionary.Values.ToArray(); }
    }

    public CalendarsGroup[] CalendarsGroups {
      get { return CalendarsGroupsDictionary.Values.ToArray(); }
    }
    public IDictionary<Guid, CalendarsGroup> CalendarsGroupsDictionary
    {
      get {
        // Same cache-miss pattern as CalendarDictionary, keyed by group Id.
        var calendarsGroupsDictionary = Cache.GetCalendarsGroups();
        if (calendarsGroupsDictionary == null)
        {
          var arrGrp = getCalendarsGroups().ToArray();
          if (arrGrp != null)
          {
            Cache.SetCalendarsGroups(arrGrp);
          }

          calendarsGroupsDictionary = arrGrp.ToDictionary((g) => { return g.Id; });
        }
        return calendarsGroupsDictionary;
      }
    }

    public CalendarEx[] CalendarsWithUser
    {
      get
      {
        // Pairs each calendar with the user whose AisId equals the user id extracted from the
        // calendar's OwnerAisId; the user is null when none matches. The user list is scanned
        // linearly for each calendar.
        List<CalendarEx> cals = new List<CalendarEx>();
        var arrCals = Calendars;
        List<User> list = GetAllUsers();
        foreach (var cal in arrCals)
        {
          User user = list.Where(u => u.AisId == DataToolbox.ExtractUIdFromComplexUId(cal.OwnerAisId)).FirstOrDefault();
          cals.Add(new CalendarEx(cal, user));
        }
        return cals.ToArray();
      }
    }
    #endregion

    #endregion
    public IObservable<DateSegmentRef[]> ChangedDateSegmentRefs
    {
      get
      {
        // Duplicates are removed within each emitted batch, not across batches.
        return changedDateSegmentRefs.Select(dsrs => dsrs.Distinct().ToArray());
      }
    }

    public EbookingContract.IConfig Config
    {
      get { return config; }
    }

    public IObservable<object> ConfigLoadedObservable
    {
      get { return configLoadedSubject; }
    }

    public string ClientId
    {
      get { return loginInfo.ClientId; }
    }
    public IEmailConfig EmailConfig
    {
      get { return config; }
    }

    #region ICalendarsManagement Members
    public IEMessageManagerConfig EMessageManagerConfig
    {
      // The as cast yields null when config is not loaded or does not implement
      // IEMessageManagerConfig.
      get { return config as IEMessageManagerConfig; }
    }

    public string EMessageUrl
    {
      get { return parent.EMessageUrl; }
    }
    #endregion

    #region NEW G2 CONNECTION - PatientDataRequestObserver

    public IObservable<string> G2CreatePatientDataRequestObserver
    {
      get { return g2CreatePatientDataRequestSubject; }
    }
    public IObservable<string> G2OpenPatientDataRequestObserver
    {
      get { return g2OpenPatientDataRequestSubject; }
    }
    public IObservable<string> G2OpenPatientPersonalDataRequestObserver
    {
      get { return g2OpenPatientPersonalDataRequestSubject; }
    }

    #endregion

    /// <summary>
    /// Defer makes every subscription, including each one Retry makes, issue a new BeginGetConfig
    /// call. Retry(3) allows three attempts in total. The user id is read when the call starts, not
    /// when the property is read.
    /// </summary>
    public IObservable<XmlElement> GetConfigWithRetryAsync
    {
      get
      {
        return
          Observable.Defer(() =>
            Observable.FromAsyncPattern<string, string, XmlElement>(server.BeginGetConfig, server.EndGetConfig)(aisUserIdString, Environment.MachineName))
            .Retry(3)
            .Do(config =>
            {
              Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|GetConfig-received|" + DateTime.Now.ToString("o") + "|" + (config == null ? "<null>" : config.OuterXml));
            });
      }
    }

    public IObservable<XmlElement> GetUConfigWithRetryAsync
    {
      get
      {
        IObservable<XmlElement> observableConf;
        if (new Version("1.1.936.0").CompareTo(this.ServerVersion) < 0)
        {
          observableConf = Observable.Defer(() =>
            Observable.FromAsyncPattern<XmlElement>(server.BeginGetUserConfig, server.EndGetUserConfig)());
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|GetUConfigWithRetryAsync - NEW|" + DateTime.Now.ToString("o"));
        }
        else
        {
          observableConf = GetUConfigWithRetryAsyncLegacy;
          Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|GetUConfigWithRetryAsync - OLD|" + DateTime.Now.ToString("o"));
        }

        return
          observableConf
            .Do(config =>
            {
              Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|GetUserConfig-received|" + DateTime.Now.ToString("o") + "|" + (config == null ? "<null>" : config.OuterXml));
            });
      }
    }

    /// <summary>
    /// Same live value as AisUserId.
    /// </summary>
    public int InitialAisUserId
    {
      get { return aisUserId; }
    }

    public XmlElement InitializeElement
    {
      get
      {
        Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|+InitializeElement.get|" + DateTime.Now.ToString("o"));
        // Reuses initializeElement when set, otherwise generates one from the manifest and the
        // server endpoint. The dentist settings from the parent are added on every read.
        var elm = initializeElement == null
            ? GenerateInitializeElement(AisDbId.ToString(), manifest,
                                        AisType, AisUrl, server.ServerName, server.ServerPort, parent.IsMissingComMsmHandle)
            : initializeElement;
        var retElm = AddDentistExtraConfiguration(elm, parent.DentistConnectionString, parent.DentistGuid_ZZ);
        Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|-InitializeElement.get|" + DateTime.Now.ToString("o") + "|" + retElm.OuterXml);
        return retElm;
      }
    }

    public IObservable<DateSegmentRef[]> InvalidatedDateSegmentRefs
    {
      get
      {
        // Merges real changes with refresh requests so subscribers redraw both; duplicates are
        // removed per batch only.
        return changedDateSegmentRefs.Merge(refreshNeededDateSegmentRefs).Select(dsrs => dsrs.Distinct().ToArray());
      }
    }
    public IObservable<DateTime[]> InvalidatedDayNotesObserver
    {
      get { return invalidatedDayNotesSubject; }
    }
    
    public ILoginInfoClientSide LoginInfo
    {
      get { return parent; }
    }

    public bool? PatientNote
    {
      get
      {
        return Config.PatientNote;
      }
    }

    public string PrintTypeAppSetting
    {
      get
      {
        // Falls back to "0" when the printtype setting is missing or empty.
        string printTypeIni = "0";
        string printTypeAppSetting = ConfigurationManager.AppSettings["printtype"];
        if (!String.IsNullOrEmpty(printTypeAppSetting))
        {
          printTypeIni = printTypeAppSetting;
        }
        return printTypeIni;
      }
    }

    public IDataManagerServerAsync Server
    {
      get { return server; }
    }

    public Version ServerVersion
    {
      get
      {
        Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|+ServerVersion.get|" + DateTime.Now.ToString("o") + "|");
        
        // The version string reported by the parent as IClientCache wins; otherwise the manifest
        // server node's pv attribute is used; otherwise null. new Version throws FormatException
        // on a malformed string.
        var versionSource = parent as IClientCache;
        Version version = null;
        if ((versionSource != null) && (!String.IsNullOrWhiteSpace(versionSource.ServerVersion))) {
          version = new Version(versionSource.ServerVersion);
        }
        else
        {
          Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|ServerVersion.get - version string from communication not available yet, trying manifest|" + DateTime.Now.ToString("o") + "|");
          if (this.serverNode != null)
          {
            var attrVer = this.serverNode.GetAttribute("pv");
            if (!String.IsNullOrWhiteSpace(attrVer))
            {
              Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|ServerVersion.get - version string from manifest|" + DateTime.Now.ToString("o") + "|" + attrVer);
              version = new Version(attrVer);
            }
          }
        }

        Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|-ServerVersion.get|" + DateTime.Now.ToString("o") + "|" + version);
        return version;
      }
    }

    public bool SmsInAutoMode
    {
      get
      {
        // Stays false when config is not loaded or the setting has no value.
        bool smsInAutoMode = false;
        if (this.Config != null)
        {
          if (Config.SmsInAutoMode.HasValue)
          { smsInAutoMode = Config.SmsInAutoMode.Value; }
        }

        return smsInAutoMode;
      }
    }

    public string[] SmsSelectedActivities
    {
      get
      {
        // Returns an empty array rather than null, so callers can enumerate without a check.
        string[] rslt = new string[0];
        if ((this.Config != null) && (this.Config.SmsSelectedActivities != null))
        {
          rslt = this.Config.SmsSelectedActivities;
        }

        return rslt;
      }
    }

    Guid aisDbId
    {
      get
      {
        return parent.AisDbId;
      }
    }

    int aisUserId
    {
      get
      {
        return ((ILoginInfo)parent).AisUserId;
      }
    }

    string aisUserIdString
    {
      get
      {
        return aisUserId.ToString(CultureInfo.InvariantCulture);
      }
    }


    IObservable<XmlElement> GetUConfigWithRetryAsyncLegacy
    {
      get
      {
        // An empty document with no resolver; its DocumentElement is null, so the fallback path
        // produces a null element.
        var defConf = new XmlDocument();
        defConf.XmlResolver = null;

        // The streamed call starts when the property is read, not on subscription, and its result
        // must be a Task<XmlDocument> or the cast throws. A faulted task becomes an empty
        // document. OnErrorResumeNext then appends defConf, so two documents are emitted and Zip
        // in the constructor uses the first.
        return Observable
          .OnErrorResumeNext(
            ((Task<XmlDocument>)server.BeginInvokeXml(AisUserId, StreamedInvokes.GetUserConfig.ToString(),
                                  new GetUserConfigRequest(), null, null))
                  .ContinueWith((t) => { return t.IsFaulted ? new XmlDocument{XmlResolver = null} : t.Result; })
                  .ToObservable(),
            Observable.Return(defConf)
          )
          .Do(config =>
                    {
                      Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|GetUConf-received|" + DateTime.Now.ToString("o") + "|" + (config == null?"<null>":config.OuterXml));
                    })
          .Select(doc => ((doc == null) ? null : doc.DocumentElement));
      }
    }
    
    ILoginInfo loginInfo
    {
      get
      {
        return parent;
      }
    }

    /// <summary>
    /// Returns null for a null appointment, otherwise wraps it together with the config.
    /// </summary>
    public static cz.valvivex.com.EBooking.AppointmentCli App2AppCli(cz.valvivex.com.EBooking.Appointment appointment, IAppointmentConfig config)
    {
      cz.valvivex.com.EBooking.AppointmentCli result = null;
      if (appointment != null) { result = new cz.valvivex.com.EBooking.AppointmentCli(appointment, config); }
      return result;
    }
    /// <summary>
    /// Conversion <see cref="AppointmentCli"/> to <see cref="Appointment"/>.
    /// </summary>
    /// <param name="appointment">Appointment to be converted</param>
    /// <returns>Converted appointment</returns>
    public static cz.valvivex.com.EBooking.Appointment AppCli2App(cz.valvivex.com.EBooking.AppointmentCli appointment)
    {
      cz.valvivex.com.EBooking.Appointment result = null;
      // Unwraps the inner appointment; null in gives null out.
      if (appointment != null) { result = appointment.Inner; }
      return result;
    }

    public static cz.valvivex.com.EBooking.Appointment[] AppCliToApp(IEnumerable<cz.valvivex.com.EBooking.AppointmentCli> apps)
    {
      cz.valvivex.com.EBooking.Appointment[] result = null;
      // A null sequence gives null; a null element inside it throws NullReferenceException when
      // Inner is read.
      if (apps != null) { result = (from x in apps select x.Inner).ToArray(); }
      return result;
    }

    public static cz.valvivex.com.EBooking.AppointmentCli[] AppToAppCli(cz.valvivex.com.EBooking.Appointment[] apps, IAppointmentConfig config)
    {
      cz.valvivex.com.EBooking.AppointmentCli[] result = null;
      // Each appointment is wrapped with the same config; a null array gives null.
      if (apps != null) { result = (from x in apps select new cz.valvivex.com.EBooking.AppointmentCli(x, config)).ToArray(); }
      return result;
    }

    public static Calendar GetCalendarFromCalendarsByAisId(int aisId, Calendar[] calendars)
    {
      Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|+GetCalendarFromCalendarsByAisId|" + DateTime.Now.ToString("o") + "|" + aisId);
      Calendar calendar = null;
      // Returns the first calendar whose owner id extracts to aisId, or null if none does. A
      // calendar whose owner id fails to parse is logged and skipped instead of aborting the
      // search.
      foreach (Calendar cal in calendars)
      {
        try
        {
          int? extracted = DataToolbox.ExtractUIdFromComplexUId(cal.OwnerAisId);
          if (extracted.HasValue && (extracted.Value == aisId))
          {
            calendar = cal;
            break;
          }
        }
        catch (Exception ex)
        {
          Trace.WriteLine("Trouble with parsing AisOwnerId" + ex);
        }
      }
      Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|-GetCalendarFromCalendarsByAisId|" + DateTime.Now.ToString("o") + "|" + (calendar != null ? calendar.Id.ToString(): "null"));
      return calendar;
    }

    public void AddCalendarToUserCalendars(string userid, Guid calendarID) {
      // Casts the async server to the synchronous interface and blocks on the call; the cast
      // throws InvalidCastException if the server does not implement it.
      Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|+AddCalendarToUserCalendars|" + DateTime.Now.ToString("o") + "|");
      ((IDataManagerServer)server).AddCalendarToUserCalendars(userid, calendarID);
      Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]" + "|-AddCalendarToUserCalendars|" + DateTime.Now.ToString("o") + "|");
    }
    
    /// <summary>
    /// Source for ChangedDateSegmentRefs and InvalidatedDateSegmentRefs.
    /// </summary>
    readonly Subject<DateSegmentRef[]> changedDateSegmentRefs = new Subject<DateSegmentRef[]>();
    readonly Subject<string> g2CreatePatientDataRequestSubject = new Subject<string>();
    readonly Subject<string> g2OpenPatientDataRequestSubject = new Subject<string>();

    readonly Subject<string> g2OpenPatientPersonalDataRequestSubject = new Subject<string>();
    /// <summary>
    /// AsyncSubject caches the final value and replays it, or the error, to every subscriber,
    /// including those that subscribe after the load.
    /// </summary>
    readonly ISubject<object> configLoadedSubject = new AsyncSubject<object>();
    readonly Subject<DateTime[]> invalidatedDayNotesSubject = new Subject<DateTime[]>();
    /// <summary>
    /// Merged with changedDateSegmentRefs only in InvalidatedDateSegmentRefs.
    /// </summary>
    readonly Subject<DateSegmentRef[]> refreshNeededDateSegmentRefs = new Subject<DateSegmentRef[]>();
    /// <summary>
    /// Only the arrival of a value matters; the DateTime payload is ignored by the save pipeline.
    /// </summary>
    readonly Subject<DateTime> saveConfigurationSubject = new Subject<DateTime>();
    readonly Dictionary<string, WaitListResult> waitLists = new Dictionary<string, WaitListResult>();
  }
}
