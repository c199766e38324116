/*
 * Shows the appointments with unknown patients in the parent's selected calendars within a
 * StartDate–EndDate range, and lets the user rewrite such an appointment's patient data or bind it
 * to a real patient. FireDataLoadEvent pushes filter parameters into a subject. The pipeline built
 * in Init throttles them, queries the parent, keeps only the newest query's result and merges it
 * into UnknownPatientPresenters on the dispatcher. Parent invalidations only set isDirty, and a
 * 5-second timer turns that flag into a load. Init must run before any merge, since the add and
 * remove helpers use the dispatcher it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class UnknownPatientSummaryEmbededFormModel : INotifyPropertyChanged, IUnknownPatientDetailModelParent, IDisposable
    {
        /// <summary>
        /// Gates every Trace.WriteLineIf in this class; its display name is the lowercased class
        /// name and prefixes each trace line.
        /// </summary>
        private static readonly BooleanSwitch ssIntf = new BooleanSwitch(typeof(UnknownPatientSummaryEmbededFormModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(UnknownPatientSummaryEmbededFormModel).ToString(), "1");
        private UnknownPatientPresenter dataGridSelectedItem;
        /// <summary>
        /// Stored by Init and null before it; the pipeline's subscriber and the add and remove
        /// helpers marshal collection changes through it.
        /// </summary>
        private System.Windows.Threading.Dispatcher dispatcher;
        private bool includeFutureApps;

        /// <summary>
        /// The subscription to the parent's invalidated date segments, created in the constructor
        /// and released in Dispose.
        /// </summary>
        private IDisposable invalidatedDateSegmentRefssubscription;

        private bool isModifyMode;

        /// <summary>
        /// subject for filtering Unknown patient with StartDate&EndDate
        /// </summary>
        private Subject<UnknownPatientsFilterRequestParams> loadUnknownPatientsFilterRequest;

        /// <summary>
        /// subject for th request of unknown patient
        /// </summary>
        private Subject<UnknownPatientsRequestParams> loadUnknownPatientsRequest;

        private IUnknownPatientSummaryEmbededFormModelParent parent;
        private Patient selectedPatient;

        /// <summary>
        /// The load pipeline created in Init; disposing it stops all further grid updates.
        /// </summary>
        private IDisposable subscription;

        private UnknownPatientDetailModel unknownPatientDetailModel;
        private ObservableCollection<UnknownPatientPresenter> unknownPatientPresenters;
        private DateTime startDate;
        private DateTime endDate;

        private bool dataIsLoading;
        private IDisposable loadTimerSubscription;
        /// <summary>
        /// Volatile because the invalidation callback sets it and the timer callback, which may run
        /// on another thread, reads and clears it.
        /// </summary>
        private volatile bool isDirty = false; // Pokud prichazi hodne invalidaci, nemusi doratzt zase na cteni
        #region Ctor

        public UnknownPatientSummaryEmbededFormModel(IUnknownPatientSummaryEmbededFormModelParent parent)
        {
            loadUnknownPatientsRequest = new Subject<UnknownPatientsRequestParams>();
            loadUnknownPatientsFilterRequest = new Subject<UnknownPatientsFilterRequestParams>();
            // Set default values in filter combo box
            this.startDate = DateTime.Now.Date.AddDays(-14);
            this.endDate = DateTime.Now.Date;

            this.parent = parent;
            // The handler is removed again in Dispose so the parent does not keep this model
            // alive.
            this.parent.PropertyChanged += parent_PropertyChanged;

            invalidatedDateSegmentRefssubscription = this.parent.InvalidatedDateSegmentRefs.Subscribe
                (serverDsr =>
                {
                    // A null or empty array counts as a general invalidation. Otherwise the model
                    // is marked dirty only if some segment's date falls inside startDate..endDate
                    // inclusive. For example, with a range of the 1st to the 15th, a segment on
                    // the 16th is skipped and only traced.
                    if (serverDsr == null || serverDsr.Length == 0 ||
                        serverDsr.Any(ds => ds != null && ds.Date.Date >= this.startDate.Date && ds.Date.Date <= endDate.Date))
                    {
                        isDirty = true;
                    }
                    else
                    {
                        Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|invalidatedDateSegmentRefs.skipped|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), serverDsr.Length));
                    }
                },
                    ex =>
                    {
                        // Errors from the invalidation stream are only traced.
                        Trace.WriteLineIf(ssIntf.Enabled , string.Format("[{0}]|invalidatedDateSegmentRefs.EX|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
                    });
            
            // Because invalidation arrive even when the ebooking is not the current tab, we need to refresh it every 5 sec. Its not optimal but calls from invalidation arrive couple times per second, so its better
            loadTimerSubscription = Observable.Interval(TimeSpan.FromSeconds(5)).Subscribe(_ =>
            {
                if (isDirty)
                {
                    isDirty = false;
                    FireDataLoadEvent();
                }
            });
        }
        #endregion

        /// <summary>
        /// Fires when property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
           
        public string AisType => parent.AisType;


        /// <summary>
        /// Returns height of the datagrid based on the window base height and the height of the window.
        /// </summary>
        public double DataGridHeight
        {
            get
            {
                // Fullscreen with working area Y1=0 and Y2=1080 gives 1080-0-605-25=450. Windowed
                // with Y1=100 and Y2=900 gives 800-565-25=210. Any result under 50 becomes 100,
                // and 100 is returned when neither set of coordinates is available.
                var defaultValue = 100.0;
                var reservedHeight = 25;
                var config = parent.MainWindowStateConfig;
                var protoapp_reservedHeight = 605.0;
                var window_reservedHeight = 565.0;
                // The fullscreen branch needs IsFullscreen true and both working-area bounds;
                // otherwise the window bounds are tried.
                if (config.IsFullscreen != null && config.IsFullscreen.Value
                    && config.MonitorWorkingAreaY1.HasValue && config.MonitorWorkingAreaY2.HasValue)
                {
                    defaultValue = config.MonitorWorkingAreaY2.Value - config.MonitorWorkingAreaY1.Value - protoapp_reservedHeight - reservedHeight;
                    if (defaultValue < 50)
                    {
                        defaultValue = 100;
                    }

                    return defaultValue;
                }

                if (config.WindowY2.HasValue && config.WindowY1.HasValue)
                {
                    defaultValue = config.WindowY2.Value - config.WindowY1.Value - window_reservedHeight;
                    defaultValue -= reservedHeight;
                    if (defaultValue < 50)
                    {
                        defaultValue = 100;
                    }
                }

                return defaultValue;
            }
        }

        /// <summary>
        /// Returns Appointment object that is selected in UnknownPatientPresenters (it is useful for Backing Datagrid)
        /// </summary>
        public UnknownPatientPresenter DataGridSelectedItem
        {
            get
            {
                return dataGridSelectedItem;
            }
            set
            {
                // Changing the selection leaves modify mode. SelectedApp is notified because it is
                // derived from this value.
                if (IsModifyMode)
                {
                    IsModifyMode = false;
                }

                dataGridSelectedItem = value;
                OnPropertyChanged("SelectedApp");
            }
        }
        

        public bool IncludeFutureApps
        {
            get
            {
                return includeFutureApps;
            }

            set
            {
                // Every assignment fires a load, even when the value is unchanged.
                includeFutureApps = value;
                OnPropertyChanged("IncludeFutureApps");
                FireDataLoadEvent();
            }
        }

        /// <summary>
        /// Returns true if current app is not null and if app has unknown patient and GUI  is not in modify mode
        /// </summary>
        public bool IsModifyButtonEnabled => !isModifyMode;

        /// <summary>
        /// Returns true if edit mode of unknown patient form is already running
        /// </summary>
        public bool IsModifyMode
        {
            get
            {
                return isModifyMode;
            }

            set
            {
                // IsModifyButtonEnabled is the negation of this flag, so it is notified together
                // with it.
                isModifyMode = value;
                OnPropertyChanged("IsModifyMode");
                OnPropertyChanged("IsModifyButtonEnabled");
            }
        }

        /// <summary>
        /// Returns true when pacient edit form is visible
        /// </summary>
        public bool IsPatientEditFormVisible => true;

        /// <summary>
        /// Property for proxying the patient search object
        /// </summary>
        public IPatientSearchDataManager PatientSearch => parent.PatientSearchDataManager;

        public IPresenceConfig PresenceConfig => parent.PresenceConfig;

        /// <summary>
        /// Returns Appointment object that is selected in UnknownPatientPresenters (it is useful for updating selected patient)
        /// </summary>
        public Appointment SelectedApp
        {
            get
            {
                Appointment result = null;
                // Null when no row is selected; otherwise the appointment carried by the selected
                // presenter.
                if (DataGridSelectedItem != null && DataGridSelectedItem != null)
                {
                    result = DataGridSelectedItem.Data;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets and sets the actual selected Patient
        /// </summary>
        public Patient SelectedPatient
        {
            get
            {
                return selectedPatient;
            }

            set
            {
                // SelectedPatientName is derived from this value, so both names are raised.
                selectedPatient = value;
                OnPropertyChanged("SelectedPatient");
                OnPropertyChanged("SelectedPatientName");
            }
        }

        [Bindable(true)]
        public string SelectedPatientName
        {
            get
            {
                var selectedPatientName = string.Empty;
                if (SelectedPatient != null)
                {
                    selectedPatientName = SelectedPatient.Name;
                }
                return selectedPatientName;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets and sets the backing element for showing edit Unknown patient form 
        /// </summary>
        public UnknownPatientDetailModel UnknownPatientDetailModel
        {
            get
            {
                // Created lazily on first access, with this model as its parent.
                if (unknownPatientDetailModel == null)
                {
                    unknownPatientDetailModel = new UnknownPatientDetailModel(this);
                }

                return unknownPatientDetailModel;
            }

            set
            {
                unknownPatientDetailModel = value;
                OnPropertyChanged("UnknownPatientDetailModel");
            }
        }

        [Bindable(true)]
        public ObservableCollection<UnknownPatientPresenter> UnknownPatientPresenters
        {
            get
            {
                return unknownPatientPresenters;
            }

            set
            {
                unknownPatientPresenters = value;
                OnPropertyChanged("UnknownPatientPresenters");
            }
        }

        /// <summary>
        /// Part of the requests of unknown patient, returns array of calendar ids that was marked as tabs on the top of the calendar control.
        /// </summary>
        private Guid[] calenIds
        {
            get
            {
                // Null when the parent has no calendar selection; that null is passed unchanged
                // into the filter request.
                Guid[] result = null;

                if (parent.SelCalens != null)
                {
                    result = parent.SelCalens.Select(x => x.Id).ToArray();
                }

                return result;
            }
        }

        /// <summary>
        /// Returns true when Unknown Patient Detail Customization is turned on
        /// </summary>
        public bool UnknownPatientCustomization => true;

         [Bindable(true)]
        public DateTime StartDate
        {
            get { return startDate; }

            set
            {
                // No-op when unchanged. If the new start is after the end, the end moves with it,
                // so start ≤ end always holds. For example, a range of the 1st to the 10th with
                // start set to the 12th becomes the 12th to the 12th. Each change fires a load.
                if (startDate != value)
                {
                    if (value <= endDate)
                    {
                        startDate = value;
                        OnPropertyChanged("StartDate");
                    }
                    else
                    {
                        startDate = value;
                        endDate = value;
                        OnPropertyChanged("StartDate");
                        OnPropertyChanged("EndDate");
                    }

                    FireDataLoadEvent();
                }
            }
        }

        [Bindable(true)]
        public DateTime EndDate
        {
            get { return endDate; }

            set
            {
                // The mirror of StartDate: with a start on the 8th, setting the end to the 5th
                // moves both to the 5th.
                if (endDate != value)
                {
                    if (value >= startDate)
                    {
                        endDate = value;
                        OnPropertyChanged("EndDate");
                    } 
                    else
                    {
                        startDate = value;
                        endDate = value;
                        OnPropertyChanged("StartDate");
                        OnPropertyChanged("EndDate");
                    }

                    FireDataLoadEvent();
                }
            }
        }

        [Bindable(true)]
        public bool DataIsLoading
        {
            get { return dataIsLoading; }
            set
            {
                // Raises only on an actual change. loadDataFilter sets it true when a query starts
                // and false on the query's first result or failure.
                if (dataIsLoading != value)
                {
                    dataIsLoading = value;
                    OnPropertyChanged("DataIsLoading");
                }
            }
        }

        /// <summary>
        /// Method for closing the embedded unknown patient form
        /// </summary>
        public void Close()
        {
            // Leaves modify mode before asking the parent to close the embedded form.
            if (IsModifyMode)
            {
                IsModifyMode = false;
            }

            parent.CloseOpenedEmebededForm();
        }

        /// <summary>
        /// Method for discarding selected real patient
        /// </summary>
        public void DiscardSelectedRealPatient()
        {           
            SelectedPatient = null;
        }

        public void Dispose()
        {
            // The parent handler is detached first, so parent property changes can no longer
            // trigger loads during teardown.
            parent.PropertyChanged -= parent_PropertyChanged;
            if (subscription != null)
            {
                subscription.Dispose();
                subscription = null;
            }

            if (this.UnknownPatientDetailModel != null)
            {
                this.UnknownPatientDetailModel.Dispose();
                this.UnknownPatientDetailModel = null;
            }

            if (invalidatedDateSegmentRefssubscription != null)
            {
                invalidatedDateSegmentRefssubscription.Dispose();
                invalidatedDateSegmentRefssubscription = null;
            }

            if (loadTimerSubscription != null)
            {
                loadTimerSubscription.Dispose();
                loadTimerSubscription = null;
            }
        }

        /// <summary>
        /// Method for enquing g2patientdata request
        /// </summary>
        /// <param name="appId">App id</param>
        public void EnqueueG2CreatePatientDataRequest(string appId)
        {
            parent.EnqueueG2CreatePatientDataRequest(appId);
        }

        /// <summary>
        /// Fire Unknown Patient filter data load event
        /// </summary>
        public void FireDataLoadEvent()
        {
            // Snapshots the selected calendar ids and the current range at call time; later
            // changes need another call.
            this.loadUnknownPatientsFilterRequest.OnNext(new UnknownPatientsFilterRequestParams
            {
                calendars = calenIds,
                StartDate = this.startDate,
                EndDate = this.endDate
            });
        }

        public void Init(System.Windows.Threading.Dispatcher dispatcher)
        {
            // Must precede the subscription, since the subscriber and the merge helpers use this
            // dispatcher.
            this.dispatcher = dispatcher;

            // ObserveOn moves requests onto the dispatcher. Throttle drops any request followed by
            // another within 300 ms and passes on only the last of a burst, so dragging a date
            // picker yields one query. Switch drops the result of an older query once a newer one
            // starts: if the range changes twice a second apart and the first query is slower, its
            // result is discarded.
            subscription = loadUnknownPatientsFilterRequest
                .ObserveOn(dispatcher)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .Select(x => loadDataFilter(x))
                .Switch()
                .Subscribe((unknownPatientAppsServer) =>
                {
                    // Ensure the GUI is only updated by the UI thread
                    this.dispatcher.Invoke(() =>
                    {
                        // The calendar list supplies the id-to-name map used to label each row.
                        addDataPresentersByApps(unknownPatientAppsServer, this.parent.GetCalendars(false).ToArray());
                    });
                });

            // A Subject does not replay earlier requests, so the first load is fired only after
            // the pipeline is subscribed.
            FireDataLoadEvent();
        }

        /// <summary>
        /// Checks if unknown patient form is in modify mode and current patient is modified 
        /// </summary>
        /// <returns></returns>
        public bool IsCurrentDataChanged()
        {
            // True only in modify mode when the detail form reports changes.
            return IsModifyMode && UnknownPatientDetailModel.IsModified;
        }

        /// <summary>
        /// Method for setting edit mode to unknown patient form
        /// </summary>
        public void ModifyDetailOfSelectedApp()
        {
            IsModifyMode = true;
        }

        /// <summary>
        /// Method for saving changed data of unknown patient form. This method saves only app record. App will not be bound to AIS DB 
        /// </summary>
        public void SaveCurrentPatient()
        {
            // Two copies of the selected appointment are made: origApp is passed as the original
            // state and dirtyApp carries the edits. The label becomes the surname, then the
            // forename, separated by a space. ClickDoc appointments get their note built by a
            // separate formatter. Modify mode ends even when nothing is selected.
            if (this.SelectedApp != null)
            {
                // APP must be synchronized
                var origApp = new Appointment(this.DataGridSelectedItem.Data);
                var dirtyApp = new Appointment(this.DataGridSelectedItem.Data);
                
                dirtyApp.WebSynchronized = false;
                dirtyApp.Label = string.Format("{0} {1}", UnknownPatientDetailModel.SureName, UnknownPatientDetailModel.ForeName);

                if (origApp.Source == AppointmentSource.ClickDoc)
                {
                    dirtyApp.Note = UnknownPatientDetailModel.GetNoteWithFormatedDataByClickDoc();
                }
                else
                {
                    dirtyApp.Note = UnknownPatientDetailModel.GetNoteWithFormatedData();
                }

                SaveAppAndRefreshDataGrid(origApp, dirtyApp);
            }

            IsModifyMode = false;
        }

        /// <summary>
        /// Method for saving current selected patient data and then enquing his registration to ais 
        /// </summary>
        public void SaveCurrentPatientToAis()
        {
            // Requires a selected appointment. The id is captured before saving, because saving
            // removes the selected row and starts a reload.
            var appId = SelectedApp.Id.ToString();
            SaveCurrentPatient();
            parent.EnqueueG2CreatePatientDataRequest(appId);
        }

        public string GetPatientIdByRc(string patientRc)
        {
            return parent.GetPatientIdByRc(patientRc);
        }

        /// <summary>
        /// Method for save Selected real patient into Selected App
        /// </summary>
        public void SaveSelectedRealPatientToApp()
        {
            // Does nothing without a selected real patient. The appointment's patient list is
            // replaced by that single patient, and its label becomes the patient's name. The note
            // is rewritten only for ClickDoc appointments. Modify mode and the patient choice are
            // cleared even when no appointment is selected.
            if (SelectedPatient != null)
            {
                if (SelectedApp != null)
                {
                    var origApp = new Appointment(SelectedApp);
                    var dirtyApp = new Appointment(SelectedApp);
                    dirtyApp.WebSynchronized = false;
                    dirtyApp.Patients = new List<Patient> { SelectedPatient };
                    dirtyApp.Label = SelectedPatient.Name;

                    if (origApp.Source == AppointmentSource.ClickDoc)
                    {
                        dirtyApp.Note = UnknownPatientDetailModel.GetNoteWithFormatedDataByClickDoc();
                    }

                    SaveAppAndRefreshDataGrid(origApp, dirtyApp);
                }

                if (IsModifyMode)
                {
                    IsModifyMode = false;
                }

                DiscardSelectedRealPatient();
            }
        }

        /// <summary>
        /// Method for selecting appointment in main calendar control. Appointment is automatically displayed. 
        /// </summary>
        public void SelectAppointmentInCalendarCtnl()
        {
            if (SelectedApp != null)
            {
                parent.SelectAppointment(SelectedApp);
            }
        }

        /// <summary>
        /// Method for adding resulted collection of appointments into UnknownPatientPresenters list
        /// </summary>
        /// <param name="appsList">List of appointments</param>
        /// <param name="calendars">List of calendars</param>
        private void addDataPresentersByApps(IEnumerable<Appointment> appsList, Calendar[] calendars)
        {
            // Runs inside dispatcher.Invoke from the pipeline, and creates the collection on the
            // first load.
            if (UnknownPatientPresenters == null)
            {
                UnknownPatientPresenters = new ObservableCollection<UnknownPatientPresenter>();
            }

            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|calendars is null?:{2}|calendars length:{3}| ", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendars == null, calendars.Length));
            // Calendar ids must be unique, because ToDictionary throws on a duplicate key.
            var calendarsDict = calendars.ToDictionary(x => x.Id, y => y.Name);
            foreach (var keyValuePair in calendarsDict)
            {
                Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|key:{2}|value:{3}| ", ssIntf.DisplayName, DateTime.Now.ToString("o"), keyValuePair.Key, keyValuePair.Value));
            }
            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|V8", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|applist==null:{2}", ssIntf.DisplayName,DateTime.Now.ToString("o"),appsList == null));

            // A null list, as produced by a failed query, leaves the current rows untouched.
            if (appsList == null)
            {
                return;
            }
            
            foreach (var appointment in appsList)
            {
                Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|appId:{2}|calId:{3}|label:{4}|date:{5} ", ssIntf.DisplayName, DateTime.Now.ToString("o"), appointment.Id, appointment.CalendarId, appointment.Label, appointment.Date));
            }


            // Mapping appointment to presenter
            var newItemsResult = appsList.OrderBy(x => x.Date).Select(
                    x => new UnknownPatientPresenter(x, calendarsDict.ContainsKey(x.CalendarId) ? calendarsDict[x.CalendarId] : string.Empty));

           
            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK1 PASSED OK", ssIntf.DisplayName,DateTime.Now.ToString("o")));
            // Set difference between existed presenter & new items
            var unknownPatientPresentersArray = UnknownPatientPresenters.ToArray();
            var resultQueue = new Queue<UnknownPatientPresenter>();
            foreach (var unknownPatientPresenter in unknownPatientPresentersArray)
            {
                if (!newItemsResult.Contains(unknownPatientPresenter, new UnknownPatientPresenterComparerById()))
                {
                    resultQueue.Enqueue(unknownPatientPresenter);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK2 PASSED OK", ssIntf.DisplayName,DateTime.Now.ToString("o")));
            // Remove unused items from model
            foreach (var itemToRemove in resultQueue)
            {
                removePresenterFromObservableCollection(itemToRemove);
            }

            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK3 PASSED OK", ssIntf.DisplayName,DateTime.Now.ToString("o")));
            // Update data
            foreach (var presenter in newItemsResult)
            {
                addPresenterToObservableCollection(presenter);
            }

            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK4 PASSED OK", ssIntf.DisplayName,DateTime.Now.ToString("o")));
        }

        private void addPresenterToObservableCollection(UnknownPatientPresenter item)
        {
            /* Ensure the GUI is only updated by the UI thread */
            dispatcher.Invoke(() =>
            {
                // Skips any presenter whose Id is already listed, so repeated loads do not
                // duplicate rows.
                if (UnknownPatientPresenters.Where(x => x.Id == item.Id).Count() == 0)
                {
                    UnknownPatientPresenters.Add(item);
                }
            });
        }

        private IObservable<Appointment[]> loadData(UnknownPatientsRequestParams data)
        {
            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|loadData|{1}|cals:{2}|includeFuture:{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), data.calendars == null ? "null" : string.Join(";", data.calendars), data.includeFuture));

            // A failed query is turned into a single null result, so downstream sees a value
            // instead of an error.
            return parent.GetAppointmentsWithUnknownPatientObservable(data.calendars, data.includeFuture)
              .Catch((Exception ex) =>
              {
                  Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|GETAppointmentsWithUnknownPatien FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));
                  return Observable.Return((Appointment[])null);
              });
        }
        
        private IObservable<Appointment[]> loadDataFilter(UnknownPatientsFilterRequestParams data)
        {
            Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|loadDataFilter|{1}|cals:{2}|startDate:{3}|endDate:{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), data.calendars == null ? "null" : string.Join(";", data.calendars), data.StartDate, data.EndDate));
            this.DataIsLoading = true;

            // Errors are converted into one null result, because an error reaching Switch would
            // end the whole load pipeline. DataIsLoading is reset on both the first value and on
            // failure.
            return parent.GetAppointmentsWithUnknownPatientFilterObservable(data.calendars, data.StartDate, data.EndDate)
                .Do(s =>
                {
                    this.DataIsLoading = false;
                })
                .Catch((Exception ex) =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled ,string.Format("[{0}]|GetAppointmentsWithUnknownPatientFilterObservable FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));
                    this.DataIsLoading = false;
                    return Observable.Return((Appointment[])null);
                });
        }
        
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps it from changing between the null check and the
            // call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in the calendar selection reloads the list; a layout change makes bindings
            // re-read DataGridHeight.
            if (e.PropertyName == "SelCalens")
            {
                FireDataLoadEvent();
            }

            if (e.PropertyName == "MainWindowLayout")
            {
                OnPropertyChanged("DataGridHeight");
            }
        }

        /// <summary>
        /// Remove item from the model UnknownPatientPresenters
        /// </summary>
        /// <param name="item">removed item</param>
        private void removePresenterFromObservableCollection(UnknownPatientPresenter item)
        {
            /* Ensure the GUI is only updated by the UI thread */
            dispatcher.Invoke(() =>
            {
                // Removing an item that is not in the collection leaves it unchanged.
                UnknownPatientPresenters.Remove(item);
            });
        }
        
        /// <summary>
        /// Save appointment and refresh datagrid of unknown patient form. Appointment will not be bund to AIS DB
        /// </summary>
        /// <param name="origApp">original appointment values</param>
        /// <param name="dirtyApp">modified app values</param>
        private void SaveAppAndRefreshDataGrid(Appointment origApp, Appointment dirtyApp)
        {
            // The parent gets the edited appointment first and the original second. The selected
            // row is removed at once, and the reload brings it back if the appointment still
            // matches the filter.
            this.parent.SetAppointment(dirtyApp, origApp);
            removePresenterFromObservableCollection(this.DataGridSelectedItem);
            FireDataLoadEvent();
        }

        /// <summary>
        /// Class for start yield method
        /// </summary>
        private class UnknownPatientsRequestParams
        {
            /// <summary>
            /// Calendar ids for loadData; null stands for no calendar selection.
            /// </summary>
            public Guid[] calendars;

            public bool includeFuture;
        }

        private class UnknownPatientsFilterRequestParams
        {
            /// <summary>
            /// Null when the parent had no selected calendars at the time of the request.
            /// </summary>
            public Guid[] calendars;
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
        }
    }
}
