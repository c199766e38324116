/*
 * Keeps the eSERVICES state of one institution for a booking UI and runs the calendar
 * synchronisations with the remote eSERVICES side. The constructor asks the parent server for the
 * institution id, then polls for the uploaded booking configuration to learn the date until which
 * the cloud calendar is valid. That date drives the out-of-date status and the tooltip text.
 * Button clicks and synchronisation operations are pushed into Rx subjects; the pipelines built in
 * the constructor call the eservices functions through the shared client and report back through
 * message boxes or server commit calls. Errors reported by the client are collected into a short,
 * time-limited list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using EBooking;
using cz.valvivex.com.EBooking;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using EbookingContract;
using System.IO;
using System.Windows.Media;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EBooking
{
    namespace EServices
    {

        /// <summary>
        /// View model for the eSERVICES connection. It owns the client and the Rx subscriptions and
        /// releases them in Dispose. Its parent supplies the configuration, the calendars, the
        /// login info, the command cache and the server calls.
        /// </summary>
        public class EservicesModelCore : INotifyPropertyChanged, IDisposable
        {
            /// <summary>
            /// Newest error first. ProcessEServicesError keeps this to entries younger than two
            /// minutes and to at most ten entries.
            /// </summary>
            readonly List<IEservicesError> eservicesErrors = new List<IEservicesError>();
            /// <summary>
            /// Days before expiry below which an uploaded calendar definition counts as OutOfDate
            /// rather than UptoDate.
            /// </summary>
            const int CALENDARDEFINITION_SYNCHRONIZATION_REFRESH_NEEDED_DAYS = 182;
            /// <summary>
            /// Days before expiry below which the definition counts as Archaic. This is the shorter
            /// of the two thresholds, so it is tested first.
            /// </summary>
            const int CALENDARDEFINITION_SYNCHRONIZATION_URGENT_REFRESH_NEEDED_DAYS = 91;
            /// <summary>
            /// Trace switch named after the lower-cased class name. Its default value "1" turns the
            /// interface tracing on unless the application configuration overrides it.
            /// </summary>
            static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(EservicesModelCore).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EservicesModelCore).ToString(), "1");

            #region props

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Recomputed on every read from today's date and the cloud expiry date. It is null
            /// when no expiry date is known yet or when the status needs no warning.
            /// </summary>
            public System.Windows.Documents.FlowDocument CalendarSynchroButtonTooltip
            {
                get
                {
                    FlowDocument flowDocument = null;

                    if (this.UntilDateInCloud != null)
                        flowDocument = GenerateCalendarDefinitionUdateNeededText(this.UploadedConfigurationOutOfDateStatus, this.UntilDateInCloud.Value);

                    return flowDocument;
                }
            }
            public EServicesCli Cli { get { return cli; } }
            /// <summary>
            /// The setter raises PropertyChanged on every assignment, even when the value does not
            /// change.
            /// </summary>
            public string ESButtonTooltip 
            {
                get { return esButtonTooltip; }
                set
                {
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+ESButtonTooltip.set|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), value));
                    esButtonTooltip = value;
                    if (PropertyChanged != null)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ESButtonTooltip",this.ToString(),DateTime.Now.ToString("o"),""));
                        PropertyChanged(this, new PropertyChangedEventArgs("ESButtonTooltip"));
                    }
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-ESButtonTooltip.set|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                }
            }
             /// <summary>
             /// Returns a new array on each read, so callers get a snapshot that later inserts and
             /// removals do not affect.
             /// </summary>
             public IEservicesError[] EservicesErrors { get { return eservicesErrors.ToArray(); } }
            /// <summary>
            /// True while any error younger than two minutes is still in the list. The list is only
            /// pruned when ProcessEServicesError runs.
            /// </summary>
            public bool IsError { get { return eservicesErrors.Count > 0; } }
            public string Uid { get { return uid; } }

            /// <summary>
            /// Null until a configuration carrying a parseable "until" value has been received or a
            /// calendar synchronisation has succeeded.
            /// </summary>
            public DateTime? UntilDateInCloud
            {
                get 
                {
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+UntilDateInCloud|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), untilDateInCloud));
                    var retText = untilDateInCloud;
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-UntilDateInCloud|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), retText));
                    
                    return retText; 
                }
            }

            /// <summary>
            /// Evaluated against DateTime.Today on each read, so the status can change over time
            /// with no new data arriving.
            /// </summary>
            public UploadedConfigurationOutOfDateStatus UploadedConfigurationOutOfDateStatus { get { return GetUploadedConfigurationOutOfDateStatus(DateTime.Today, this.UntilDateInCloud); } }
            /// <summary>
            /// Alias for the parent. Server-side calls in this class go through it.
            /// </summary>
            private IEservicesServer server { get { return parent; } }

            #endregion props

            #region methods
            public EsTester.EsTestWindowModel CreateEsTesterModel()
            {
                // The tester executable is found relative to the directory of the running
                // process's main module, not relative to the current working directory.
                string exePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), @"cgmlc\vita-X.exe");
                return new EsTester.EsTestWindowModel(this.Cli.DpApi, exePath, this.Uid);
            }
            /// <summary>
            /// Disposes the client first and then each Rx subscription. After this, pushing into
            /// the subjects reaches no pipeline.
            /// </summary>
            public void Dispose()
            {
                this.cli.Dispose();

                if (this.synchroOperationsSubscription != null)
                    this.synchroOperationsSubscription.Dispose();

                if (this.isEsBookingConfOldSubscription != null)
                {
                    this.isEsBookingConfOldSubscription.Dispose();
                    this.isEsBookingConfOldSubscription = null;
                }
                if (this.synchronizeCalendarClickSubscription != null)
                {
                    this.synchronizeCalendarClickSubscription.Dispose();
                    this.synchronizeCalendarClickSubscription = null;
                }
                if (this.synchronizeCalendarAppointmentsClickSubscription != null)
                {
                    this.synchronizeCalendarAppointmentsClickSubscription.Dispose();
                    this.synchronizeCalendarAppointmentsClickSubscription = null;
                }
            }

            /// <summary>
            /// Forwards the request to the public FocusAppoinment subject. Each subscriber of that
            /// subject receives it synchronously.
            /// </summary>
            public void FocusSelectedAppointment(AppointmentRequest appointmentUid)
            {
                this.FocusAppoinment.OnNext(appointmentUid);
            }

            /// <summary>
            /// Adds a non-null error and then prunes the list in both cases. Calling it with null
            /// only expires old entries and refreshes IsError.
            /// </summary>
            public void ProcessEServicesError(IEservicesError eservicesError)
            {
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+processEServicesError|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                if (eservicesError != null)
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+processEServicesError.eservicesError|{1}|{2}|{3}",
                        ssIntf.DisplayName, eservicesError.Function, eservicesError.Timestamp, eservicesError.ErrorMessage));

                // insert in the begining and remove errors older then two minutes
                if (eservicesError != null)
                {
                    // Inserting at index 0 keeps the list ordered newest to oldest. This lets the
                    // pruning loops below work only from the tail.
                    this.eservicesErrors.Insert(0, eservicesError);
                    OnPropertyChanged("EservicesErrors");
                }

                // Removes from the tail while the oldest entry is more than two minutes old. The
                // first younger entry stops the loop. For example, with entries aged 5 s, 90 s and
                // 150 s, only the 150 s entry is removed.
                while (this.eservicesErrors.Count > 0)
                {
                    if (DateTime.Now.AddMinutes(-2) > this.eservicesErrors[this.eservicesErrors.Count - 1].Timestamp)
                    {
                        this.eservicesErrors.RemoveAt(this.eservicesErrors.Count - 1);
                        OnPropertyChanged("EservicesErrors");
                    }
                    else
                        break;
                }

                // Caps the list at ten, dropping the oldest entries. A change notification is
                // raised for each removal.
                while (this.eservicesErrors.Count > 10)
                {
                    this.eservicesErrors.RemoveAt(this.eservicesErrors.Count - 1);
                    OnPropertyChanged("EservicesErrors");
                }
                
                // IsError is announced on every call, whether or not the list actually changed.
                if (PropertyChanged != null)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsError", this.ToString(), DateTime.Now.ToString("o"), ""));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsError"));
                }
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-processEServicesError|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            }

            /// <summary>
            /// Queues one create, update or delete operation into the synchronisation pipeline
            /// built in the constructor. Operations are dropped there while the uid is unknown, for
            /// server-life clients, or when their blacklist value is already cached.
            /// </summary>
            public void ProcessSynchroOperations(ISynchroParam createItem)
            {
                this.synchroOperations.OnNext(createItem);
            }
            /// <summary>
            /// Passes the JSON straight to the client.
            /// </summary>
            public void SetOnDpJson(string json)
            {
                this.Cli.SetOnDpJson(json);
            }

            /// <summary>
            /// Only triggers the appointment synchronisation pipeline. The message box is shown
            /// later, from that pipeline, once every per-calendar call has finished.
            /// </summary>
            public void SynchronizeCalendarAppointmentsClick(DispatchedMessageBoxInfo dispatchedMessage)
            {
                this.synchronizeCalendarAppointmentsClickSubject.OnNext(dispatchedMessage);
            }

            /// <summary>
            /// Starts the calendar definition upload only if at least one calendar has eSERVICES
            /// switched on. Otherwise it shows a hint straight away on the caller's dispatcher.
            /// </summary>
            public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
            {
                
                var activeCalendars = this.parent.GetAllCalendars();
                // EServicesActive is compared with true explicitly, so the check also works when
                // the property is a nullable bool. Null or false calendars do not count.
                if (activeCalendars.Any(calendar => calendar.EServicesActive == true))
                {
                    this.synchronizeCalendarClickSubject.OnNext(dispatchedMessage);
                }
                else
                {
                    MessageBoxInfo messageBoxInfo = new MessageBoxInfo(
                        "Nemáte aktivní žádný eSERVICES kalendář." + Environment.NewLine + "Prosím o aktivaci v nastavení Knihy objednávek," + Environment.NewLine + "v sekci Kalendáře.",
                        "Synchronizace kalendáře", 
                        false,
                        MessageBoxInfo.Sources.SendCalendarDef);
                    // Dispatcher.Invoke blocks until the message action has run on the
                    // dispatcher's thread.
                    dispatchedMessage.Dispatcher.Invoke(dispatchedMessage.MessageBoxInfoAction, messageBoxInfo);
                }
            }
            #endregion methods

            #region private

            /// <summary>
            /// Wraps the text in one Run inside a new Paragraph and appends it to the document's
            /// blocks.
            /// </summary>
            private void AddParagraph(FlowDocument doc, string text)
            {
                Paragraph paragraph = new Paragraph();
                Run run = new Run();

                run.Text = text;
                paragraph.Inlines.Add(run);
                doc.Blocks.Add(paragraph);
            }

            /// <summary>
            /// Builds the warning tooltip for the three stale states and returns null for UptoDate
            /// and Unknown. Missed reports the date since which booking has been impossible;
            /// Archaic and OutOfDate report the date after which it will be.
            /// </summary>
            private FlowDocument GenerateCalendarDefinitionUdateNeededText(UploadedConfigurationOutOfDateStatus uploadedConfigurationOutOfDateStatus, DateTime untilDateInCloud)
            {
                FlowDocument flowDocument;
                switch (uploadedConfigurationOutOfDateStatus)
                {
                    case UploadedConfigurationOutOfDateStatus.Missed:
                    case UploadedConfigurationOutOfDateStatus.Archaic:
                    case UploadedConfigurationOutOfDateStatus.OutOfDate:
                        flowDocument = new FlowDocument();
                        flowDocument.FontFamily = new FontFamily("Calibri");
                        // Only Missed means the expiry date has already passed, so it gets the
                        // "since" wording. The other two states get the "after" wording.
                        if (uploadedConfigurationOutOfDateStatus != UploadedConfigurationOutOfDateStatus.Missed)
                        {
                            this.AddParagraph(flowDocument, String.Format("Vaše definice kalendáře v eSERVICES neumožní pacientům vytvářet objednávky po {0:d}.", untilDateInCloud));
                            this.AddParagraph(flowDocument, "Aktualizujte, prosím, definici kalendáře v eSERVICES tlačítkem \"Odeslat\u00A0definici\u00A0kalendáře\"");
                        }
                        else
                        {
                            this.AddParagraph(flowDocument, String.Format("Vaše definice kalendáře v eSERVICES neumožní pacientům vytvářet objednávky. Tento stav trvá od {0:d}.", untilDateInCloud));
                            this.AddParagraph(flowDocument, "Aktualizujte, prosím, definici kalendáře v eSERVICES tlačítkem \"Odeslat\u00A0definici\u00A0kalendáře\"");
                        }
                        break;
                    default:
                        flowDocument = null;
                        break;
                }

                return flowDocument;
            }

            /// <summary>
            /// Classifies how close the cloud calendar is to expiry. A null date gives Unknown.
            /// </summary>
            private static UploadedConfigurationOutOfDateStatus GetUploadedConfigurationOutOfDateStatus(DateTime refDate, DateTime? untilDateInCloud)
            {
                UploadedConfigurationOutOfDateStatus uploadedConfigurationOutOfDateStatus;

                if (untilDateInCloud == null)
                    uploadedConfigurationOutOfDateStatus = UploadedConfigurationOutOfDateStatus.Unknown;
                else
                {
                    // Both dates are normally midnights, because the expiry comes from a yyyyMMdd
                    // parse and refDate is DateTime.Today, so TotalDays is a whole number of days.
                    Double daysBeforeExpiration = (untilDateInCloud.Value).Subtract(refDate).TotalDays;

                    Trace.WriteLine(String.Format("daysBeforeExpiration: {0}", daysBeforeExpiration));

                    // Thresholds are tested from the shortest upward. For example, 100 days left
                    // is not below 91 but is below 182, so it is OutOfDate. 91 days left is also
                    // OutOfDate, 90 is Archaic, 182 is UptoDate, and -1 is Missed.
                    if (daysBeforeExpiration < 0)
                        uploadedConfigurationOutOfDateStatus = UploadedConfigurationOutOfDateStatus.Missed;
                    else if (daysBeforeExpiration < CALENDARDEFINITION_SYNCHRONIZATION_URGENT_REFRESH_NEEDED_DAYS)
                        uploadedConfigurationOutOfDateStatus = UploadedConfigurationOutOfDateStatus.Archaic;
                    else if (daysBeforeExpiration < CALENDARDEFINITION_SYNCHRONIZATION_REFRESH_NEEDED_DAYS)
                        uploadedConfigurationOutOfDateStatus = UploadedConfigurationOutOfDateStatus.OutOfDate;
                    else
                        uploadedConfigurationOutOfDateStatus = UploadedConfigurationOutOfDateStatus.UptoDate;
                }

                return uploadedConfigurationOutOfDateStatus;
            }

            /// <summary>
            /// A null config or any ServerLifeClientType other than "none" (compared
            /// case-insensitively) counts as a server-life client. The synchronisation pipeline
            /// then drops every operation.
            /// </summary>
            private static Boolean IsServerLifeClient(IConfig config)
            {
                Boolean isServerLifeClient = true;
                if (config != null)
                    if ("none".Equals(config.ServerLifeClientType, StringComparison.OrdinalIgnoreCase))
                        isServerLifeClient = false;

                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|IsServerLifeClient|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), isServerLifeClient));
                return isServerLifeClient;
            }

            private void ReceiveEsBookingConfiguration(string serverUid)
            {
                // The request body carries only the institution uid under the key
                // vxInstitutionUid.
                string jInputText = "{\"vxInstitutionUid\":\"" + serverUid + "\" }";
                var jInput = JObjectParser.Parse(jInputText);

                // when eservices are ready on dp the function EbGetEsBookingConfiguration responds and the old definition is obtained
                // when response is not ready, repeat in 2 min
                this.isEsBookingConfOldSubscription =
                Observable
                .Interval(TimeSpan.FromMinutes(2))
                .Where(dummy => this.cli.IsVitaXConnected)
                .SelectMany(tick =>
                    Observable.Defer(
                        () =>
                        {
                            // Interval waits the full two minutes before its first tick, so the
                            // first request goes out two minutes after the uid is known. Ticks
                            // while the client is not connected to vita-X are skipped. Defer
                            // builds a fresh asynchronous call on each tick.
                            return
                            Observable
                            .FromAsyncPattern<string, JObject, IStateCallCustomfunctionResult>(this.cli.BeginCallEservices, this.cli.EndCallEservices)("getEsBookingConfiguration", jInput);
                        })
                )
                .SkipWhile(getEsBookingConfigurationResult =>
                {
                    // Results whose CallResult is not "0" are ignored and polling continues.
                    // Take(1) then keeps the first successful result and ends the subscription,
                    // which stops the interval.
                    return !"0".Equals(getEsBookingConfigurationResult.CallResult);
                })
                .Take(1)
                .Subscribe(getEsBookingConfigurationResult =>
                {
                    // The successful result's JSON is read for its "until" value. An exception
                    // anywhere in the chain goes to FailException and also ends the polling.
                    var jEsBookingConfiguration = getEsBookingConfigurationResult.ReturnParamJson;
                    UpdateEsBookingConfigurationUntilDate(jEsBookingConfiguration);
                }, ex => valvivex.lib.ValvivexContainer.FailException(ex, "isEsBookingConfOldSubscription", new StackTrace(true)));
            }

            /// <summary>
            /// Setting the uid is what enables the synchronisation pipeline, because that pipeline
            /// filters out operations while the uid is null.
            /// </summary>
            private void setUid(string uid)
            {
                this.uid = uid;
                OnPropertyChanged("Uid");
            }

            /// <summary>
            /// Updates the EsBookingConfiguration UntilDate
            /// </summary>
            void UpdateEsBookingConfigurationUntilDate(Newtonsoft.Json.Linq.JObject jEsBookingConfiguration)
            {
                // The same method handles two inputs: the configuration returned by
                // getEsBookingConfiguration and the configuration sent after a successful calendar
                // synchronisation.
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+UpdateEsBookingConfigurationUntilDate|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), jEsBookingConfiguration));
                // SelectToken("until") reads a direct property of that name. If it is missing, jun
                // is null and the stored date is left unchanged.
                var jun = jEsBookingConfiguration.SelectToken("until");

                // Only a JValue is accepted. An object or array under "until" leaves the stored
                // date as it was.
                if (jun is JValue)
                {
                    object untilDateInCfgText = ((JValue)jun).Value;

                    DateTime untilDateInCfg;
                    // The value must be exactly eight digits, year then month then day, and is
                    // parsed with the invariant culture. Any other text is ignored silently and no
                    // notification is raised.
                    if ((untilDateInCfgText != null) && DateTime.TryParseExact(untilDateInCfgText.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out untilDateInCfg))
                    {
                        this.untilDateInCloud = untilDateInCfg;
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|setting untilDateInCloud|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), this.untilDateInCloud));
                        OnPropertyChanged("UntilDateInCloud");
                    }
                }
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-UpdateEsBookingConfigurationUntilDate|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), jEsBookingConfiguration));
            }
            #endregion private

           
            
            
            /// <summary>
            /// The handler is copied to a local first, so a subscriber removed on another thread
            /// between the null check and the call cannot cause a null invocation.
            /// </summary>
            protected void OnPropertyChanged(string name)
            {
                var handler = PropertyChanged;
                if (handler != null)
                { handler(this, new PropertyChangedEventArgs(name)); }
            }

            /// <summary>
            /// vxInstitutionUid, when given, restricts this instance to that institution. If the
            /// server reports another id, the uid stays null and no polling or synchronisation
            /// starts.
            /// </summary>
            public EservicesModelCore(DpApi dpApi, IEservicesModelCoreParent parent, string vxInstitutionUid = null)
            {
                // The trace argument is evaluated before the call, so parent.Config is read here
                // even when tracing is off.
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|IsServerLifeClient|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), IsServerLifeClient(parent.Config)));

                if (dpApi == null)
                    throw new ArgumentNullException("dpApi");


                // parent must be stored before the callbacks and pipelines below are set up,
                // because they all reach the server through it.
                this.parent = parent;
                this.cli = new EServicesCli(dpApi);

                // Each error reported by the client becomes an entry in the error list and
                // refreshes IsError.
                this.cli.NewDpErrorInfo += (EServicesCli.DpErrorInfo dpErrorInfo) =>
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|this.cli.NewDpErrorInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dpErrorInfo));
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|this.cli.NewDpErrorInfo-schedulled|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dpErrorInfo));
                        this.ProcessEServicesError(dpErrorInfo);
                    };

                // obtain the "eservices id"
                var serverUidCallback = new AsyncCallback((ai) =>
                {

                    try
                    {
                        // The callback runs when the server answers, possibly on another thread. A
                        // null response leaves the instance without a uid.
                        cz.valvivex.com.EBooking.EServicesInfo response = this.server.EndGetEServicesInfo(ai);

                        if (response == null)
                        {
                            return;
                        }

                        string serverUid = response.VxInstitutionId;
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|serverUid|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), serverUid, vxInstitutionUid));

                        // With no expected id, any id the server reports is adopted.
                        if (vxInstitutionUid == null || vxInstitutionUid.Equals(serverUid))
                        {
                            setUid(serverUid);
                            this.ReceiveEsBookingConfiguration(serverUid);
                        }
                        else
                            Trace.WriteLineIf(ssIntf.Enabled, String.Format("serverUid do not match"));
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|EXCEPTION-EndGetEServicesInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                        Trace.WriteLine(ex.ToString());
                    }


                });

                // The call is asynchronous, so the constructor returns before the uid is known.
                this.server.BeginGetEServicesInfo(serverUidCallback, null);

                // ONLY ONE TIME -- when dp have a calendarDef -- calendarDef message body is transfered from design into the server to be activated
                var synchronizeEsBookingConfigurationResultObservable =
                Observable.Defer(
                    () =>
                    {
                        // Defer makes this a cold sequence. Each subscription, and so each
                        // definition click, asks the server to generate the calendar definition
                        // again.
                        return
                        Observable.FromAsyncPattern<XmlElement, XmlElement>(this.server.BeginGenerateEservicesCalendarDefinition, this.server.EndGenerateEservicesCalendarDefinition)(null);
                    })
                    .Select(calendarDefinitionE =>
                    {
                        // The XML definition is converted to indented JSON with the root element
                        // omitted, so its child elements become top-level JSON properties.
                        return JsonConvert.SerializeXmlNode(calendarDefinitionE, Newtonsoft.Json.Formatting.Indented, true);
                    })
                    .Select(calendarConfigurationJson =>
                    {
                        return JObjectParser.Parse(calendarConfigurationJson);
                    })
                    .Do(calendarConfigurationJobject =>
                    {
                        // Holidays are generated only when the server version is newer than
                        // 1.0.0.368. A null ServerVersion compares as lower, so it takes the
                        // trace-only branch.
                        if (new Version("1.0.0.368").CompareTo(this.server.ServerVersion) < 0)
                        { // proto novější KO než "1.0.0.368"
                            String vxInstitutionId = calendarConfigurationJobject["vxinstitutionuid"].Value<String>();
                            var hm = new HolidayManagement();
                            hm.GenerateHolidays(vxInstitutionId, this.server, this.cli.DpApi, 2);
                        }
                        else
                        {
                            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|Nepropisuji státní svátky, protože na serveru není potřebná verze serveru.|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), this.uid));
                        } 
                    })
                    .SelectMany(calendarConfigurationJobject =>
                    {
                        // The generated configuration is sent as synchronizeEsBookingConfiguration
                        // and paired with the call result. The subscriber can then read the
                        // "until" value from what was actually sent.
                        return
                        Observable.Defer(
                            () =>
                            {
                                return
                                Observable.FromAsyncPattern<string, JObject, IStateCallCustomfunctionResult>(this.cli.BeginCallEservices, this.cli.EndCallEservices)("synchronizeEsBookingConfiguration", calendarConfigurationJobject);
                            })
                            .Select(asyncResult => Tuple.Create(calendarConfigurationJobject, asyncResult));
                    });

                // Every click runs the whole definition pipeline again, carrying the click's
                // dispatcher info along. An exception reaches FailException and ends this
                // subscription, after which later clicks are no longer processed.
                this.synchronizeCalendarClickSubscription =
                    this.synchronizeCalendarClickSubject
                    .SelectMany(showMessage =>
                    {
                        return
                        synchronizeEsBookingConfigurationResultObservable
                        .Select(tuple => new { tuple.Item1, tuple.Item2, showMessage });
                    })
                    .Subscribe(
                    tuple =>
                    {
                        var calendarConfigurationJobject = tuple.Item1;
                        var asyncResult = tuple.Item2;
                        MessageBoxInfo messageBoxInfo;
                        // Success requires a non-null result, CallResult "0" and no DpError. Only
                        // then is the cloud expiry date taken from the sent configuration.
                        if ((asyncResult != null) && "0" == asyncResult.CallResult && asyncResult.DpError == null)
                        {
                            this.UpdateEsBookingConfigurationUntilDate(calendarConfigurationJobject);
                            messageBoxInfo = new MessageBoxInfo(
                                "Synchronizace kalendáře byla úspěšně provedena.",
                                "Synchronizace kalendáře",
                                true,
                                MessageBoxInfo.Sources.SendCalendarDef);
                        }
                        else
                        {
                            messageBoxInfo = new MessageBoxInfo(
                                "Synchronizace kalendáře selhala.",
                                "Synchronizace kalendáře",
                                false,
                                MessageBoxInfo.Sources.SendCalendarDef);
                        }
                        // The result message is shown synchronously on the dispatcher that came
                        // with the click.
                        tuple.showMessage.Dispatcher.Invoke(tuple.showMessage.MessageBoxInfoAction, messageBoxInfo);
                    },
                    ex =>
                        {
                            valvivex.lib.ValvivexContainer.FailException(ex, "SynchronizeCalendarClick", new StackTrace(true));
                        }
                    );

                var synchronizeEsCalendarResultsObservable =
                Observable.Defer(
                        () =>
                        {
                            // Fetches the pending appointments for the logged-in user, this
                            // machine name and the client id. A new request is made for each
                            // subscription.
                            return
                            Observable.FromAsyncPattern<XmlElement, int, string, string, XmlElement>(this.server.BeginGetEsAppointments, this.server.EndGetEsAppointments)(null, (int)this.parent.LoginInfo.AisUserId, Environment.MachineName, this.parent.LoginInfo.ClientId);
                        })
                        .SelectMany(synchronizeEsCalendarEs =>
                        {
                            // Each synchronizeEsCalendar child element becomes one JSON string. A
                            // reply with no such children gives an empty sequence.
                            var queue = new Queue<string>();

                            // SelectNodes with a bare name matches only direct children of the
                            // returned element.
                            foreach (XmlElement esCalendarElement in synchronizeEsCalendarEs.SelectNodes("synchronizeEsCalendar"))
                            {
                                var esCalendarJson = EservicesSupport.ConvertSynchronizeEsCalendarXml2Json(esCalendarElement);
                                queue.Enqueue(esCalendarJson);
                            }

                            return queue.ToObservable();
                        })
                        .SelectMany(json =>
                        {
                            // One synchronizeEsCalendar call per calendar. SelectMany lets these
                            // calls run concurrently, so results may arrive in any order.
                            return Observable.Defer(
                            () =>
                            {
                                return
                                Observable.FromAsyncPattern<string, JObject, IStateCallCustomfunctionResult>(this.cli.BeginCallEservices, this.cli.EndCallEservices)("synchronizeEsCalendar", JObjectParser.Parse(json));
                            });
                        });

                // Each click waits for all per-calendar results before showing exactly one
                // message. As with the definition pipeline, an exception goes to FailException and
                // ends the subscription.
                this.synchronizeCalendarAppointmentsClickSubscription =
                    this.synchronizeCalendarAppointmentsClickSubject
                    .SelectMany(showMessage =>
                    {
                        return
                        synchronizeEsCalendarResultsObservable.Aggregate(
                            new Queue<IStateCallCustomfunctionResult>(),
                            (synchronizeEsCalendarResults, synchronizeEsCalendarResult) =>
                            {
                                // Aggregate emits the queue only once, after the last call
                                // completes, so the subscriber sees the full set of results in one
                                // batch.
                                synchronizeEsCalendarResults.Enqueue(synchronizeEsCalendarResult);
                                return synchronizeEsCalendarResults;
                            })
                        .Select(customCallResults =>
                        {
                            return new { AsyncResults = customCallResults, ShowMessage = showMessage };
                        });
                    })
                    .Subscribe(
                    synchronizationResult =>
                    {
                        // Any failed result sets the failure message. For example, three calendars
                        // with the second failing give the failure text. With no calendars at all,
                        // the loop never runs and the success text is shown.
                        MessageBoxInfo messageBoxInfo = null;
                        foreach (var asyncResult in synchronizationResult.AsyncResults)
                        {
                            // A result counts as failed when it is null, its CallResult is not
                            // "0", or it carries a DpError.
                            if (asyncResult == null || "0" != asyncResult.CallResult || asyncResult.DpError != null)
                            {
                                messageBoxInfo = new MessageBoxInfo(
                                    "Synchronizace objednávek kalendáře selhala.",
                                    "Synchronizace kalendáře",
                                    false,
                                    MessageBoxInfo.Sources.SychronizeAppointments);
                            }
                        }
                        if (messageBoxInfo == null)
                        {
                            messageBoxInfo = new MessageBoxInfo(
                                "Synchronizace objednávek kalendáře byla úspěšně provedena.",
                                "Synchronizace kalendáře",
                                true,
                                MessageBoxInfo.Sources.SychronizeAppointments);
                        }

                        synchronizationResult.ShowMessage.Dispatcher.Invoke(synchronizationResult.ShowMessage.MessageBoxInfoAction, messageBoxInfo);
                    },
                    ex =>
                        {
                            valvivex.lib.ValvivexContainer.FailException(ex, "SynchronizeCalendarAppointmentsClick", new StackTrace(true));
                        }
                    );


                // when app is deleted then all the functions are too late
                this.synchroOperationsSubscription =
                    this.synchroOperations
                        .Where(synchroOperation => this.uid != null)
                        .Where(operation => !IsServerLifeClient(this.parent.Config))
                        .Do(
                        operation =>
                        {
                            // Runs before the blacklist filter, so operations that are about to be
                            // dropped as already blacklisted are still traced.
                            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|synchroOperations.CallEservices|{1}|{2}|{3}|{4}",
                                ssIntf.DisplayName, DateTime.Now.ToString("o"),
                                operation.EsOperationName,
                                this.parent.Cache.IsClientAssistCommandBlacklisted(operation.BlacklistValue),
                                operation.GenerateInputParameter(this.uid)));
                        })
                        .Where(operation => !this.parent.Cache.IsClientAssistCommandBlacklisted(operation.BlacklistValue))
                        .SelectMany(operation =>
                        {
                            // GenerateInputParameter is called again for the real request, using
                            // the current uid. The call result is paired with its operation so the
                            // subscriber can commit the matching server change.
                            return Observable.Defer(
                                () =>
                                {
                                    return
                                        Observable.FromAsyncPattern<string, JObject, IStateCallCustomfunctionResult>(this.cli.BeginCallEservices, this.cli.EndCallEservices)(operation.EsOperationName, operation.GenerateInputParameter(this.uid));
                                })
                                .Select(stateCallCustomfunctionResult => { return new { SynchronizationOperation = operation, StateCallCustomfunctionResult = stateCallCustomfunctionResult }; });
                        })
                        .Subscribe(
                            oprationAndAsyncResult =>
                            {
                                // Failed calls are ignored here and their blacklist value is not
                                // recorded, so a later operation with the same value is still
                                // sent.
                                if (oprationAndAsyncResult.StateCallCustomfunctionResult != null && "0" == oprationAndAsyncResult.StateCallCustomfunctionResult.CallResult && oprationAndAsyncResult.StateCallCustomfunctionResult.DpError == null)
                                {
                                    // After a success the blacklist value is cached, so the filter
                                    // above drops any further operation carrying the same value.
                                    this.parent.Cache.BlacklistClientAssistCommand(oprationAndAsyncResult.SynchronizationOperation.BlacklistValue);
                                    if (oprationAndAsyncResult.SynchronizationOperation is SynchroCreateParam)
                                    {
                                        // Only create operations read data back. The eservices
                                        // response is applied to the operation before its element
                                        // is committed on the server.
                                        SynchroCreateParam synchroParam = (SynchroCreateParam)oprationAndAsyncResult.SynchronizationOperation;
                                        var dpResponse = oprationAndAsyncResult.StateCallCustomfunctionResult.ReturnParamJson;
                                        // Without a returned JSON, nothing is applied and nothing
                                        // is committed on the server for this create.
                                        if (dpResponse != null)
                                        {
                                            Trace.WriteIf(ssIntf.Enabled, String.Format("synchroParam.ApplyResult|{0}", dpResponse));
                                            synchroParam.ApplyResult(dpResponse);
                                            try
                                            {
                                                // A failed commit is traced and reported through
                                                // FailException. It is caught here so the
                                                // synchronisation subscription stays alive for later
                                                // operations.
                                                this.server.CommitCreateEsAppointments(synchroParam.Element);
                                            }
                                            catch (Exception ex)
                                            {
                                                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|Selhalo CommitCreateEsAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.Message));
                                                valvivex.lib.ValvivexContainer.FailException(ex);
                                            }
                                        }
                                    }
                                    else if (oprationAndAsyncResult.SynchronizationOperation is SynchroDeleteParam)
                                    {
                                        // Delete commits send the operation's element with no data
                                        // from the response.
                                        SynchroDeleteParam synchroParam = (SynchroDeleteParam)oprationAndAsyncResult.SynchronizationOperation;
                                        try
                                        {
                                            this.server.CommitDeleteEsAppointments(synchroParam.Element);
                                        }
                                        catch (Exception ex)
                                        {
                                            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|Selhalo CommitDeleteEsAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.Message));
                                            valvivex.lib.ValvivexContainer.FailException(ex);
                                        }

                                    }
                                    else if (oprationAndAsyncResult.SynchronizationOperation is SynchroUpdateParam)
                                    {
                                        // Update commits likewise send only the element. Any other
                                        // operation type gets only the blacklist entry.
                                        SynchroUpdateParam synchroParam = (SynchroUpdateParam)oprationAndAsyncResult.SynchronizationOperation;
                                        try
                                        {
                                            this.server.CommitUpdateEsAppointment(synchroParam.Element);
                                        }
                                        catch (Exception ex)
                                        {
                                            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|Selhalo CommitUpdateEsAppointment|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.Message));
                                            valvivex.lib.ValvivexContainer.FailException(ex);
                                        }
                                    }
                                }
                            }
                        );

            }


            /// <summary>
            /// Public so the UI can subscribe directly. FocusSelectedAppointment is the only place
            /// in this class that pushes into it.
            /// </summary>
            readonly public Subject<AppointmentRequest> FocusAppoinment = new Subject<AppointmentRequest>();
            
            /// <summary>
            /// Created in the constructor from the given DpApi and disposed in Dispose. All
            /// eservices calls and vita-X connection checks go through it.
            /// </summary>
            private EServicesCli cli;
            /// <summary>
            /// Holds the configuration polling started once the uid is known. It stays null if the
            /// server reports no matching institution.
            /// </summary>
            private IDisposable isEsBookingConfOldSubscription;
            private IEservicesModelCoreParent parent;
            private IDisposable synchronizeCalendarAppointmentsClickSubscription;
            /// <summary>
            /// Fed by SynchronizeCalendarAppointmentsClick and consumed by the appointment pipeline
            /// set up in the constructor.
            /// </summary>
            private System.Reactive.Subjects.ISubject<DispatchedMessageBoxInfo> synchronizeCalendarAppointmentsClickSubject = new System.Reactive.Subjects.Subject<DispatchedMessageBoxInfo>();
            private IDisposable synchronizeCalendarClickSubscription = null;
            /// <summary>
            /// Fed by SynchronizeCalendarClick only after the active-calendar check passes.
            /// </summary>
            private ISubject<DispatchedMessageBoxInfo> synchronizeCalendarClickSubject = new Subject<DispatchedMessageBoxInfo>();
            /// <summary>
            /// Input of the create, update and delete pipeline. Nothing reaches eservices until uid
            /// is set.
            /// </summary>
            private Subject<ISynchroParam> synchroOperations = new Subject<ISynchroParam>();
            private IDisposable synchroOperationsSubscription;
            /// <summary>
            /// Set once from the server callback, and only when the reported id matches the
            /// expected one or none was expected.
            /// </summary>
            private string uid;
            /// <summary>
            /// Cloud expiry date of the calendar definition, backing UntilDateInCloud. Only
            /// UpdateEsBookingConfigurationUntilDate assigns it.
            /// </summary>
            private DateTime? untilDateInCloud = null;
            private string esButtonTooltip;
        }
    }
}
