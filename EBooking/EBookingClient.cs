/*
 * The booking client of one host session. Init2 starts the warm-up (WarmupBackgroundJob): the server core
 * is asked for the practice database, the database is started with the licence data (AisStart) and the
 * DataManager is created. Open2 waits for the warm-up, creates a new main window's model over the
 * DataManager for each Open, shows the window (MainWindowFactory.G2Open) and hands the host's open request to the
 * model. A failed warm-up (e.g. the licence refused) makes every later call fail with its reason.
 */
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Threading;
using System.Xml;

namespace EBooking
{
    public partial class EBookingClient : IEBookingClient, IWarmupBackgroundJob, IDisposable
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EBookingClient).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EBookingClient).ToString(), "1");

        /// <summary>How long Open and the host's data calls wait for the warm-up, in ms.</summary>
        public const int INIT_TIMEOUT = 120000;

        private readonly G2SharedCore core = new G2SharedCore();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly ManualResetEvent evrovioInitialized = new ManualResetEvent(false);
        private readonly ManualResetEvent windowShown = new ManualResetEvent(false);
        private readonly AsyncSubject<DataManager> dataManagerReady = new AsyncSubject<DataManager>();
        private WarmupBackgroundJob warmupJob;
        private Exception warmupException;
        private DataManager dataManager;
        private MainWindowModel mainWindowModel;
        private bool applicationLoaded;

        static EBookingClient()
        {
            // the SMS component the e-message manager resolves
            valvivex.lib.ValvivexContainer.Register<EMessage.Sms.IEMessage>(() => new EMessage.Sms.EMessage());
        }

        public G2SharedCore Core => core;

        IDataManagerParent IWarmupBackgroundJob.G2SharedCore => core;

        public Guid AisDbId
        {
            set { core.AisDbId = value; }
        }

        public object ComMsmHandle
        {
            get { return core.ComMsmHandle; }
            set { core.ComMsmHandle = value; }
        }

        public IntPtr WindowHandle => mainWindowModel != null ? mainWindowModel.WindowHandle : IntPtr.Zero;

        /// <summary>
        /// The DataManager once the warm-up has made it, or the warm-up's failure.
        /// </summary>
        public IObservable<DataManager> DataManagerReady => dataManagerReady;

        public void SetDataManagerDelayed(DataManager dataManager)
        {
            this.dataManager = dataManager;
            dataManagerReady.OnNext(dataManager);
            dataManagerReady.OnCompleted();
        }

        public void Init2(IInitStruct initStruct)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+Init2|{DateTime.Now:o}|{initStruct.AisType}|{initStruct.AisUrl}|{initStruct.ServerName}|{initStruct.ServerPort}");
            if (warmupJob != null)
            {
                throw new InvalidOperationException("EBookingClient is already initialized");
            }
            core.Init(initStruct);
            warmupJob = new WarmupBackgroundJob(cancellation.Token, this, evrovioInitialized, initStruct, warmupFailed);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-Init2|{DateTime.Now:o}");
        }

        private void warmupFailed(Exception ex, string message, StackTrace stackTrace)
        {
            warmupException = ex;
            valvivex.lib.ValvivexContainer.FailException(ex, message, stackTrace);
            dataManagerReady.OnError(ex);
            evrovioInitialized.Set();
        }

        /// <summary>
        /// The DataManager once the warm-up has made it; the warm-up's failure otherwise.
        /// </summary>
        public DataManager WaitForDataManager()
        {
            if (warmupJob == null)
            {
                throw new InvalidOperationException("EBookingClient is not initialized (Init)");
            }
            if (!evrovioInitialized.WaitOne(INIT_TIMEOUT))
            {
                throw new TimeoutException("The booking server did not answer in time");
            }
            if (dataManager == null)
            {
                throw new InvalidOperationException("The booking client could not connect to the server", warmupException);
            }
            return dataManager;
        }

        public void Login(string userId)
        {
            core.Login(userId);
            dataManager?.Login();
        }

        public void Open2(IOpenStruct openStruct)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+Open2|{DateTime.Now:o}|{openStruct.UserId}|{openStruct.G2CalenId}|{openStruct.PacId}|{openStruct.Datetime}|{openStruct.AppointmentId}|{openStruct.CalendarId}");
            var dm = WaitForDataManager();
            if (core.AisUserId == -1 && openStruct.UserId > 0)
            {
                // the host opens for its working user without having logged him in
                Login(openStruct.UserId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            // a new model for each Open: G2Open disposes the model of a reused window, the model of a closed one is disposed here
            var previousModel = mainWindowModel;
            mainWindowModel = new MainWindowModel(dm, EservicesCoreFor(dm));
            mainWindowModel.WindowHandle = MainWindowFactory.G2Open(mainWindowModel, applicationLoaded);
            (previousModel as IDisposable)?.Dispose();
            applicationLoaded = true;
            windowShown.Set();
            mainWindowModel.Open(openStruct.G2CalenId, openStruct.PacId, openStruct.Datetime, openStruct.AppointmentId, openStruct.CalendarId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-Open2|{DateTime.Now:o}|{mainWindowModel.WindowHandle}");
        }

        /// <summary>
        /// Blocks until the main window has been shown, pumping the dispatcher of this thread meanwhile.
        /// </summary>
        public void WaitForWindowHandle()
        {
            var deadline = DateTime.Now.AddMilliseconds(INIT_TIMEOUT);
            while (!windowShown.WaitOne(50) && DateTime.Now < deadline)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            }
        }

        public void Activate()
        {
            mainWindowModel?.Activate();
        }

        public void ImportDataFromAIS2(XmlElement element)
        {
            var model = new Import.ImportModel(WaitForDataManager(), element);
            model.Init(Dispatcher.CurrentDispatcher);
            var window = new WorkingHours.ProgressWindow { DataContext = model };
            model.StartTask();
            window.ShowDialog();
        }

        public void Close()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|Close|{DateTime.Now:o}");
            mainWindowModel?.Close();
            Dispose();
        }

        public void Dispose()
        {
            cancellation.Cancel();
            (mainWindowModel as IDisposable)?.Dispose();
            mainWindowModel = null;
            eservicesCore.Value?.Dispose();
            dataManager?.Dispose();
            dataManager = null;
        }
    }
}
