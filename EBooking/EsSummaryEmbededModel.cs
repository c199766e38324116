/*
 * The eServices summary in the embedded area of the main window: the appointments booked online
 * (web and ClickDoc) in the active calendars between two dates, read by GetAppointmentsByXml
 * (esHistoryAppointments, every status; the server marks each one requested, accepted,
 * auto_accepted or cancelled). The quick filters (EsSummaryFiltersModel) count the rows of each
 * request status and sum their minutes by presence; the list shows the rows of the chosen status.
 * It reloads when the dates or the active calendars change and when the pending-requests button
 * is clicked; a double click on a row shows the appointment in the calendar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using cz.valvivex.com.EBooking;
using EBooking.ClickDoc;

namespace EBooking
{
    /// <summary>
    /// Holds each loaded appointment as a pair of its request status, worked out once in refresh,
    /// and its row presenter. The status and presence filters are applied only when the rows are
    /// read, so changing a filter never queries the server again.
    /// </summary>
    public class EsSummaryEmbededModel : IQuickFiltersModelParent, IPatientAppPresenterParent, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Named after the class name in lower case; the default value "1" turns the trace on
        /// unless configuration turns it off.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EsSummaryEmbededModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EsSummaryEmbededModel), "1");

        private readonly IEsSummaryEmbededModelParent parent;
        /// <summary>
        /// Set by Init; button clicks from the pending-requests observable are queued onto this
        /// dispatcher.
        /// </summary>
        private Dispatcher dispatcher;
        private IDisposable pendingAppsSubscription;
        /// <summary>
        /// Replaced as a whole by each refresh, which disposes the presenters of the list it
        /// replaces.
        /// </summary>
        private List<KeyValuePair<EsFilterTypeEnum, PatientAppPresenter>> rows = new List<KeyValuePair<EsFilterTypeEnum, PatientAppPresenter>>();
        private DateTime startDate;
        private DateTime endDate;
        private EsFilterTypeEnum esFilterType = EsFilterTypeEnum.none;
        private FilterTypeEnum quickFilterType = FilterTypeEnum.None;

        public EsSummaryEmbededModel(IEsSummaryEmbededModelParent parent)
        {
            this.parent = parent;
            this.parent.PropertyChanged += parent_PropertyChanged;
            // The default range starts at today's midnight and ends at midnight seven days on, so
            // a model created during day 10 asks for day 10 to day 17.
            startDate = DateTime.Now.Date;
            endDate = DateTime.Now.Date.AddDays(7);
            // Nothing is loaded yet: the rows stay empty until Init calls refresh.
            QuickFiltersModel = new EsSummaryFiltersModel(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EsSummaryFiltersModel QuickFiltersModel { get; }

        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                // Setting the same date again does not reload; each real change queries the server
                // at once, on the calling thread.
                if (startDate != value)
                {
                    startDate = value;
                    OnPropertyChanged(nameof(StartDate));
                    refresh();
                }
            }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                if (endDate != value)
                {
                    endDate = value;
                    OnPropertyChanged(nameof(EndDate));
                    refresh();
                }
            }
        }

        /// <summary>Request status of the listed rows; none lists all, accepted includes auto_accepted.</summary>
        public EsFilterTypeEnum EsFilterType
        {
            get { return esFilterType; }
            set
            {
                // There is no equality check, so setting the same status again still raises both
                // notifications.
                esFilterType = value;
                OnPropertyChanged(nameof(EsFilterType));
                // Raising this makes the list rebind and read the filtered rows again.
                OnPropertyChanged(nameof(AppPresenters));
            }
        }

        /// <summary>Presence of the listed rows (None lists all).</summary>
        public FilterTypeEnum SetQuickFilterType
        {
            get { return quickFilterType; }
            set
            {
                quickFilterType = value;
                OnPropertyChanged(nameof(SetQuickFilterType));
                OnPropertyChanged(nameof(AppPresenters));
            }
        }

        public List<PatientAppPresenter> AppPresenters
        {
            get
            {
                // Builds a new list on each read, keeping the date and begin-time order that
                // refresh gave the rows.
                return rows.Where(r => matches(esFilterType, r.Key) && matches(quickFilterType, r.Value)).Select(r => r.Value).ToList();
            }
        }

        /// <summary>
        /// Always visible, so the minute sums are always shown.
        /// </summary>
        public Visibility DurationSumVisibility => Visibility.Visible;

        /// <summary>
        /// Read through to the parent's presence config; parent_PropertyChanged forwards changes of
        /// these two settings under the same names.
        /// </summary>
        public bool MarkNotPresentButExcusedPatients => parent.PresenceConfig.MarkNotPresentButExcusedPatients;

        public bool MarkNotPresentNotExcusedPatients => parent.PresenceConfig.MarkNotPresentNotExcusedPatients;

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            // When the parent offers no pending-requests observable, nothing is subscribed and
            // only the load below happens.
            pendingAppsSubscription = parent.PendingAppsButtonClickedObservable?.Subscribe(x => this.dispatcher.BeginInvoke(new Action(refresh)));
            // Loads the rows at once on the calling thread.
            refresh();
        }

        public int GetFilterCount(EsFilterTypeEnum type)
        {
            // Ignores the presence filter, so each status button counts every presence; because of
            // matches, the accepted count includes auto_accepted rows, and none counts all rows.
            return rows.Count(r => matches(type, r.Key));
        }

        public int GetFilterCount(FilterTypeEnum type)
        {
            // Counts the rows of one presence within the status chosen now.
            return rows.Count(r => matches(esFilterType, r.Key) && matches(type, r.Value));
        }

        /// <summary>Minutes of the listed request status that have the given presence.</summary>
        public int GetFilterDurationSum(FilterTypeEnum type)
        {
            // The cast truncates the total, not each row: rows of 30 and 45.5 minutes sum to 75.5
            // and give 75.
            return (int)rows.Where(r => matches(esFilterType, r.Key) && matches(type, r.Value))
                .Sum(r => (r.Value.EndTime - r.Value.BeginTime).TotalMinutes);
        }

        /// <summary>Selects the row; a double click shows the appointment in the calendar.</summary>
        public void SelectedAppointment(PatientAppPresenter appModel, bool doubleClicked)
        {
            // A single click does nothing here; only a double click on a row moves the calendar.
            if (doubleClicked && appModel != null)
            {
                parent.SelectAppointment(appModel.App);
            }
        }

        public void Dispose()
        {
            // Unhooking the parent stops calendar changes from reloading a disposed model.
            parent.PropertyChanged -= parent_PropertyChanged;
            pendingAppsSubscription?.Dispose();
            QuickFiltersModel.Dispose();
            disposeRows();
        }

        private void refresh()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+refresh|{DateTime.Now:o}|{startDate:yyyy-MM-dd}|{endDate:yyyy-MM-dd}");
            var doc = new XmlDocument();
            // The request asks for every status with yyyy-MM-dd dates; the calendars are filtered
            // on this side below.
            doc.LoadXml($"<xmlParam><requestType>esHistoryAppointments</requestType><startDate>{startDate:yyyy-MM-dd}</startDate><endDate>{endDate:yyyy-MM-dd}</endDate><status>{EsStatusConverter.EsStatusAll()}</status><calendar>{Guid.Empty}</calendar></xmlParam>");
            // A null answer is treated as no appointments.
            AppointmentCli[] apps = parent.EsSummaryDataManager.GetAppointmentsByXml(doc.DocumentElement) ?? new AppointmentCli[0];
            // An empty or missing active set falls back to all calendars of the data manager.
            Calendar[] calendars = parent.ActiveCalendars != null && parent.ActiveCalendars.Length > 0
                ? parent.ActiveCalendars
                : parent.EsSummaryDataManager.GetAllCalendars() ?? new Calendar[0];

            var newRows = new List<KeyValuePair<EsFilterTypeEnum, PatientAppPresenter>>();
            // Sorting here fixes the order in which the list shows the rows.
            foreach (AppointmentCli app in apps.OrderBy(a => a.Date).ThenBy(a => a.BeginTime))
            {
                Calendar cal = calendars.FirstOrDefault(c => c.Id == app.CalendarId);
                // Appointments whose calendar is not in the chosen set are dropped; this is how
                // the active calendars filter the summary.
                if (cal != null)
                {
                    // App keeps the appointment itself so that a double click can show it in the
                    // calendar.
                    var presenter = new PatientAppPresenter(this)
                    {
                        Label = app.Label,
                        Date = app.Date,
                        BeginTime = app.BeginTime,
                        EndTime = app.EndTime,
                        Calendar = cal.Name,
                        EsAppointment = app.EsAppointments,
                        Source = app.Source,
                        Note = app.Note,
                        Activity = app.Activity,
                        App = app,
                        PresenceState = app.PresenceState,
                        Canceled = app.Canceled
                    };
                    newRows.Add(new KeyValuePair<EsFilterTypeEnum, PatientAppPresenter>(getEsFilterType(app), presenter));
                }
            }
            // The old presenters are disposed only after the new list is complete, and the swap
            // follows directly.
            disposeRows();
            rows = newRows;
            OnPropertyChanged(nameof(AppPresenters));
            // No property of this model has this name; it tells listeners that the row set was
            // replaced.
            OnPropertyChanged("ItemsListChanged");
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-refresh|{DateTime.Now:o}|{rows.Count}");
        }

        /// <summary>
        /// The request status: appointmentstatus of the eServices request, else the approval status
        /// of the ClickDoc request; a row with neither (or an unknown status) is orphaned.
        /// </summary>
        private static EsFilterTypeEnum getEsFilterType(AppointmentCli app)
        {
            string status = null;
            if (app.EsAppointments != null && app.EsAppointments.Count > 0)
            {
                // Only the first eServices request and its first appointmentstatus element are
                // read.
                XmlNodeList statusNodes = app.EsAppointments[0].GetElementsByTagName("appointmentstatus");
                status = statusNodes.Count > 0 ? statusNodes[0].InnerText : null;
            }
            else if (app.ClickDocAppointmentRequestXml != null)
            {
                // Rejected and cancelled ClickDoc requests both count as cancelled; any other
                // approval value leaves the status null, which makes the row orphaned.
                switch (new ClickDocAppointmentRequest(app.ClickDocAppointmentRequestXml).ApprovalStatus)
                {
                    case ApprovalStatus.Cekajici: status = "requested"; break;
                    case ApprovalStatus.Schvaleno: status = "accepted"; break;
                    case ApprovalStatus.Zamitnuto:
                    case ApprovalStatus.Zruseno: status = "cancelled"; break;
                }
            }
            // The status is trimmed and lower-cased first, so " Auto_Accepted " gives
            // auto_accepted.
            switch ((status ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "requested":
                case "adjusted_requested":
                    return EsFilterTypeEnum.requested;
                case "accepted":
                    return EsFilterTypeEnum.accepted;
                case "auto_accepted":
                    return EsFilterTypeEnum.auto_accepted;
                case "cancelled":
                case "adjusted_cancelled":
                case "rejected":
                case "withdrawn":
                    return EsFilterTypeEnum.cancelled;
                default:
                    return EsFilterTypeEnum.orphaned;
            }
        }

        private static bool matches(EsFilterTypeEnum filter, EsFilterTypeEnum type)
        {
            // A filter of accepted matches an auto_accepted row, but a filter of auto_accepted
            // does not match an accepted row.
            return filter == EsFilterTypeEnum.none || filter == type || (filter == EsFilterTypeEnum.accepted && type == EsFilterTypeEnum.auto_accepted);
        }

        private static bool matches(FilterTypeEnum filter, PatientAppPresenter row)
        {
            // A cancelled row matches only Deleted or the default case, whatever its presence: a
            // cancelled Presented row is not counted as OK.
            switch (filter)
            {
                case FilterTypeEnum.OK:
                    return !row.Canceled && row.PresenceState == PresenceState.Presented;
                case FilterTypeEnum.Absence:
                    return !row.Canceled && row.PresenceState == PresenceState.NotPresentedNotExcused;
                case FilterTypeEnum.AbsenceExcused:
                    return !row.Canceled && row.PresenceState == PresenceState.NotPresentedButExcused;
                case FilterTypeEnum.Deleted:
                    return row.Canceled;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The presenters are disposed but the list is kept; refresh replaces it afterwards.
        /// </summary>
        private void disposeRows()
        {
            foreach (var row in rows)
            {
                row.Value.Dispose();
            }
        }

        private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the active calendars reloads from the server, because the calendar
            // filter is applied while the rows are built.
            if (e.PropertyName == nameof(IEsSummaryEmbededModelParent.ActiveCalendars))
            {
                refresh();
            }
            else if (e.PropertyName == nameof(IPresenceConfig.MarkNotPresentButExcusedPatients) || e.PropertyName == nameof(IPresenceConfig.MarkNotPresentNotExcusedPatients))
            {
                // Passed on under the same name, so bindings to this model's pass-through
                // properties update.
                OnPropertyChanged(e.PropertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
