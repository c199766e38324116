/*
 * Forwards a 32-bit, COM-visible booking facade to a separately registered COM class found by the
 * ProgID "EBooking.ComStarter64", using late-bound Type.InvokeMember calls. Every public
 * ComStarter member routes through InvokeRemoteEbooking, which reaches the remote object through
 * the lazy comStarter getter. That getter creates the instance on first use and replays cached
 * state: the initialize XML, the three observable registrations, the login and the service data.
 * When a call fails with one particular HRESULT, the reference and registration flags are dropped
 * and the call is retried once on a new instance. ComObservableXmlElementWrap lets the remote side
 * push XML strings that local subscribers receive as parsed XmlElement values.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;
using EBooking32;

namespace EBooking {
    /// <summary>
    /// A COM-visible IObservable that turns XML strings passed to OnNextXml into XmlElement
    /// notifications for its subscribers. ComStarter creates one per GetG2FuncObserver call and
    /// hands it to the remote object.
    /// </summary>
    [ComVisible(true)]
    [Guid("0F153A18-72AC-4257-89CF-9FF78AA9D10A")]
    public class ComObservableXmlElementWrap : IObservable<XmlElement> {
        /// <summary>
        /// The switch name is the lowercased type name, and its default value "1" leaves tracing on
        /// unless configuration overrides it.
        /// </summary>
        private static readonly BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComObservableXmlElementWrap).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ComObservableXmlElementWrap), "1");
        /// <summary>
        /// Both pushing and subscribing go through this one subject, so an observer only receives
        /// elements pushed after it subscribed; nothing is replayed.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<XmlElement> inner = new System.Reactive.Subjects.Subject<XmlElement>();
        /// <summary>
        /// Stays null when the parameterless constructor is used, and then ToString returns null
        /// and GetHashCode falls back to the base hash.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Gives COM clients a parameterless way to create the object; only the trace lines run,
        /// and name stays unset.
        /// </summary>
        public ComObservableXmlElementWrap() {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+cgmclientlib.ComObservableXmlElementWrap|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), this.inner));
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-cgmclientlib.ComObservableXmlElementWrap|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        public ComObservableXmlElementWrap(string name) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+cgmclientlib.ComObservableXmlElementWrap|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), this.inner, name));
            this.name = name;
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-cgmclientlib.ComObservableXmlElementWrap|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Two instances with the same non-null name hash alike, for example both wraps named
        /// "GetG2FuncObserver".
        /// </summary>
        public override int GetHashCode() => this.name != null ? this.name.GetHashCode() : base.GetHashCode();

        /// <summary>
        /// Parses the whole string and pushes its root element, so "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;"
        /// delivers the &lt;a&gt; element. An empty or malformed string makes LoadXml throw
        /// XmlException before anything is pushed, and the closing trace line is then skipped.
        /// </summary>
        public void OnNextXml(string xml) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+ComObservableStringWrap.OnNext|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), this.name, xml));
            // With no resolver, the parser does not fetch external DTDs or entities referenced by
            // the incoming XML.
            XmlDocument xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(xml);
            // The subject calls each subscriber's OnNext on the calling thread before this method
            // returns.
            this.inner.OnNext(xmlDocument.DocumentElement);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-ComObservableStringWrap.OnNext|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), this.name, xml));
        }

        /// <summary>
        /// The returned disposable comes from the subject, and disposing it detaches that observer.
        /// </summary>
        public IDisposable Subscribe(IObserver<XmlElement> observer) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+cgmclientlib.ComObservableXmlElementWrap.Subscribe|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), this.name, observer));
            IDisposable disposable = this.inner.Subscribe(observer);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-cgmclientlib.ComObservableXmlElementWrap.Subscribe|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), this.name, disposable));
            return disposable;
        }

        public override string ToString() => this.name;
    }

    /// <summary>
    /// A COM-visible proxy whose members forward by name to the remote object. It keeps enough
    /// local state to rebuild a fresh remote instance after a reset.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("123899F0-48B1-4F85-BFDF-4D19F338FE59")]
    public class ComStarter {
        /// <summary>
        /// Two switches: "comstarter32" gates call tracing, and "comstarter32Data" gates logging of
        /// DpJson payloads; both default to enabled.
        /// </summary>
        private static readonly BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComStarter).Name.ToLowerInvariant() + "32", "Protokoluje rozhranni " + typeof(ComStarter), "1");
        private static readonly BooleanSwitch ssIntfData = new BooleanSwitch(typeof(ComStarter).Name.ToLowerInvariant() + "32Data", "Protokoluje rozhranni " + typeof(ComStarter) + " Data", "1");

        /// <summary>
        /// Resolved once in the constructor and used for both creating the instance and every
        /// InvokeMember call.
        /// </summary>
        private readonly Type comStarterType;
        /// <summary>
        /// The three observable wraps live as long as this object. The same instances are returned
        /// by the Get methods and registered again with each new remote instance.
        /// </summary>
        private readonly ComObservableStringWrap g2CreatePatientObs = new ComObservableStringWrap("GetG2CreatePatientObs");
        private readonly ComObservableStringWrap g2OpenPatientObs = new ComObservableStringWrap("GetG2OpenPatientObs");
        private readonly ComObservableStringWrap g2OpenPatientPersonalDataObs =
            new ComObservableStringWrap("GetG2OpenPatientPersonalDataObs");

        /// <summary>
        /// Cached only after the matching remote call succeeds, so the lazy getter replays it on a
        /// newly created instance.
        /// </summary>
        private string alcatrazServiceData;
        /// <summary>
        /// The getter returns this cached value and does not read it back from the remote object.
        /// </summary>
        private object comDpHandle;
        private string initializeDocXml;
        /// <summary>
        /// Each flag is true once its observable has been registered with the current remote
        /// instance; ResetRemoteEbooking clears all three flags so the getter registers them again.
        /// </summary>
        private bool isGetG2CreatePatientObsCom;
        private bool isGetG2OpenPatientObsCom;
        private bool isGetG2OpenPatientPersonalDataObsCom;
        private string userId;
        /// <summary>
        /// Null until the first remote call, and again after Close or ResetRemoteEbooking; the next
        /// access then creates a new instance.
        /// </summary>
        private object _comStarter;

        /// <summary>
        /// Only resolves the type here; no remote instance exists until the first forwarded call. A
        /// resolution exception is reported through Trace.Fail and then rethrown.
        /// </summary>
        public ComStarter() {
            try {
                this.comStarterType = Type.GetTypeFromProgID("EBooking.ComStarter64");
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
        }

        public Guid AisDbId {
            set { }
        }

        public string ClientVer => "100.0.0";

        /// <summary>
        /// The setter stores the value before forwarding it, so the cached value remains even if
        /// the remote call throws.
        /// </summary>
        public object ComDpHandle {
            get {
                object comDpHandle = this.comDpHandle;
                Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|ComStarter.getComDpHandle|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), comDpHandle));
                return comDpHandle;
            }
            set {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|ComStarter.setComDpHandle|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), value));
                this.comDpHandle = value;
                InvokeRemoteEbooking("ComDpHandle", BindingFlags.SetProperty, null, new object[] {value});
            }
        }

        /// <summary>
        /// Not cached locally. Each read asks the remote object, and may first create it, so after
        /// a reset the value is whatever the new instance holds.
        /// </summary>
        public object ComMsmHandle {
            get {
                object ret;
                try {
                    ret = InvokeRemoteEbooking("ComMsmHandle", BindingFlags.GetProperty, null, new object[0]);
                } catch (Exception ex) {
                    Trace.Fail(ex.ToString());
                    throw;
                }
                Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|ComStarter.getComMsmHandle|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), ret));
                return ret;
            }
            set {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|ComStarter.setComMsmHandle|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), value));
                InvokeRemoteEbooking("ComMsmHandle", BindingFlags.SetProperty, null, new object[] {value});
            }
        }

        public string G2ExtendedInfo {
            // A non-string remote result comes back as null because of the as cast.
            get => InvokeRemoteEbooking("G2ExtendedInfo", BindingFlags.GetProperty, null, new object[0]) as string;
            set => InvokeRemoteEbooking("G2ExtendedInfo", BindingFlags.SetProperty, null, new object[] {value});
        }

        /// <summary>
        /// Lazily creates the remote instance and replays state in a fixed order: initialize XML
        /// first, then observable registrations, login and service data. _comStarter is assigned
        /// before the replay calls, so their nested InvokeRemoteEbooking calls reuse this instance
        /// instead of re-entering creation.
        /// </summary>
        private object comStarter {
            get {
                if (this._comStarter == null) {
                    this._comStarter = Activator.CreateInstance(this.comStarterType);
                    if (this.initializeDocXml != null) {
                        this.InvokeRemoteEbooking("InitializeCom", BindingFlags.InvokeMethod, null, new object[] {this.initializeDocXml});
                    }
                    // On a fresh instance after a reset these flags are false, so every observable
                    // is registered again. A flag that is already true skips its registration.
                    if (this.isGetG2CreatePatientObsCom == false) {
                        this.InvokeRemoteEbookingGetG2CreatePatientObsCom(BindingFlags.InvokeMethod, null, new object[] {this.g2CreatePatientObs});
                    }
                    if (this.isGetG2OpenPatientObsCom == false) {
                        this.InvokeRemoteEbookingGetG2OpenPatientObsCom(BindingFlags.InvokeMethod, null, new object[] {this.g2OpenPatientObs});
                    }
                    if (this.isGetG2OpenPatientPersonalDataObsCom == false) {
                        this.InvokeRemoteEbookingGetG2OpenPatientPersonalDataObsCom(BindingFlags.InvokeMethod, null,
                            new object[] {this.g2OpenPatientPersonalDataObs});
                    }
                    // A blank or whitespace user id is not replayed.
                    if (!string.IsNullOrWhiteSpace(this.userId)) {
                        this.InvokeRemoteEbooking("Login", BindingFlags.InvokeMethod, null, new object[] {this.userId});
                    }
                    // Replays through the public setter, which forwards the call and stores the
                    // same value again.
                    if (!string.IsNullOrWhiteSpace(this.alcatrazServiceData)) {
                        this.SetAlcatrazServiceData(this.alcatrazServiceData);
                    }
                }
                return this._comStarter;
            }
        }


        /// <summary>
        /// Forwards with no arguments; like every forwarded call, it creates the remote instance if
        /// none exists.
        /// </summary>
        public void Activate() {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+Activate|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            this.InvokeRemoteEbooking("Activate", BindingFlags.InvokeMethod, null, new object[] {});
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-Activate|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The optional user argument is passed on unchanged, whatever the COM caller supplied or
        /// omitted.
        /// </summary>
        public void CancelAppointment(string appointmentIdString, [Optional] object user) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.CancelAppointment|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), user, appointmentIdString));
            this.InvokeRemoteEbooking("CancelAppointment", BindingFlags.InvokeMethod, null,
                new object[] {appointmentIdString, user});
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-EBooking.ComStarter.CancelAppointment|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Forwards Close, disposes the three observable wraps and clears the cached state. Any
        /// exception is traced and swallowed, so Close never throws to its caller.
        /// </summary>
        public void Close() {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.Close|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            try {
                // If this remote call throws, the clearing steps below are skipped and the cached
                // fields keep their values. For the retryable HRESULT, InvokeRemoteEbooking
                // returns null without retrying Close, and clearing proceeds.
                this.InvokeRemoteEbooking("Close", BindingFlags.InvokeMethod, null, new object[] { });
                this.g2CreatePatientObs.Dispose();
                this.g2OpenPatientObs.Dispose();
                this.g2OpenPatientPersonalDataObs.Dispose();
                this.alcatrazServiceData = null;
                this.comDpHandle = null;
                this.initializeDocXml = null;
                this.userId = null;
                // Dropping the reference means the next forwarded call creates a new remote
                // instance.
                this._comStarter = null;
            } catch (Exception ex) {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.-Close.EX|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), ex.ToString()));
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|+EBooking.ComStarter.-Close|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Fixes the dispatch id at 999 for late-bound COM callers that bind by DISPID.
        /// </summary>
        [DispId(999)]
        public void DpJson(string json) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.DpJson|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            // The JSON payload is written only when the separate data switch is enabled.
            Trace.WriteLineIf(ssIntfData.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.DpJson.Json|{1}|{2}", ssIntfData.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), json));
            this.InvokeRemoteEbooking("DpJson", BindingFlags.InvokeMethod, null, new object[] { json });
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-EBooking.ComStarter.DpJson|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Returns the same wrap on every call. It registers the wrap with the remote object only
        /// if an instance already exists and the wrap is not yet registered.
        /// </summary>
        public object GetG2CreatePatientObs() {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+GetG2CreatePatientDataRequestObserver|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            try {
                // Checking the field rather than the property avoids creating the remote instance
                // just to register. If no instance exists yet, the lazy getter registers the wrap
                // later.
                if (this.isGetG2CreatePatientObsCom == false && this._comStarter != null) {
                    this.InvokeRemoteEbookingGetG2CreatePatientObsCom(BindingFlags.InvokeMethod, null, new object[] { this.g2CreatePatientObs });
                }
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-GetG2CreatePatientDataRequestObserver|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            return this.g2CreatePatientObs;
        }

        /// <summary>
        /// Creates a new wrap on every call and passes it to the remote object with the function
        /// name and its definition stream. The wrap is not stored, so a re-created remote instance
        /// does not receive it again.
        /// </summary>
        public object GetG2FuncObserver(string func, IStream funcDef) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+GetG2FuncObserver|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), func));
            ComObservableXmlElementWrap ret;
            try {
                ret = new ComObservableXmlElementWrap("GetG2FuncObserver");
                this.InvokeRemoteEbooking("GetG2FuncObserverCom", BindingFlags.InvokeMethod, null, new object[] { func, funcDef, ret });
            }
            catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-GetG2FuncObserver|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            return ret;
        }

        /// <summary>
        /// Same pattern as GetG2CreatePatientObs: the wrap is registered only when an instance
        /// exists and the flag is false.
        /// </summary>
        public object GetG2OpenPatientObs() {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+GetG2OpenPatientDataRequestObserver|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            try {
                if (this.isGetG2OpenPatientObsCom == false && this._comStarter != null) {
                    this.InvokeRemoteEbookingGetG2OpenPatientObsCom(BindingFlags.InvokeMethod, null, new object[] { this.g2OpenPatientObs });
                }
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-GetG2OpenPatientDataRequestObserver|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            return this.g2OpenPatientObs;
        }

        /// <summary>
        /// Same pattern as the other two observable getters, for the personal-data wrap.
        /// </summary>
        public object GetG2OpenPatientPersonalDataObs() {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+GetG2OpenPatientPersonalDataRequestObserver|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            try {
                if (this.isGetG2OpenPatientPersonalDataObsCom == false && this._comStarter != null) {
                    this.InvokeRemoteEbookingGetG2OpenPatientPersonalDataObsCom(
                        BindingFlags.InvokeMethod, null, new object[] {this.g2OpenPatientPersonalDataObs});
                }
            }
            catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-GetG2OpenPatientPersonalDataRequestObserver|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            return this.g2OpenPatientPersonalDataObs;
        }

        /// <summary>
        /// Forwards the id and the COM stream unchanged. Unlike most methods here, it has no catch
        /// block, so failures propagate without a Trace.Fail report.
        /// </summary>
        public void GetPatientToCreate(string appId, IStream newPatientStream) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.GetPatientToCreate|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            this.InvokeRemoteEbooking("GetPatientToCreate", BindingFlags.InvokeMethod, null,
                new object[] {appId, newPatientStream});
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|-EBooking.ComStarter.GetPatientToCreate|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Forwards the database id and data stream; failures are reported through Trace.Fail and
        /// then rethrown.
        /// </summary>
        public void ImportDataFromAIS(string dbId, IStream g2Data) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.ImportDataFromAIS|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
            try {
                this.InvokeRemoteEbooking("ImportDataFromAIS", BindingFlags.InvokeMethod, null, new object[] { dbId, g2Data });
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-EBooking.ComStarter.ImportDataFromAIS|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Forwards both strings unchanged; failures are reported and rethrown.
        /// </summary>
        public void Init(string appType, string netType) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|+EBooking.ComStarter.Init|{1}|{2}|{3}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture), appType, netType));
            try {
                this.InvokeRemoteEbooking("Init", BindingFlags.InvokeMethod, null, new object[] { appType, netType });
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-EBooking.ComStarter.Init|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Adds process details to the caller's element, sends its XML to the remote object and
        /// caches it for replay.
        /// </summary>
        public void Initialize(XmlElement initializeDoc) {
            // The argument is dereferenced here, before the try block, even when tracing is off. A
            // null element therefore throws NullReferenceException without a Trace.Fail report.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+EBooking.ComStarter.Initialize|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), initializeDoc.OuterXml));
            try {
                // The handle and id belong to this process and are written as decimal strings. For
                // example, handle 0x1A2B becomes "6699", and a process without a main window gives
                // "0".
                var processMainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                var processId = Process.GetCurrentProcess().Id;
                var parentProcess = initializeDoc.OwnerDocument.CreateElement("parentProcess");
                parentProcess.SetAttribute("MainWindowHandle",
                    Convert.ToString(processMainWindowHandle));
                parentProcess.SetAttribute("Id", Convert.ToString(processId));
                // AppendChild modifies the caller's element itself, so the added child is visible
                // to the caller afterwards.
                initializeDoc.AppendChild(parentProcess);
                this.InvokeRemoteEbooking("InitializeCom", BindingFlags.InvokeMethod, null, new object[] {initializeDoc.OuterXml});
                // Stored only after the remote call succeeds, and it includes the parentProcess
                // child. A failed initialization is therefore never replayed.
                this.initializeDocXml = initializeDoc.OuterXml;
            }
            catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-EBooking.ComStarter.Initialize|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The user id is cached only after a successful remote Login, for replay on a new
        /// instance.
        /// </summary>
        public void Login(string userId) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|+Login|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), userId));
            try {
                this.InvokeRemoteEbooking("Login", BindingFlags.InvokeMethod, null, new object[] { userId });
                this.userId = userId;
            }
            catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-Login|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Forwards all eight arguments in order, with the optional strings passed as null when
        /// omitted. It then brings the remote process's main window to the foreground.
        /// </summary>
        public void Open(int userId, int g2CalenId, bool isWorkUnit, int pacId, string activity,
            string datetime = null, string appointmentId = null, string calendarId = null) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|+EBooking.ComStarter.Open|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture), userId, g2CalenId, isWorkUnit, pacId,
                activity, datetime, appointmentId, calendarId));
            try {
                this.InvokeRemoteEbooking("Open", BindingFlags.InvokeMethod, null,
                    new object[] {
                        userId, g2CalenId, isWorkUnit, pacId, activity, datetime, appointmentId, calendarId
                    });

                // The remote property is read as a string and parsed as Int64, so "132456" becomes
                // an IntPtr of 132456. A non-string result becomes null, Parse throws, and the
                // exception is reported and rethrown after Open has already run remotely.
                var processMainWindowHandle = this.InvokeRemoteEbooking("ProcessMainWindowHandle", BindingFlags.GetProperty, null, new object[] { }) as string;
                Trace.WriteLineIf(ssIntf.Enabled, $"processMainWindowHandle:{processMainWindowHandle}");
                SetForegroundWindow(new IntPtr(Int64.Parse(processMainWindowHandle)));
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|-EBooking.ComStarter.Open|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The service object is forwarded but not cached, so a re-created remote instance does not
        /// receive it. Its trace lines are written regardless of the switch.
        /// </summary>
        [ComVisible(true)]
        public void SetAlcatrazService(object alcatrazService) {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0}]|{1}|+SetAlcatrazService|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), alcatrazService));
            try {
                this.InvokeRemoteEbooking("SetAlcatrazService", BindingFlags.InvokeMethod, null, new object[] { alcatrazService });
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0}]|{1}|-SetAlcatrazService", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Cached only after the remote call succeeds; the lazy getter replays it when the value is
        /// not blank.
        /// </summary>
        public void SetAlcatrazServiceData(string alcatrazServiceData) {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0}]|{1}|+SetAlcatrazServiceData|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), alcatrazServiceData));
            try {
                this.InvokeRemoteEbooking("SetAlcatrazServiceData", BindingFlags.InvokeMethod, null, new object[] { alcatrazServiceData });
                this.alcatrazServiceData = alcatrazServiceData;
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0}]|{1}|-SetAlcatrazServiceData", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Forwards both ids unchanged; its trace lines ignore the switch.
        /// </summary>
        public void SetPacToApp(string appId, string pacId) {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0}]|{1}|+SetPacToApp|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), appId, pacId));
            try {
                this.InvokeRemoteEbooking("SetPacToApp", BindingFlags.InvokeMethod, null, new object[] { appId, pacId });
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0}]|{1}|-SetPacToApp|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), appId, pacId));
        }

        /// <summary>
        /// Forwards the queue id; failures are reported and rethrown.
        /// </summary>
        public void WaitListTodayClose(string frontaId) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|+EBooking.ComStarter.WaitListTodayClose|{1}|{2}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture), frontaId));
            try {
                this.InvokeRemoteEbooking("WaitListTodayClose", BindingFlags.InvokeMethod, null,
                    new object[] { frontaId });
            } catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|-EBooking.ComStarter.WaitListTodayClose|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Passes the result stream and the timeout unchanged; any waiting up to timeoutMs happens
        /// in the remote call.
        /// </summary>
        public void WaitListTodayFetch(string frontaId, IStream resultStream, int timeoutMs) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|+EBooking.ComStarter.WaitListTodayFetch|{1}|{2}|{3}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture), frontaId, timeoutMs));
            try {
                this.InvokeRemoteEbooking("WaitListTodayFetch", BindingFlags.InvokeMethod, null, new object[] { frontaId, resultStream, timeoutMs });
            }
            catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|-EBooking.ComStarter.WaitListTodayFetch|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Forwards the three arguments in order; failures are reported and rethrown.
        /// </summary>
        public void WaitListTodayOpen(string frontaId, int zamid, int period) {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|+EBooking.ComStarter.WaitListTodayOpen|{1}|{2}|{3}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture), frontaId, zamid, period));
            try {
                this.InvokeRemoteEbooking("WaitListTodayOpen", BindingFlags.InvokeMethod, null, new object[] { frontaId, zamid, period });
            }
            catch (Exception ex) {
                Trace.Fail(ex.ToString());
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture,
                "[{0}]|-EBooking.ComStarter.WaitListTodayOpen|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The single path to the remote object. Reading this.comStarter creates and replays the
        /// instance when needed. Non-COM exceptions pass through unchanged.
        /// </summary>
        private object InvokeRemoteEbooking(string name, BindingFlags invokeAttr, Binder binder, object[] args) {
            object ret = null;
            try {
                ret = comStarterType.InvokeMember(name, invokeAttr, binder, this.comStarter, args);
            } catch (COMException ex) {
                // Only this one HRESULT is handled; any other COMException is rethrown.
                if (!Equals(-2147023174, ex.HResult)) {
                    throw ex;
                }

                // For Close, the reset and retry are skipped and null is returned, so closing a
                // lost instance does not create a new one just to close it.
                if (!"Close".Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    ResetRemoteEbooking();

                    // Retries exactly once. After the reset, the getter builds a new instance and
                    // replays state before the retry runs, and a failure of the retry propagates
                    // to the caller.
                    ret = comStarterType.InvokeMember(name, invokeAttr, binder, this.comStarter, args);
                }
            }
            return ret;
        }

        /// <summary>
        /// The flag is set only when registration returns normally, so a failed registration is
        /// attempted again on the next lazy creation or Get call.
        /// </summary>
        private void InvokeRemoteEbookingGetG2CreatePatientObsCom(BindingFlags invokeAttr, Binder binder, object[] args) {
            this.InvokeRemoteEbooking("GetG2CreatePatientObsCom", invokeAttr, binder, args);
            this.isGetG2CreatePatientObsCom = true;
        }

        private void InvokeRemoteEbookingGetG2OpenPatientObsCom(BindingFlags invokeAttr, Binder binder, object[] args) {
            this.InvokeRemoteEbooking("GetG2OpenPatientObsCom", invokeAttr, binder, args);
            this.isGetG2OpenPatientObsCom = true;
        }

        private void InvokeRemoteEbookingGetG2OpenPatientPersonalDataObsCom(BindingFlags invokeAttr, Binder binder, object[] args) {
            this.InvokeRemoteEbooking("GetG2OpenPatientPersonalDataObsCom", invokeAttr, binder, args);
            this.isGetG2OpenPatientPersonalDataObsCom = true;
        }

        /// <summary>
        /// Drops the instance reference and all three registration flags, so the next access to
        /// comStarter builds a new instance and registers the observables on it. Cached strings and
        /// handles are kept for replay.
        /// </summary>
        private void ResetRemoteEbooking() {
            this._comStarter = null;
            isGetG2CreatePatientObsCom = false;
            isGetG2OpenPatientObsCom = false;
            isGetG2OpenPatientPersonalDataObsCom = false;
        }

        /// <summary>
        /// Win32 user32 import used by Open to raise the window whose handle the remote object
        /// reports.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
