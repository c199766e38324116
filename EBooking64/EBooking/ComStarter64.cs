/*
 * Exposes a COM-visible starter that sets up tracing, the working directory and a WPF Application,
 * then loads the EBooking assembly by name and creates its EBooking.ComStarter as the inner object
 * that most calls are forwarded to. UI calls are marshaled synchronously onto the Application's
 * dispatcher thread. The observer methods subscribe to the inner object's Rx streams, move each
 * value to a dedicated event-loop thread and pass it to the COM observer by late-bound invocation.
 * InitializeCom has to run first: it stores the init data that the server, database and Alcatraz
 * members read, records the host window handle and starts a watchdog. Close runs when called
 * directly or when the watchdog finds the parent process gone; it disposes the subscriptions,
 * shuts everything down and ends the process.
 */
using valvivex.lib;
using valvivex.lib.evrovio;
using valvivex.lib.service;
using cgmclientlib.Alcatraz;
using cgmclientlib.Alcatraz.evrovio;
using VALVIVEX.Tools.evrovio;
using EBooking64;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Reactive.Linq;

namespace EBooking
{
    /// <summary>
    /// The fixed Guid is the class id that COM clients create this object by. AutoDual publishes a
    /// class interface whose layout follows the public members, so adding, removing or reordering
    /// them changes what early-bound clients see.
    /// </summary>
    [
        Guid("4A273768-9081-4283-81BA-D68C081AC019"),
            ClassInterface(ClassInterfaceType.AutoDual),
            ComVisible(true)
    ]
    public class ComStarter64 : ILoginInfoGlobal, IGlobalApplicationConfiguration
    {
        #region Inicializace

        /// <summary>
        /// Holds every Rx subscription made by the Get*Com observer methods. Close disposes and
        /// clears them before it shuts down the inner object, so no value is pushed to an observer
        /// during teardown.
        /// </summary>
        private readonly LinkedList<IDisposable> subscriptions = new LinkedList<IDisposable>();
        /// <summary>
        /// Every trace line in this class is gated on this switch. It is named after the lowercased
        /// type name and has a default of "1", so it is enabled unless configuration sets it
        /// otherwise.
        /// </summary>
        static private BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComStarter64).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(ComStarter64).ToString()}", "1");

        /// <summary>
        /// Application instance, be carefull where, when and how this instance is accessed!
        /// </summary>
        readonly Application application;
        /// <summary>
        /// Instance of EBooking.ComStarter created by reflection in the constructor. It stays null
        /// when the assembly or the type cannot be found.
        /// </summary>
        readonly IEBookingComStarter inner;

        /// <summary>
        /// The order of steps matters. Tracing is set up first so that later steps are logged. The
        /// working directory is switched to the registered application folder before the EBooking
        /// assembly is loaded. The Application object exists before the inner object is created,
        /// because later calls are marshaled through its dispatcher.
        /// </summary>
        public ComStarter64()
        {
            try
            {
                string applicationPath;
                ApartmentState apartmentState;
                bool resSetApartmentState;
                Assembly starterAssembly;
                Type starterType;

                // File tracing is switched on only when this directory exists, so a machine
                // without it gets no log file.
                if (Directory.Exists(@"c:\a"))
                {
                    TraceListener traceListener = CreateRollingListener(@"c:\a", @"ebooking");
                    // A null result means the rolling listener could not be built through
                    // reflection, so a plain single-file listener in the same directory is used
                    // instead.
                    if (traceListener == null)
                    {
                        traceListener = new TextWriterTraceListener(Path.Combine(@"c:\a", "ebooking.log"), "ebookingListener");
                    }
                    Trace.Listeners.Add(traceListener);
                }

                applicationPath = ResolveApplicationPath();
                // When the registry value is missing, the current directory is left unchanged and
                // no assembly cleanup happens.
                if (applicationPath != null)
                {
                    Environment.CurrentDirectory = applicationPath;
                    DeletePlatformIndependentAssemblies(applicationPath);
                }

                apartmentState = Thread.CurrentThread.GetApartmentState();
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|apartmentState: {apartmentState}");
                // The result is only logged. Construction continues whether or not the thread
                // could be made STA.
                resSetApartmentState = Thread.CurrentThread.TrySetApartmentState(ApartmentState.STA);
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|resSetApartmentState: {resSetApartmentState}");

                try
                {
                    // WPF allows only one Application per AppDomain. A second construction throws
                    // InvalidOperationException, which the catch handles by reusing
                    // Application.Current.
                    application = new Application();
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|created application: {application}");
                    // With explicit shutdown, closing EBooking windows does not end the
                    // Application. Only the Shutdown call in Close ends it.
                    application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                }
                catch (InvalidOperationException ex)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, ex.ToString());
                    application = Application.Current;
                }

                // The assembly is loaded by its simple name, with no version. Both the assembly
                // and the type lookup can return null, and in that case inner is never assigned.
                starterAssembly = Assembly.LoadWithPartialName("EBooking");
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|loaded assembly: {starterAssembly}");
                if (starterAssembly != null)
                {
                    starterType = starterAssembly.GetType("EBooking.ComStarter");
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|loaded type: {starterType}");
                    if (starterType != null)
                    {
                        // The cast requires the loaded type to implement IEBookingComStarter,
                        // otherwise InvalidCastException reaches the outer catch.
                        inner = (IEBookingComStarter)Activator.CreateInstance(starterType);
                        Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|created instance: {inner}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Trace.Fail reports the error through the trace listeners, and the rethrow then
                // makes the COM object creation fail for the caller.
                Trace.Fail(ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Deletes the root copy of the graphics DLL only when the X86 and X64 subfolders each hold
        /// their own copy too. If any of the three files is missing, nothing is touched. A failed
        /// delete is only logged and does not stop startup.
        /// </summary>
        static private void DeletePlatformIndependentAssemblies(string applicationPath)
        {
            string x86Asm = Path.Combine(applicationPath, "X86", "O2S.Graphics.Quadrifoglio.dll");
            string x64Asm = Path.Combine(applicationPath, "X64", "O2S.Graphics.Quadrifoglio.dll");
            string probAsm = Path.Combine(applicationPath, "O2S.Graphics.Quadrifoglio.dll");
            if (File.Exists(x86Asm) && File.Exists(x64Asm) && File.Exists(probAsm))
            {
                try
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.Enabled}]|delete platform independent assembly: {probAsm}");
                    File.Delete(probAsm);
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.Enabled}]|deleted platform independent assembly: {probAsm}");
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.Enabled}]|delete platform independent assembly failed: {ex.ToString()}");
                }
            }
        }

        // Extracted from QSmartChart
        static private TraceListener CreateRollingListener(string dir, string fn)
        {
            // Builds a Microsoft.VisualBasic FileLogTraceListener entirely through reflection and
            // returns null on any failure, which the constructor treats as a request for the
            // fallback listener. The settings give date-stamped output to files under dir with
            // base name fn, appended to, started daily, and capped at 100000000 bytes each.
            TraceListener listener = null;

            try
            {
                //Treba to instancirovat pres CreateInstance, protoze jinak mi to hazi error.
                //Odkaz namespace na kterem mam zavislost Microsoft.VisualBasic je jen v prehlednosti,
                //protoze bez toho neni funkce odkazovatelna
                //Jinak borci z microsoftu si nevymysleli lepsiho tridniho rozhrani, nez properties

                Assembly assembly = Assembly.Load("Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                // Getting of proper assembly may requires change in project references, if for example .Net framework version is changed  

                if (assembly != null)
                {
                    // If the type is missing, GetType returns null and CreateInstance throws. The
                    // catch below turns that into a null result.
                    Type type = assembly.GetType("Microsoft.VisualBasic.Logging.FileLogTraceListener");

                    TraceListener l = Activator.CreateInstance(type) as TraceListener;
                    if (l != null)
                    {
                        // The enum types are taken from the property types so that Enum.Parse can
                        // build values such as Custom and Daily by name, without a compile-time
                        // reference to those enums.
                        Type locationType = type.GetProperty("Location").PropertyType;
                        Type traceOutputOptionsType = type.GetProperty("TraceOutputOptions").PropertyType;
                        Type logFileCreationScheduleType = type.GetProperty("LogFileCreationSchedule").PropertyType;

                        //workaround, pokud tam predam primo rovnou property, tak to hazi "Specified cast is not valid."...
                        type.InvokeMember("TraceOutputOptions", BindingFlags.SetProperty, null, l, new object[] { Enum.Parse(traceOutputOptionsType, "DateTime") });
                        type.InvokeMember("CustomLocation", BindingFlags.SetProperty, null, l, new object[] { dir });
                        // CustomLocation is set before Location is switched to Custom, so the
                        // custom directory is already in place when the location mode changes.
                        type.InvokeMember("Location", BindingFlags.SetProperty, null, l, new object[] { Enum.Parse(locationType, "Custom") });
                        type.InvokeMember("MaxFileSize", BindingFlags.SetProperty, null, l, new object[] { 100000000L });
                        type.InvokeMember("Append", BindingFlags.SetProperty, null, l, new object[] { true });
                        type.InvokeMember("LogFileCreationSchedule", BindingFlags.SetProperty, null, l, new object[] { Enum.Parse(logFileCreationScheduleType, "Daily") });
                        //Tohle je az uplne navic, aby se to nastavilo pred inicializaci reflektorem to mozna od ted muzu odjet na property
                        type.InvokeMember("BaseFileName", BindingFlags.SetProperty, null, l, new object[] { fn });
                        // listener is assigned only after every property setter has succeeded. A
                        // failure part-way through therefore still returns null.
                        listener = l;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, because a null return is this method's
                // failure signal.
                Trace.WriteLineIf(ssIntf.Enabled, ex.ToString());
            }

            return listener;
        }

        /// <summary>
        /// Reads the ApplicationPath value from the 32-bit view of HKLM, so on a 64-bit system the
        /// WOW6432Node copy of the key is read. It returns null when the key or the value does not
        /// exist, and any other value type is turned into its ToString form.
        /// </summary>
        private static string ResolveApplicationPath()
        {
            string applicationPath = null;
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey st = rk.OpenSubKey(@"SOFTWARE\DIALOG MIS LTD.\PC DOKTOR\SetupSettings", false))
                {
                    // OpenSubKey returns null for a missing key. The null-conditional call then
                    // yields null, and the using block accepts a null resource.
                    object regValue = st?.GetValue("ApplicationPath");
                    if (regValue != null)
                    {
                        applicationPath = regValue.ToString();
                    }
                }
            }
            return applicationPath;
        }

        /// <summary>
        /// Returns the second '|' separated part of the stored login string. For example, userId
        /// "12|ab7" gives "ab7", userId "12" gives "", and a null or blank userId gives "".
        /// </summary>
        public string AisAuthUserId
        {
            get
            {
                string result = "";
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    string[] ids = userId.Split(new char[] { '|' });
                    if (ids.Length >= 2) { result = ids[1]; }
                }
                return result;
            }
        }

        /// <summary>
        /// Guid.Empty until InitializeCom has built initWrapper.
        /// </summary>
        public Guid AisDbId => initWrapper?.AisDbId ?? Guid.Empty;

        /// <summary>
        /// Nastavovano na Login/Logoff. Posiila login user id v USER_SETTINGS
        /// </summary>
        public int AisUserId
        {
            // Parses the first '|' separated part of the stored login string as an int. For
            // example, "12|ab7" gives 12, "x|ab7" fails TryParse and gives -1, and a null or blank
            // userId gives -1.
            get
            {
                int result = -1;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    string[] ids = userId.Split(new char[] { '|' });
                    // TryParse leaves result at 0 on failure, so it is reset to -1 explicitly to
                    // keep -1 as the "no user" value.
                    if (ids.Length >= 1 && !int.TryParse(ids[0], out result)) { result = -1; }
                }
                return result;
            }
        }

        /// <summary>
        /// QSmartchart ComTypes.IG2QComStarter inicializuje pres refflection object clientId a setClientId metodu
        /// </summary>
        public string ClientId => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Handle window hostujiciho gidgeta
        /// </summary>
        int hostWindowHandle;

        /// <summary>
        /// Informace o datech inicializace eBooking
        /// </summary>
        InitWrapper initWrapper;

        /// <summary>
        /// These handle properties pass straight through to inner on the caller's thread, without
        /// going through the dispatcher.
        /// </summary>
        public object ComDpHandle { get => inner.ComDpHandle; set => inner.ComDpHandle = value; }

        public object ComMsmHandle { get => inner.ComMsmHandle; set => inner.ComMsmHandle = value; }

        public string CompName => Environment.MachineName;

        public string G2ExtendedInfo { get => inner.G2ExtendedInfo; set => inner.G2ExtendedInfo = value; }

        /// <summary>
        /// MainWindowHandle procesu spouštějícího eBooking.
        /// Parsuje se a nastavuje se na aplikaci v inicializačním callu InitializeCom. 
        /// </summary>
        public string ProcessMainWindowHandle => Process.GetCurrentProcess().MainWindowHandle.ToString();

        /// <summary>
        /// ServerName and ServerPort return an empty string, not null, until InitializeCom has
        /// stored initWrapper.
        /// </summary>
        public string ServerName => initWrapper?.ServerName ?? "";
        public string ServerPort => initWrapper?.ServerPort ?? "";

        /// <summary>
        /// Win32 call used to bring a window to the front. It is used both for the host window
        /// handle and for this process's own main window.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Timer hlídající proces hostu
        /// Pokud proces hosta skončí, ukončí se i eBooking
        /// </summary>
        System.Threading.Timer timer;

        /// <summary>
        /// Lze nastavit řetězec digest kód + "|" + username kód (př. ABC|UserName)
        /// </summary>
        string userId;

        /// <summary>
        /// Both the first delay and the repeat interval of the parent-process watchdog, in
        /// milliseconds.
        /// </summary>
        private const int WATCHDOG_TIMER = 1000;

        #endregion

        /// <summary>
        /// Dispatcher.Invoke runs the call synchronously on the Application's dispatcher thread.
        /// The COM caller is blocked until it finishes, and exceptions from inner come back to the
        /// caller.
        /// </summary>
        public void Activate()
        {
            application.Dispatcher.Invoke(() => inner.Activate());
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2208")]
        public void CancelAppointment(string appointmentIdString, [Optional] object user)
        {
            application.Dispatcher.Invoke(() => inner.CancelAppointment(appointmentIdString, user));
        }

        /// <summary>
        /// Each shutdown step has its own try/catch so that a failure in one step does not skip the
        /// next ones. The order is: dispose subscriptions, close inner on the dispatcher, shut down
        /// the Application, then kill the current process. This method is also called from the
        /// watchdog timer thread.
        /// </summary>
        public void Close()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(EBooking)}.{nameof(ComStarter64)}.+{nameof(Close)}|{DateTime.Now.ToString("o")}");
            try
            {
                // Subscriptions are disposed one at a time, and a throwing Dispose is logged so
                // the remaining ones are still disposed.
                foreach (var x in subscriptions)
                {
                    try
                    {
                        x.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, ex.ToString());
                    }
                }
                // The list is cleared only after every element has been visited.
                subscriptions.Clear();
                try
                {
                    application.Dispatcher.Invoke(() => inner.Close());
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, ex.ToString());
                }

                try
                {
                    // Shutdown comes after inner.Close, so the inner object still has a running
                    // dispatcher while it closes.
                    application.Shutdown();
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, ex.ToString());
                }

                // Ends this process outright, so threads still running, such as event-loop
                // schedulers or the timer, cannot keep it alive.
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                // Any failure that escapes the inner try blocks, including a failed Kill, is
                // logged here and not rethrown.
                ValvivexContainer.LogException(ex, "EBooking.ComStarter.Close", new StackTrace(true), null);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(EBooking)}.{nameof(ComStarter64)}.-{nameof(Close)}|{DateTime.Now.ToString("o")}");
        }

        public void DpJson(string json)
        {
            application.Dispatcher.Invoke(() => inner.DpJson(json));
        }

        /// <summary>
        /// The observer is an untyped COM object, so each value is delivered by calling its OnNext
        /// method by name. Values come from inner's stream and are delivered on a new
        /// EventLoopScheduler thread for this subscription, not on the dispatcher thread. Errors
        /// are reported through FailException, and completion is not forwarded.
        /// </summary>
        public void GetG2CreatePatientObsCom(object observer)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2CreatePatientObsCom|{DateTime.Now.ToString("o")}");

            IDisposable subscription = inner.GetG2CreatePatientObsSharp().ObserveOn(new EventLoopScheduler()).Subscribe(
                (s) =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2CreatePatientObsCom.OnNext|{DateTime.Now.ToString("o")}|{s}");
                    // Late-bound invocation works for any observer object that has a public OnNext
                    // method taking one argument. If the method is missing, InvokeMember throws
                    // inside the Rx callback.
                    observer.GetType().InvokeMember("OnNext", BindingFlags.InvokeMethod, null, observer, new object[] { s });
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2CreatePatientObsCom.OnNext|{DateTime.Now.ToString("o")}|{s}");
                },
                (ex) =>
                {
                    ValvivexContainer.FailException(ex, "GetG2CreatePatientObsCom", new StackTrace(true), null, null);
                });
            // The subscription is kept so that Close can dispose it. Nothing else removes it.
            subscriptions.AddLast(subscription);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2CreatePatientObsCom|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// funcDef is a COM IStream holding an XML definition. It is read through StreamAdaptor
        /// into an XmlDocument, and its root element is passed to inner together with func. Each
        /// XmlElement the stream produces is sent to the observer's OnNextXml method as its
        /// OuterXml string.
        /// </summary>
        public void GetG2FuncObserverCom(string func, IStream funcDef, object observer)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2FuncObserverCom|{DateTime.Now.ToString("o")}|{func}");

            try
            {
                using (var sa = new Dialog.Goblin.StreamAdaptor(funcDef))
                {
                    XmlDocument xmlDef = new XmlDocument();
                    // With a null XmlResolver, external DTDs and entities referenced by the
                    // definition are not fetched.
                    xmlDef.XmlResolver = null;
                    xmlDef.Load(sa);

                    // The document is fully loaded before subscribing, so disposing the stream
                    // adaptor at the end of the using block does not affect the subscription.
                    IDisposable subscription = inner.GetG2FuncObserverSharp(func, xmlDef.DocumentElement).ObserveOn(new EventLoopScheduler()).Subscribe(
                        (xml) =>
                        {
                            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2OpenPatientObsCom.OnNext|{DateTime.Now.ToString("o")}|{xml}");
                            observer.GetType().InvokeMember("OnNextXml", BindingFlags.InvokeMethod, null, observer, new object[] { xml.OuterXml });
                            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2OpenPatientObsCom.OnNext|{DateTime.Now.ToString("o")}|{xml}");
                        },
                        (ex) =>
                        {
                            ValvivexContainer.FailException(ex, "GetG2FuncObserverCom", new StackTrace(true), null, null);
                        });
                    subscriptions.AddLast(subscription);
                }
            }
            catch (Exception ex)
            {
                // Setup failures, such as unreadable XML or a failure inside inner, are reported
                // and rethrown to the COM caller. In that case no subscription is added to the
                // list.
                ValvivexContainer.FailException(ex, "EBooking.ComStarter.GetG2FuncObserverCom", new StackTrace(true), null, null);
                throw;
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2FuncObserverCom|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Works like the create-patient observer, with two differences. The Do step logs each
        /// value on the producer's thread before the hop to the event-loop thread. Before
        /// forwarding, the host window is brought to the front when InitializeCom recorded a handle
        /// for it.
        /// </summary>
        public void GetG2OpenPatientObsCom(object observer)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2OpenPatientObsCom|{DateTime.Now.ToString("o")}");

            IDisposable subscription = inner.GetG2OpenPatientObsSharp().
                Do((s) => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|GetG2OpenPatientObsCom.Do|{DateTime.Now.ToString("o")}|{s}")).
                ObserveOn(new EventLoopScheduler()).Subscribe(
                (s) =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2OpenPatientObsCom.OnNext|{DateTime.Now.ToString("o")}|{s}");
                    // A value of 0 means no parseable MainWindowHandle was found in the init
                    // document, so the foreground change is skipped.
                    if (hostWindowHandle != 0)
                    {
                        SetForegroundWindow(new IntPtr(hostWindowHandle));
                    }
                    observer.GetType().InvokeMember("OnNext", BindingFlags.InvokeMethod, null, observer, new object[] { s });
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2OpenPatientObsCom.OnNext|{DateTime.Now.ToString("o")}|{s}");
                },
                (ex) =>
                {
                    ValvivexContainer.FailException(ex, "GetG2OpenPatientObsCom", new StackTrace(true), null, null);
                });
            subscriptions.AddLast(subscription);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2OpenPatientObsCom|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Same pattern as GetG2OpenPatientObsCom, applied to the personal-data stream of the open
        /// patient.
        /// </summary>
        public void GetG2OpenPatientPersonalDataObsCom(object observer)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2OpenPatientPersonalDataObsCom|{DateTime.Now.ToString("o")}");

            IDisposable subscription = inner.GetG2OpenPatientPersonalDataObsSharp().
                Do((s) => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|GetG2OpenPatientPersonalDataObsCom.Do|{DateTime.Now.ToString("o")}|{s}")).
                ObserveOn(new EventLoopScheduler()).Subscribe(
                (s) =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetG2OpenPatientPersonalDataObsCom.OnNext|{DateTime.Now.ToString("o")}|{s}");
                    if (hostWindowHandle != 0)
                    {
                        SetForegroundWindow(new IntPtr(hostWindowHandle));
                    }
                    observer.GetType().InvokeMember("OnNext", BindingFlags.InvokeMethod, null, observer, new object[] { s });
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2OpenPatientPersonalDataObsCom.OnNext|{DateTime.Now.ToString("o")}|{s}");
                },
                (ex) =>
                {
                    ValvivexContainer.FailException(ex, "GetG2OpenPatientPersonalDataObsCom", new StackTrace(true), null, null);
                });
            subscriptions.AddLast(subscription);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetG2OpenPatientPersonalDataObsCom|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Both IStream arguments are passed unchanged to inner on the dispatcher thread.
        /// </summary>
        public void GetPatientToCreate(string appId, IStream newPatientStream)
        {
            application.Dispatcher.Invoke(() =>
                inner.GetPatientToCreate(appId, newPatientStream)
            );
        }

        public void ImportDataFromAIS(string dbId, IStream g2Data)
        {
            application.Dispatcher.Invoke(() => inner.ImportDataFromAIS(dbId, g2Data));
        }

        public void Init(string appType, string netType)
        {
            application.Dispatcher.Invoke(() => inner.Init(appType, netType));
        }

        /// <summary>
        /// Must run before the members that read initWrapper. This call is not marshaled to the
        /// dispatcher, so inner.Initialize runs on the COM caller's thread.
        /// </summary>
        public void InitializeCom(string initializeDoc)
        {
            try
            {
                // A null XmlResolver keeps external resources in the init document from being
                // fetched. Malformed XML makes LoadXml throw, which reaches the catch below.
                XmlDocument xml = new XmlDocument { XmlResolver = null };
                xml.LoadXml(initializeDoc);

                if (xml.DocumentElement != null)
                {
                    initWrapper = new InitWrapper(xml.DocumentElement);
                }
                // The watchdog and the host window handle are set up before inner.Initialize, so
                // both are in place even if inner.Initialize throws.
                StartWatchdockTimer(xml.DocumentElement);
                ExtractHostWindowHandle(xml.DocumentElement);

                inner.Initialize(xml.DocumentElement);
            }
            catch (Exception ex)
            {
                // Reported through Trace.Fail and rethrown, so the COM caller sees the failure.
                Trace.Fail(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Parsovani elementu parentProcess a parentProcess.MainWindowHandle pro zamknutí hlavního formuláře eBooking1
        /// </summary>
        /// <param name="documentElement"></param>
        private void ExtractHostWindowHandle(XmlElement documentElement)
        {
            // GetElementsByTagName searches all descendants, so parentProcess elements at any
            // depth count, and the last one with a parseable decimal MainWindowHandle wins. For
            // example, MainWindowHandle="1311232" sets hostWindowHandle to 1311232. A value like
            // "0x1400" fails int.TryParse and leaves the previous value.
            foreach (XmlNode parentProcessNode in documentElement.GetElementsByTagName("parentProcess"))
            {
                if (parentProcessNode is XmlElement)
                {
                    string mainWindowHandle = ((XmlElement)parentProcessNode).GetAttribute("MainWindowHandle");
                    if (!string.IsNullOrWhiteSpace(mainWindowHandle))
                    {
                        int h;
                        if (int.TryParse(mainWindowHandle, out h))
                        {
                            hostWindowHandle = h;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each parentProcess element with a decimal Id attribute, it replaces any earlier
        /// timer with a new one that checks once a second whether that process still exists. Only
        /// the last valid Id stays watched. For example, Id="4321" starts checks 1000 ms after this
        /// call and then every 1000 ms.
        /// </summary>
        private void StartWatchdockTimer(XmlElement documentElement)
        {
            foreach (XmlNode parentProcessNode in documentElement.GetElementsByTagName("parentProcess"))
            {
                if (parentProcessNode is XmlElement)
                {
                    string szPid = ((XmlElement)parentProcessNode).GetAttribute("Id");
                    if (!string.IsNullOrWhiteSpace(szPid))
                    {
                        int parentId;
                        if (int.TryParse(szPid, out parentId))
                        {
                            // Disposing the earlier timer keeps at most one watchdog running when
                            // the document has several parentProcess elements or InitializeCom is
                            // called again.
                            if (timer != null) { timer.Dispose(); }
                            timer = new System.Threading.Timer((state) =>
                            {
                                bool parentAlive;
                                try
                                {
                                    // GetProcessById throws ArgumentException when no process with
                                    // that id is running. The catch turns that exception into
                                    // parentAlive = false.
                                    parentAlive = Process.GetProcessById(parentId) != null;
                                }
                                catch (Exception)
                                {
                                    parentAlive = false;
                                }

                                if (!parentAlive)
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|Parent proces je ukončen, je potřeba ukončit ebooking.");
                                    timer?.Dispose();
                                    // Close runs on a thread-pool thread here and ends with
                                    // killing this process, so EBooking does not outlive its host.
                                    Close();
                                }
                            }, szPid, WATCHDOG_TIMER, WATCHDOG_TIMER);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Login uživatele - přihlášeného do jiného informačního systému
        /// </summary>
        /// <param name="userId">digest kód + "|" + username kód (př. ABC|UserName)</param>
        public void Login(string userId)
        {
            // The raw string is stored before forwarding, so AisUserId and AisAuthUserId reflect
            // this login even if inner.Login throws.
            this.userId = userId;
            application.Dispatcher.Invoke(() => inner.Login(userId));
        }

        /// <summary>
        /// Otevření EBooking pro návštěvu
        /// </summary>
        /// <param name="userId">AIS pracovní Id uživatele</param>
        /// <param name="g2CalenId">AIS pracovní Id aktuálně zvoleného státního kalendáře</param>
        /// <param name="isWorkUnit">true: user is a work unit, otherwise false</param>
        /// <param name="pacId">AIS pracovní Id pacienta pokud je zvolen, jinak -1</param>
        /// <param name="activity">identifikátor platebního spolecnika v AIS zvoleného klienta, string.Empty</param>
        /// <param name="datetime">Otevření aktuálního klienta s datumem -"otevíráme přímo detail termínu s datumem/časem z parametru"</param>
        /// <param name="appointmentId">Otevření aktuálního klienta s konkrétním appointmentem - "otevíráme přímo detail termínu"</param>
        /// <param name="calendarId">Kompatibilita s QSmartChartem</param>
        public void Open(int userId, int g2CalenId, bool isWorkUnit, int pacId, string activity, string datetime = null, string appointmentId = null, string calendarId = null)
        {
            application.Dispatcher.Invoke(() =>
            {
                inner.Open(userId, g2CalenId, isWorkUnit, pacId, activity, datetime, appointmentId, calendarId);
                // Read after inner.Open returns, so the main window that Open may have created can
                // be brought to the front. The foreground call runs inside the same dispatcher
                // invocation.
                IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.Enabled}]|processMainWindowHandle:{handle}");
                SetForegroundWindow(handle);
            });
        }

        /// <summary>
        /// Nastavení pacienta do aplikace
        /// </summary>
        /// <param name="appId">eb.app.id</param>
        /// <param name="pacId">AIS pracovní Id pacienta</param>
        public void SetPacToApp(string appId, string pacId)
        {
            application.Dispatcher.Invoke(() => inner.SetPacToApp(appId, pacId));
        }

        public void WaitListTodayClose(string frontaId)
        {
            application.Dispatcher.Invoke(() => inner.WaitListTodayClose(frontaId));
        }

        public void WaitListTodayFetch(string frontaId, IStream resultStream, int timeoutMs)
        {
            application.Dispatcher.Invoke(() => inner.WaitListTodayFetch(frontaId, resultStream, timeoutMs));
        }

        public void WaitListTodayOpen(string frontaId, int zamid, int period)
        {
            application.Dispatcher.Invoke(() => inner.WaitListTodayOpen(frontaId, zamid, period));
        }

        #region Alcatraz

        /// <summary>
        /// The argument is not used. The service given to inner is built in SetAlcatrazServiceData
        /// instead.
        /// </summary>
        public void SetAlcatrazService(object alcatrazService)
        {
            /* nothing to do */
        }

        /// <summary>
        /// Builds an AlcatrazService from a JSON payload and hands it to inner. Requires
        /// InitializeCom to have run first, because AisType and AisUrl are read from initWrapper.
        /// Runs on the caller's thread, not the dispatcher.
        /// </summary>
        public void SetAlcatrazServiceData(string alcatrazServiceData)
        {
            int evrovioId = 0;
            ValvivexContainer valvivexContainer = new ValvivexContainer();

            // Invalid JSON makes Parse throw to the caller. The password, publicKey and
            // encryptedPrivateKey keys are optional, and a missing key leaves its variable null.
            var obj = JObject.Parse(alcatrazServiceData);
            string secret = null, publicKey = null, privateKey = null;

            { JToken t; if (obj.TryGetValue("password", out t)) { secret = t?.ToString(); } }
            { JToken t; if (obj.TryGetValue("publicKey", out t)) { publicKey = t?.ToString(); } }
            { JToken t; if (obj.TryGetValue("encryptedPrivateKey", out t)) { privateKey = t?.ToString(); } }

            // The secret manager is logged in with the parsed values before the invoker and the
            // repository that use it are built.
            SecretManagerAdaptor sm = new SecretManagerAdaptor();
            sm.AlcatrazLogin(secret, publicKey, privateKey);

            var evrovioInvokerFactory = valvivexContainer.Resolve<IEvrovioInvokerFactory>();
            Trace.WriteLine($"evrovioInvokerFactory|{evrovioInvokerFactory}");

            Version agentVersion = new Version("0.0.0.0");
            // This object is passed twice, once for each of its two implemented interfaces,
            // together with a fixed agent version of 0.0.0.0.
            var evrovioInvokerCore = new EvrovioInvokerCoreWrapper(this, this, agentVersion, initWrapper.AisType, initWrapper.AisUrl);
            var evrovioInvoker = evrovioInvokerFactory.CreateEvrovioInvoker(evrovioId, evrovioInvokerCore);

            // The repository and the invoker share the same id, 0.
            var alcatrazService = new AlcatrazService(new EvrovioAlcatrasPasswordRepository(evrovioId, evrovioInvoker), sm.SecretManager);

            inner.SetAlcatrazService(alcatrazService);

        }
        #endregion Alcatraz
    }

}
