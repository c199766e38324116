/*
 * Keeps a list of online-booked appointments awaiting approval in sync with the server and passes
 * staff actions on a selected row to the parent. Load requests go into a subject that Init wires
 * to the dispatcher: they are throttled, and a newer request switches away from an older in-flight
 * load. The result is merged into the bound presenter collection by appointment Id. Reloads are
 * triggered by Init, by changes to the selected calendars, by accept and reject, and by a
 * five-second timer that reloads only after the parent reports invalidated date segments.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EBooking
{
    /// <summary>
    /// View model for the embedded approval list, acting as parent for the detail model. Init must
    /// run before any call that adds or removes presenters, because those marshal through the
    /// dispatcher it stores.
    /// </summary>
    public class ClickDocAppForApprovalSumEmbededFormModel : INotifyPropertyChanged, IClickDocAppForApprovalDetailModelParent, IDisposable
    {
        /// <summary>
        /// Trace switch named after the lowercased class name, with a default value of "1", so
        /// tracing is on unless configuration turns it off.
        /// </summary>
        static readonly BooleanSwitch ssIntf = new BooleanSwitch(typeof(ClickDocAppForApprovalSumEmbededFormModel).Name.ToLowerInvariant(), String.Concat("Protokoluje rozhranni ", typeof(ClickDocAppForApprovalSumEmbededFormModel).ToString()), "1");

        public ClickDocAppForApprovalSumEmbededFormModel(IClickDocAppForApprovalSumEmbededFormModelParent parent)
        {
            this.parent = parent;

            this.parent.PropertyChanged += parent_PropertyChanged;

            // Each invalidation only sets the dirty flag, so a burst of them between timer ticks
            // costs one reload. Errors are traced, and after one the sequence stops marking the
            // list dirty.
            this.invalidatedDateSegmentRefssubscription = this.parent.InvalidatedDateSegmentRefs.Subscribe(
                dummy => {
                    this.isDirty = true;
                },
                ex => {
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|invalidatedDateSegmentRefs.EX|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
                }
            );

            // Runs on a timer thread every 5 seconds. For example, three invalidations within one
            // interval lead to a single FireDataLoadEvent on the next tick. The flag is cleared
            // before firing, so an invalidation arriving during the load schedules another one.
            this.loadTimerSubscription = Observable.Interval(TimeSpan.FromSeconds(5d))
                .Subscribe(_ => {
                    if (this.isDirty)
                    {
                        this.isDirty = false;
                        FireDataLoadEvent();
                    }
                }
                );

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double DataGridHeight
        {
            get
            {
                // Fallback height used when no window geometry is known or the computed space is
                // too small.
                double datagridHeight = 100;
                int oneRowHeight = 25;//vyska radky

                // In fullscreen, the grid gets the monitor working-area height minus a fixed 705
                // pixels and one row. For example, a working area from 0 to 1040 gives 1040 - 705
                // - 25 = 310.
                if (parent.MainWindowStateConfig.IsFullscreen != null)
                {
                    if (parent.MainWindowStateConfig.IsFullscreen.HasValue == true)
                    {
                        if (parent.MainWindowStateConfig.IsFullscreen.Value == true)
                        {
                            if (parent.MainWindowStateConfig.MonitorWorkingAreaY1 != null && parent.MainWindowStateConfig.MonitorWorkingAreaY2 != null)
                            {
                                datagridHeight = (parent.MainWindowStateConfig.MonitorWorkingAreaY2.Value -
                                                 parent.MainWindowStateConfig.MonitorWorkingAreaY1.Value);
                                datagridHeight = datagridHeight - 705 - oneRowHeight;
                                // Any result under 50, for example 700 - 705 - 25 = -30, falls
                                // back to 100 rather than producing a tiny or negative height.
                                if (datagridHeight < 50) { datagridHeight = 100; }
                                return datagridHeight;
                            }
                        }

                    }
                }

                // Windowed mode uses the window height with a 665-pixel fixed part. For example, a
                // height of 900 gives 900 - 665 - 25 = 210. If either coordinate is missing, the
                // height stays at 100.
                if (parent.MainWindowStateConfig.WindowY2 != null && parent.MainWindowStateConfig.WindowY1 != null)
                {
                    //chova se jako fullscreen, ovsem vnitrní velikost se odecita od staré pevný velikosti. Kdyby velikost nebyla zadaná
                    // změní se na nastavení na 100
                    datagridHeight = (parent.MainWindowStateConfig.WindowY2.Value -
                                          parent.MainWindowStateConfig.WindowY1.Value);
                    datagridHeight = datagridHeight - 665 - oneRowHeight;
                    if (datagridHeight < 50) { datagridHeight = 100; }
                }

                return datagridHeight;
            }
        }

        public ClickDocAppForApprovalPresenter DataGridSelectedItem
        {
            get { return this.dataGridSelectedItem; }
            set
            {
                this.dataGridSelectedItem = value;
                {
                    // Selecting any row switches to modify mode, and clearing the selection leaves
                    // it.
                    this.IsModifyMode = (value != null) ? true : false;
                }
                // Bindings listening for SelectedApp are refreshed here, because SelectedApp is
                // derived from this selection.
                OnPropertyChanged("SelectedApp");
            }
        }

        public bool IsModifyMode
        {
            get { return this.isModifyMode; }
            set
            {
                this.isModifyMode = value;
                this.OnPropertyChanged("IsModifyMode");
            }
        }

        /// <summary>
        /// Appointment behind the selected row, or null when nothing is selected. All patient and
        /// approval actions below rely on it.
        /// </summary>
        public Appointment SelectedApp
        {
            get
            {
                Appointment app = null;

                if (this.DataGridSelectedItem != null)
                {
                    if (this.DataGridSelectedItem != null)
                    {
                        app = this.DataGridSelectedItem.Data;
                    }
                }

                return app;
            }
        }

        public bool ViewNoteLightVersion
        {
            get { return parent.ViewNoteLightVersion; }
            set { parent.ViewNoteLightVersion = value; }
        }

        public bool ForbidClickDocAppApproval
        {
            get { return this.parent.ForbidClickDocAppApproval; }
        }

        public ClickDocAppForApprovalDetailModel ClickDocAppForApprovalDetailModel
        {
            get
            {
                // Created on first access and handed this instance as its parent.
                return this.clickDocAppForApprovalDetailModel ?? (this.clickDocAppForApprovalDetailModel = new ClickDocAppForApprovalDetailModel(this));
            }
            set
            {
                this.clickDocAppForApprovalDetailModel = value;
                this.OnPropertyChanged("ClickDocAppForApprovalDetailModel");
            }
        }

        [Bindable(true)]
        public ObservableCollection<ClickDocAppForApprovalPresenter> ClickDocAppForApprovalPresenters
        {
            get
            {
                return this.clickDocAppForApprovalPresenters;
            }
            set
            {
                this.clickDocAppForApprovalPresenters = value;
                this.OnPropertyChanged("ClickDocAppForApprovalPresenters");
            }
        }

        /// <summary>
        /// Ids of the parent's selected calendars, or null when it has none. The null is passed on
        /// unchanged in the load request.
        /// </summary>
        Guid[] calenIds
        {
            get
            {
                Guid[] idsArray = null;
                if (this.parent.SelCalens != null)
                {
                    idsArray = this.parent.SelCalens.Select(x => x.Id).ToArray();
                }
                return idsArray;
            }
        }

        /// <summary>
        /// Looks only among the selected calendars, so it returns null when the appointment's
        /// calendar is not selected or nothing is selected.
        /// </summary>
        public Calendar GetSelectedAppCalendar()
        {
            Calendar selectedCalen = null;

            if (this.SelectedApp != null)
            {
                    Guid selectedAppCalendarId = this.SelectedApp.CalendarId;

                    if (this.parent.SelCalens != null)
                    {
                        selectedCalen =
                            this.parent.SelCalens.Where(itm => itm.Id == selectedAppCalendarId)
                                .FirstOrDefault();
                    }                
            }

            return selectedCalen;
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
                // Raises a notification only on an actual change, so repeated sets from the load
                // pipeline do not flood the UI.
                if (dataIsLoading != value)
                {
                    dataIsLoading = value;
                    OnPropertyChanged("DataIsLoading");
                }
            }
        }


        /// <summary>
        /// Leaves modify mode first so bindings see the form as idle, then asks the parent to close
        /// the embedded form.
        /// </summary>
        public void Close()
        {
            if (this.IsModifyMode)
            {
                this.IsModifyMode = false;
            }

            this.parent.CloseOpenedEmebededForm();
        }

        public void Dispose()
        {
            // Detaches from the parent first, so a late SelCalens change cannot fire a request
            // into a pipeline being torn down.
            this.parent.PropertyChanged -= parent_PropertyChanged;

            if (this.subscription != null)
            {
                this.subscription.Dispose();
                this.subscription = null;
            }

            if (this.ClickDocAppForApprovalDetailModel != null)
            {
                this.ClickDocAppForApprovalDetailModel.Dispose();
                this.ClickDocAppForApprovalDetailModel = null;
            }

            if (this.invalidatedDateSegmentRefssubscription != null)
            {
                this.invalidatedDateSegmentRefssubscription.Dispose();
                this.invalidatedDateSegmentRefssubscription = null;
            }

            if (this.loadTimerSubscription != null)
            {
                this.loadTimerSubscription.Dispose();
                this.loadTimerSubscription = null;
            }

        }

        /// <summary>
        /// Pushes a request carrying the currently selected calendar Ids. The subject does not
        /// replay, so requests sent before Init subscribes, including early timer ticks, are lost.
        /// </summary>
        public void FireDataLoadEvent()
        {
            this.loadClickDocAppsForApprovalRequest.OnNext(new ClickDocAppsForApprovalRequestParams
                {
                    calendars = this.calenIds,
                });
        }

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            // Requests are throttled for 300 ms, so a quick series of triggers yields one load.
            // Switch drops the result of an older load once a newer request starts.
            this.subscription = this.loadClickDocAppsForApprovalRequest
                .ObserveOn(dispatcher)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .Select(x =>
                {
                    return this.loadData(x);
                }).Switch()
                .Subscribe(clickDocAppForApprovalServer =>
                {
                    this.dispatcher.Invoke(() =>
                    {
                         // Presenters are labelled using all calendars from the parent, not only
                         // the selected ones, so names resolve even for calendars outside the
                         // current selection.
                         addDataPresentersByApps(clickDocAppForApprovalServer,this.parent.GetCalendars(false).ToArray());
                    });
                });

            // Initial load, sent after the subscription exists so it is not lost.
            this.FireDataLoadEvent();
        }

        //otevre se karta pacienta v hlavni obrazovce
        public void PatientOpenForCurrentClickDocAppForApproval(out string messageForDisplay)
        {
            // The message stays null on success. Otherwise it explains which precondition failed:
            // no selected booking, no linked patient, or a patient without an identifier.
            messageForDisplay = null;

            if(this.SelectedApp != null)
            {
                var clickDocAppId = this.SelectedApp.Id;
                // Reloads the appointment from the parent by Id to read its current patient links.
                // Only the first linked patient is opened.
                var appServer = parent.GetAppointmentById(clickDocAppId);
                if (appServer.Patients != null && appServer.Patients.Count > 0)
                {
                    var patientId = appServer.Patients.First().PatientAisId;
                    if (!string.IsNullOrEmpty(patientId))
                    {
                        this.parent.EnqueueG2OpenPatientDataRequest(patientId);
                    }
                    else
                    {
                        messageForDisplay = "Nelze otevřít kartu pacienta.\nPacient nenalezen.";
                    }
                }
                else
                {
                    messageForDisplay = "Nelze otevřít kartu pacienta.\nObjednávka není propojena s pacientem z Vaší kartotéky.";
                }
            }
            else
            {
                messageForDisplay = "Nelze otevřít kartu pacienta.\nNení vybrána žádná objednávka.";
            }
        }

        /// <summary>
        /// Same checks and messages as opening the patient record, but it queues a request to take
        /// the patient's data instead of opening the record.
        /// </summary>
        public void PatientTakeForCurrentClickDocAppForApproval(out string messageForDisplay)
        {
            messageForDisplay = null;

            if (this.SelectedApp != null)
            {
                Guid clickDocAppId = this.SelectedApp.Id;
                var appServer = parent.GetAppointmentById(clickDocAppId);
                if (appServer.Patients != null && appServer.Patients.Count > 0)
                {
                    var patientId = appServer.Patients.First().PatientAisId;
                    if (!string.IsNullOrEmpty(patientId))
                    {
                        this.parent.EnqueueG2TakePatientDataRequest(patientId);
                    }
                    else
                    {
                        messageForDisplay = "Nelze zobrazit informace o pacientovi.\nPacient nenalezen.";
                    }
                }
                else
                {
                    messageForDisplay = "Nelze zobrazit informace o pacientovi.\nObjednávka není propojena s pacientem z Vaší kartotéky.";
                }
            }
            else
            {
                messageForDisplay = "Nelze zobrazit informace o pacientovi.\nNení vybrána žádná objednávka.";
            }
        }

        /// <summary>
        /// Does nothing when no row is selected. Otherwise it rejects through the parent with the
        /// given reason and then refreshes the list.
        /// </summary>
        public void RejectCurrentClickDocAppForApproval(string reason)
        {
            if(this.SelectedApp != null)
            {
                Guid clickDocAppId = this.SelectedApp.Id;
                parent.RejectCurrentClickDocAppForApproval(clickDocAppId, reason);
                this.RefreshDataGrid();
            }
            
        }

        /// <summary>
        /// Does nothing when no row is selected. Otherwise it accepts through the parent and then
        /// refreshes the list.
        /// </summary>
        public void AcceptCurrentClickDocAppForApproval()
        {
            if (this.SelectedApp != null)
            {
                Guid clickDocAppId = this.SelectedApp.Id;
                parent.AcceptCurrentClickDocAppForApproval(clickDocAppId);
                this.RefreshDataGrid();
            }
        }

        public void SelectAppointmentInCalendarCtnl()
        {
            if (this.SelectedApp != null)
            {
                this.parent.SelectAppointment(this.SelectedApp);
            }
        }

        /// <summary>
        /// Merges a loaded result into the existing collection rather than replacing it, so bound
        /// rows and the selection survive a reload. A null list, which is what a failed load
        /// delivers, leaves the current rows untouched.
        /// </summary>
        private void addDataPresentersByApps(IEnumerable<Appointment> appsList, Calendar[] calendars)
        {
            if (this.ClickDocAppForApprovalPresenters == null)
            {
                this.ClickDocAppForApprovalPresenters = new ObservableCollection<ClickDocAppForApprovalPresenter>();
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|calendars is null?:{2}|calendars length:{3}| ", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendars == null, calendars.Length));

            // ToDictionary throws on duplicate calendar Ids, so each calendar Id must be unique.
            Dictionary<Guid, string> calendarsDict = calendars.ToDictionary(x => x.Id, y => y.Name);

            Dictionary<Guid, string> calendarsShortDict = calendars.ToDictionary(x => x.Id, y => y.ShortName);

            foreach (var kv in calendarsDict)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|key:{2}|value:{3}| ", ssIntf.DisplayName, DateTime.Now.ToString("o"), kv.Key, kv.Value));
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|V8", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|applist==null:{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), appsList == null));

            if (appsList == null)
            {
                return;
            }

            foreach (var itm in appsList)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|appId:{2}|calId:{3}|label:{4}|date:{5} ", ssIntf.DisplayName, DateTime.Now.ToString("o"), itm.Id, itm.CalendarId,itm.Label, itm.Date));
            }

            // This query is lazy and is re-enumerated for every Contains check and again in the
            // add loop, creating fresh presenter objects each time. Matching therefore goes by Id,
            // not by reference.
            IEnumerable<ClickDocAppForApprovalPresenter> dataPresenters =
                appsList.OrderBy(x => x.Date)
                .Select(x => new ClickDocAppForApprovalPresenter(
                        x,
                        calendarsDict.ContainsKey(x.CalendarId) ? calendarsDict[x.CalendarId] : string.Empty,
                        calendarsShortDict.ContainsKey(x.CalendarId) ? calendarsShortDict[x.CalendarId] : string.Empty)
                    );

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK1 PASSED OK", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            // Removals are collected against a snapshot first, because removing while enumerating
            // the live collection would throw.
            var existingDataPresenters = this.ClickDocAppForApprovalPresenters.ToArray();

            Queue<ClickDocAppForApprovalPresenter> removeDataPresenters = new Queue<ClickDocAppForApprovalPresenter>();
            // For example, existing {A, B} and loaded {B, C}: A is removed, B keeps its existing
            // presenter, and C is appended. The result is {B, C}.
            foreach (var itm in existingDataPresenters)
            {
                if (!dataPresenters.Contains(itm, new ClickDocAppForApprovalPresenterComparerById()))
                {
                    removeDataPresenters.Enqueue(itm);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK2 PASSED OK", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            foreach (var itm in removeDataPresenters)
            {
                this.removePresenterFromObservableCollection(itm);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK3 PASSED OK", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            // New rows are appended in date order after the kept ones. Existing rows are never
            // reordered or replaced, so their calendar names stay as first computed.
            foreach (var itm in dataPresenters)
            {
                this.addPresenterToObservableCollection(itm);
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|addDataPresentersByApps|{1}|CHCK4 PASSED OK", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// The Id check makes the add idempotent. Invoke runs synchronously, also when already on
        /// the dispatcher thread.
        /// </summary>
        private void addPresenterToObservableCollection(ClickDocAppForApprovalPresenter item)
        {
            this.dispatcher.Invoke(() =>
            {
                if (this.ClickDocAppForApprovalPresenters
                    .Where(x => x.Id == item.Id).Count() == 0)
                {
                    this.ClickDocAppForApprovalPresenters.Add(item);
                }
            });
        }

        /// <summary>
        /// Marks loading before the call and clears the flag when a result arrives or the call
        /// fails. A failure is traced and converted into a single null result, so the outer
        /// pipeline keeps running for later requests.
        /// </summary>
        private IObservable<Appointment[]> loadData(ClickDocAppsForApprovalRequestParams data)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|loadDataFilter|{1}|cals:{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), data.calendars != null ? string.Join(";", data.calendars) : "null"));
            this.DataIsLoading = true;

            return parent.GetClickDocAppsForApprovalObservable(data.calendars)
                .Do(s =>
                {
                    this.DataIsLoading = false;

                })
                  .Catch((Exception ex) =>
                {
                        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|GetClickDocAppsForApprovalObservable FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));

                        this.DataIsLoading = false;

                    return Observable.Return<Appointment[]>(null);
                });
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A new calendar selection triggers a reload. A layout change only re-notifies
        /// DataGridHeight, whose getter recomputes from the parent's window state.
        /// </summary>
        void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelCalens")
            {
                this.FireDataLoadEvent();
            }

            if(e.PropertyName == "MainWindowLayout")
            {
                this.OnPropertyChanged("DataGridHeight");
            }
        }

        private void removePresenterFromObservableCollection(ClickDocAppForApprovalPresenter item)
        {
            this.dispatcher.Invoke(() =>
            {
                this.ClickDocAppForApprovalPresenters.Remove(item);
            });
        }

        /// <summary>
        /// Removes the acted-on row immediately so it disappears before the reload confirms it. The
        /// reload then reconciles the rest.
        /// </summary>
        private void RefreshDataGrid()
        {
            removePresenterFromObservableCollection(this.DataGridSelectedItem);
            this.FireDataLoadEvent();
        }

        ClickDocAppForApprovalPresenter dataGridSelectedItem;
        Dispatcher dispatcher;
        /// <summary>
        /// Entry point of the load pipeline. Every reload trigger goes through this subject.
        /// </summary>
        readonly Subject<ClickDocAppsForApprovalRequestParams> loadClickDocAppsForApprovalRequest = new Subject<ClickDocAppsForApprovalRequestParams>();
        IDisposable invalidatedDateSegmentRefssubscription;
        bool isModifyMode = false;
        bool dataIsLoading = false;
        IClickDocAppForApprovalSumEmbededFormModelParent parent;
        IDisposable subscription;
        ClickDocAppForApprovalDetailModel clickDocAppForApprovalDetailModel;
        ObservableCollection<ClickDocAppForApprovalPresenter> clickDocAppForApprovalPresenters;
        IDisposable loadTimerSubscription;
        /// <summary>
        /// Written by the invalidation subscription and read and cleared on the timer thread, so it
        /// is volatile so that each thread sees the other's writes.
        /// </summary>
        volatile bool isDirty;

        private class ClickDocAppsForApprovalRequestParams
        {
            public Guid[] calendars;

        }
    }

    /// <summary>
    /// Read-only row wrapper that pairs an appointment with its calendar's full and short names for
    /// display.
    /// </summary>
    public class ClickDocAppForApprovalPresenter
    {
        public ClickDocAppForApprovalPresenter(Appointment data, string calendar, string calendarShort)
        {
            this.data = data;
            this.calendar = calendar;
            this.calendarShort = calendarShort;
        }

        public String Calendar
        {
            get
            {
                return this.calendar;
            }
        }

        public String CalendarShort
        {
            get
            {
                return this.calendarShort;
            }
        }

        public Appointment Data
        {
            get
            {
                return this.data;
            }
        }

        /// <summary>
        /// Identity used when merging rows on reload.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.Data.Id;
            }
        }

        public bool IsAppFromWeb
        {
            get
            {
                // Covers both online booking and kiosk bookings.
                return this.Data.Source == AppointmentSource.BOOKING || this.Data.Source == AppointmentSource.KIOSK;
            }
        }


        public String Label
        {
            get
            {
                return this.data.Label;
            }
        }

        public String Activity
        {
            get
            {
                return this.data.Activity;
            }
        }

        public String Note
        {
            get
            {
                return this.Data.Note.Trim();
            }
        }

        public String NoteShort
        {
            get
            {
                // Notes longer than 15 characters are cut. For example, a 20-character note
                // becomes its first 15 characters followed by " ...". Shorter notes are shown
                // whole.
                int limit = 15;

                String noteShort = String.Empty;

                if (this.Note.Trim().Length > limit)
                {
                    noteShort = $"{this.Data.Note.Substring(0, limit)} ...";
                }
                else
                {
                    noteShort = this.Note.Trim();
                }

                return noteShort;
            }
        }
        
        public DateTime StartDate
        {
            get
            {
                return this.Data.Date;                
            }
        }

        public String ToolTipRow
        {
            get
            {
                
                // Multi-line tooltip: label, date as day.month.year without leading zeros plus
                // begin time, calendar name, and trimmed note.
                return $"{this.Data.Label}\n{this.Data.Date:d.M.yyyy} {this.Data.BeginTime}\n{this.Calendar}\n{this.Data.Note.Trim()}";
            }
        }

        private string calendar;

        private string calendarShort;

        private Appointment data;
    }
}
