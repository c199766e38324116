/*
 * Keeps a summary list of appointments between two dates, reloads it from the parent whenever the
 * dates change, and sizes its grid to the main window. The date setters and Init push requests
 * into a subject. Init's pipeline throttles those requests, runs LoadData for the last one, keeps
 * only the newest answer and hands it to updatePresenters on the dispatcher thread. LoadData reads
 * the current dates, asks the parent for appointments with an XML request, and turns a failure
 * into a null result. The parent is shared state: it supplies window bounds and calendars, its
 * PropertyChanged is hooked in the constructor and released in Dispose, and Init must run before
 * any request has an effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class AppointmentsSummaryEmbededFormModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Trace switch named after the lower-cased class name; its default value "1" turns
        /// LoadData tracing on unless configuration sets it otherwise.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AppointmentsSummaryEmbededFormModel).Name.ToLowerInvariant(),
                                                              $"Protokoluje rozhranni {typeof(AppointmentsSummaryEmbededFormModel)}", "1");

        /// <summary>
        /// Each OnNext is one load request; a subject keeps no history, so requests sent before
        /// Init subscribes are dropped.
        /// </summary>
        private readonly Subject<object> loadAppointmentsRequest = new Subject<object>();

        private IAppointmentsSummaryEmbededFormModelParent parent;

        private Dispatcher dispatcher;

        /// <summary>
        /// Holds the pipeline subscription from Init; disposing it stops further loads and UI
        /// updates.
        /// </summary>
        private IDisposable subscription;

        private ObservableCollection<AppointmentSummaryPresenter> appointmentsPresenters;

        private bool dataIsLoading;

        private DateTime datumOd;

        private DateTime datumDo;

        private int appointmentsCount;

        public AppointmentsSummaryEmbededFormModel(IAppointmentsSummaryEmbededFormModelParent parent)
        {
            this.parent = parent;

            this.parent.PropertyChanged += parent_PropertyChanged;

            // The default range runs from today to seven days later, both at midnight; opening the
            // form at any hour on the 3rd gives the 3rd to the 10th.
            this.datumOd = DateTime.Now.Date;
            this.datumDo = DateTime.Now.Date.AddDays(7);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        public double DataGridHeight
        {
            get
            {
                // The height falls back to 100 when no usable bounds exist or when the computed
                // value drops under 50.
                double _result = 100;
                // In fullscreen with known monitor bounds, 355 is subtracted from the working-area
                // height, so 0 to 1040 gives 685; fullscreen without those bounds falls through to
                // the window bounds.
                if ((parent.MainWindowStateConfig.IsFullscreen ?? false) &&
                    parent.MainWindowStateConfig.MonitorWorkingAreaY1 != null &&
                    parent.MainWindowStateConfig.MonitorWorkingAreaY2 != null)
                {
                    _result = (double)(parent.MainWindowStateConfig.MonitorWorkingAreaY2 - parent.MainWindowStateConfig.MonitorWorkingAreaY1 -
                        355);
                    if (_result < 50) _result = 100;
                }
                else
                {
                    // In windowed mode, 315 is subtracted from the window height: 100 to 700 gives
                    // 285, while 100 to 400 gives -15 and therefore 100.
                    if (parent.MainWindowStateConfig.WindowY2 != null &&
                        parent.MainWindowStateConfig.WindowY1 != null)
                    {
                        _result = (double)(parent.MainWindowStateConfig.WindowY2 - parent.MainWindowStateConfig.WindowY1 -
                            315);
                        if (_result < 50) _result = 100;
                    }
                }
                

                return _result;
            }
        }

        /// <summary>
        /// Datum od
        /// </summary>
        [Bindable(true)]
        public DateTime DatumOd
        {
            get
            {
                return datumOd;
            }
            set
            {
                // Keeps DatumOd no later than DatumDo: a start after the current end moves both
                // dates to the new value, so a 3rd–10th range with the start set to the 12th
                // becomes 12th–12th, and both properties are announced.
                if (datumOd != value)
                {
                    if (value <= datumDo)
                    {
                        datumOd = value;
                        OnPropertyChanged(nameof(DatumOd));
                    }
                    else
                    {
                        datumOd = value;
                        datumDo = value;
                        OnPropertyChanged(nameof(DatumOd));
                        OnPropertyChanged(nameof(DatumDo));
                    }

                    // Every real change queues a reload; the throttle in Init merges quick
                    // successive edits into one load.
                    FireDataLoadEvent();
                }
            }
        }

        /// <summary>
        /// Datum do
        /// </summary>
        [Bindable(true)]
        public DateTime DatumDo
        {
            get
            {
                return datumDo;
            }
            set
            {
                // Mirrors DatumOd: an end before the start collapses the whole range to the new
                // end.
                if (datumDo != value)
                {
                    if (value >= datumOd)
                    {
                        datumDo = value;
                        OnPropertyChanged(nameof(DatumDo));
                    }
                    else
                    {
                        datumOd = value;
                        datumDo = value;
                        OnPropertyChanged(nameof(DatumOd));
                        OnPropertyChanged(nameof(DatumDo));
                    }

                    FireDataLoadEvent();
                }
            }
        }

        [Bindable(true)]
        public int AppointmentsCount
        {
            get
            {
                return appointmentsCount;
            }
            set
            {
                if (appointmentsCount != value)
                {
                    appointmentsCount = value;
                    OnPropertyChanged(nameof(AppointmentsCount));
                }
            }
        }

        [Bindable(true)]
        public ObservableCollection<AppointmentSummaryPresenter> AppointmentsPresenters
        {
            get
            {
                return appointmentsPresenters;
            }
            set
            {
                appointmentsPresenters = value;
                OnPropertyChanged(nameof(AppointmentsPresenters));
            }
        }

        [Bindable(true)]
        public bool DataIsLoading
        {
            get
            {
                return dataIsLoading;
            }
            set
            {
                if (dataIsLoading != value)
                {
                    dataIsLoading = value;
                    OnPropertyChanged(nameof(DataIsLoading));
                }
            }
        }

        #endregion


        #region Methods

        public void Close()
        {
            parent.CloseOpenedEmebededForm();
        }

        /// <summary>
        /// Unhooks from the parent so its event no longer holds this instance, then ends the
        /// pipeline; a second call does nothing more because subscription is nulled.
        /// </summary>
        public void Dispose()
        {
            parent.PropertyChanged -= parent_PropertyChanged;

            if (subscription != null)
            {
                subscription.Dispose();
                subscription = null;
            }
        }

        public void FireDataLoadEvent()
        {
            // The payload carries no data; only the arrival time matters to the throttle.
            loadAppointmentsRequest.OnNext(new object());
        }


        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            // Throttle waits for 300 ms without a new request and passes on only the last one, and
            // Select calls LoadData at that moment, so the dates are read then. Switch drops an
            // older load's result once a newer load starts. Results arrive off the UI thread, so
            // Dispatcher.Invoke runs the update synchronously on the dispatcher given here.
            subscription = (loadAppointmentsRequest
               .Throttle(TimeSpan.FromMilliseconds(300))
               .Select(_ => LoadData())
               .Switch()
               .Subscribe(apps =>
               {
                   this.dispatcher.Invoke(new Action(() =>
                   {
                       this.updatePresenters(apps);

                       // Announces the collection after every update, including when the existing
                       // collection was only cleared and refilled.
                       OnPropertyChanged(nameof(AppointmentsPresenters));
                   }));
               }));

            // Starts the first load for the default range.
            FireDataLoadEvent();
        }


        private IObservable<AppointmentCli[]> LoadData()
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                              $"[{ssIntf.DisplayName}]|LoadData|{DateTime.Now.ToString("o")}");

            // Set here and cleared when the parent's observable yields a value or fails.
            DataIsLoading = true;

            DateTime datumOd = this.DatumOd;
            DateTime datumDo = this.DatumDo;
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(String.Format(@"<xmlParam>
                    <requestType>calendarSummaryAppointments</requestType>
                    <startDate>{0}</startDate>
                    <endDate>{1}</endDate>
                    <calendar>{2}</calendar>
                </xmlParam>",
                            datumOd.ToString("yyyy-MM-dd"),
                            datumDo.ToString("yyyy-MM-dd"),
                            Guid.Empty.ToString()));

            // Every error is absorbed here: it is traced, the loading flag is reset, and a null
            // result is passed on. updatePresenters turns that null into an empty list, and the
            // outer pipeline stays alive for later requests.
            return parent.GetAppointmentsByXmlObservable(xmlDoc.DocumentElement)
                .Do(_ => DataIsLoading = false)
                .Catch((Exception ex) =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled,
                    $"[{ssIntf.DisplayName}]|LoadData FAILED|{DateTime.Now.ToString("o")}|{ex.ToString()}");

                    DataIsLoading = false;

                    return Observable.Return<AppointmentCli[]>(null);
                });
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a layout change of the parent matters here; re-announcing DataGridHeight makes
            // bindings recompute it from the new bounds.
            if (e.PropertyName == nameof(parent.MainWindowLayout))
            {
                OnPropertyChanged(nameof(DataGridHeight));
            }
        }

        private void updatePresenters(AppointmentCli[] apps)
        {
            // Creates the collection on first use and otherwise reuses it, so bound views keep the
            // same instance; a null result leaves it empty.
            if (AppointmentsPresenters == null)
            {
                AppointmentsPresenters = new ObservableCollection<AppointmentSummaryPresenter>();
            }
            else
            {
                AppointmentsPresenters.Clear();
            }

            if (apps == null)
            {
                return;
            }

            // The calendar code shown for each appointment is the short name, else the name, else
            // empty text; ToDictionary throws if the parent returns two calendars with the same
            // Id.
            Dictionary<Guid, string> calendarDic = parent.GetCalendars(false)
                                                             .ToDictionary(x => x.Id,
                                                                           y => y.ShortName ?? y.Name ?? string.Empty);

            // Skips null entries and wearable-tracker appointments, then sorts by date and start
            // time.
            var appStat = apps.Where(a => a != null && a.Source != AppointmentSource.WearableTracker)
                                .OrderBy(a => a.Date)
                                .ThenBy(a => a.BeginTime);

            foreach (AppointmentCli app in appStat)
            {
                // Appointments whose calendar is not among the parent's calendars are left out.
                if (calendarDic.ContainsKey(app.CalendarId))
                {
                    string calendarCode = calendarDic.ContainsKey(app.CalendarId) ? calendarDic[app.CalendarId] : string.Empty;

                    this.AppointmentsPresenters.Add(new AppointmentSummaryPresenter(app, calendarCode));
                }
            }
        }

        #endregion
    }
}
