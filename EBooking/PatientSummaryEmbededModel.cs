/*
 * Keeps the appointment list of one patient for an embedded summary view, and reloads it from the
 * parent's data manager whenever the patient, the date range or the calendar filter changes.
 * refresh builds an XML request and fetches the matching appointments. It sorts them and wraps
 * each one whose calendar is known in a PatientAppPresenter, disposing the previous presenters. It
 * then raises change notifications for the list, the selection, the activity counts and the
 * calendar list. Presence flags are read through the parent's PresenceConfig and are announced
 * again whenever the parent raises a change under a config property name. Cancelling goes through
 * the data manager, asks the parent to refresh the affected calendar days and then reloads.
 */
using EbookingContract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace EBooking
{
    public class PatientSummaryEmbededModel : IPatientAppPresenterParent, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Kept in a field so Dispose can remove the very same delegate; a new lambda there would
        /// not unsubscribe anything.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;
        private IPatientSummaryEmbededModelParent parent;
        private List<PatientAppPresenter> _appPresenters;
        private Guid _calendarFilter;
        private List<cz.valvivex.com.EBooking.Calendar> _calendarsWithPatientAppointments;
        private DateTime _endDate;
        private PatientAppPresenter _selectedApp;
        private cz.valvivex.com.EBooking.Patient _selectedPatient;
        private DateTime _startDate;

        public PatientSummaryEmbededModel(IPatientSummaryEmbededModelParent parent)
        {
            this.parent = parent;
            // Parent notifications named after a presence-config property are raised again under
            // this model's matching property name, so bindings to the Mark flags update.
            propertyChangedHandler = (s, e) =>
             {
                 if (e.PropertyName == nameof(PresenceConfig.MarkNotPresentNotExcusedPatients))
                     OnPropertyChanged(nameof(MarkNotPresentNotExcusedPatients));
                 if (e.PropertyName == nameof(PresenceConfig.MarkNotPresentButExcusedPatients))
                     OnPropertyChanged(nameof(MarkNotPresentButExcusedPatients));
             };
            parent.PropertyChanged += propertyChangedHandler;
            // The default range is today through ten years ahead; the fields are set directly so
            // no reload runs before Initialize.
            _startDate = DateTime.Now.Date;
            _endDate = DateTime.Now.Date.AddYears(10).Date;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<cz.valvivex.com.EBooking.Calendar> ActiveCalendars
        {
            get { return parent.ActiveCalendars.ToList(); }
        }

        public cz.valvivex.com.EBooking.Patient ActivePatient
        {
            get
            {
                return parent.ActivePatient;
            }
        }

        [Bindable(true)]
        public string ActivityCount
        {
            // Counts only appointments that are not cancelled, grouped by activity in sorted
            // order. For example, active activities B, A, A give "A: 2  B: 1". It relies on
            // AppPresenters having been filled by refresh.
            get
            {
                List<string> result = new List<string>();
                foreach (var item in AppPresenters.Where(x => x.Canceled == false)
                    .Select(x => x.Activity).OrderBy(x => x).Distinct())
                {
                    int cnt = AppPresenters.Where(x => x.Canceled == false && x.Activity == item).Count();
                    result.Add($"{item}: {cnt}");
                }
                return string.Join("  ", result);
            }
        }

        [Bindable(true)]
        public List<PatientAppPresenter> AppPresenters
        {
            get { return _appPresenters; }
        }

        /// <summary>
        /// Write-only. Until it is set the filter is Guid.Empty, and whatever value is held is
        /// written as-is into the request XML.
        /// </summary>
        public Guid CalendarFilter
        {
            set
            {
                if (_calendarFilter != value)
                {
                    _calendarFilter = value;
                    this.refresh();
                }
            }
        }

        public cz.valvivex.com.EBooking.Calendar[] CalendarsWithPatientAppointments
        {
            get
            {
                // With no matches, or with no selected patient, this returns null rather than an
                // empty array.
                if (_calendarsWithPatientAppointments == null || _calendarsWithPatientAppointments.Count <= 0)
                {
                    return null;
                }
                // The list holds a calendar once per appointment, so Distinct is what collapses
                // the repeats.
                return _calendarsWithPatientAppointments.Distinct().ToArray();
            }
        }

        public IPatientSummaryDataManager DataManager
        {
            get
            {
                return parent.PatientSummaryDataManager;
            }
        }

        public cz.valvivex.com.EBooking.DateSegmentRef[] DateRefs
        {
            get
            {
                // One reference per presenter, built from its calendar id and Date; duplicates are
                // kept.
                List<cz.valvivex.com.EBooking.DateSegmentRef> dsrs = new List<cz.valvivex.com.EBooking.DateSegmentRef>();
                foreach (PatientAppPresenter patApp in _appPresenters)
                {
                    dsrs.Add(new cz.valvivex.com.EBooking.DateSegmentRef(patApp.App.CalendarId, patApp.Date));
                }
                return dsrs.ToArray();
            }
        }

        [Bindable(true)]
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    this.refresh();
                }
            }
        }

        public bool MarkNotPresentButExcusedPatients
        {
            get { return PresenceConfig.MarkNotPresentButExcusedPatients; }
        }

        public bool MarkNotPresentNotExcusedPatients
        {
            get { return PresenceConfig.MarkNotPresentNotExcusedPatients; }
        }

        public IPresenceConfig PresenceConfig
        {
            get { return parent.PresenceConfig; }
        }

        [Bindable(true)]
        public PatientAppPresenter SelectedPatApp
        {
            get { return _selectedApp; }
        }

        public cz.valvivex.com.EBooking.Patient SelectedPatient
        {
            get { return _selectedPatient; }
            // Unlike the date setters, there is no equality check, so assigning the same patient
            // still reloads the list.
            set
            {
                _selectedPatient = value;
                OnPropertyChanged(nameof(SelectedPatientName));
                this.refresh();
            }
        }

        [Bindable(true)]
        public string SelectedPatientName
        {
            get
            {
                var result = string.Empty;
                if (_selectedPatient != null)
                {
                    result = $"{_selectedPatient.Name}  {_selectedPatient.Rc}";
                }
                return result;
            }
            set
            { }
        }

        [Bindable(true)]
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    this.refresh();
                }
            }
        }

        public void CancelAppointment(PatientAppPresenter patApp)
        {
            // The order matters: cancel first, then refresh that calendar day in the parent, then
            // reload this list so the cancelled state shows.
            parent.PatientSummaryDataManager.CancelAppointment(patApp.App);
            parent.RefreshCalendarDateSegmentRef(new cz.valvivex.com.EBooking.DateSegmentRef[] { new cz.valvivex.com.EBooking.DateSegmentRef(patApp.App.CalendarId, patApp.Date) });
            this.refresh();
        }

        public void CancelAppointments(PatientAppPresenter[] patApps)
        {
            Dictionary<string, cz.valvivex.com.EBooking.DateSegmentRef> dsr = new Dictionary<string, cz.valvivex.com.EBooking.DateSegmentRef>();
            foreach (PatientAppPresenter patApp in patApps)
            {
                // The key joins the calendar id and the short date, so appointments in the same
                // calendar on the same day yield one reference. For example, two in one calendar
                // on one day plus one on the next day give two references.
                var key = patApp.App.CalendarId.ToString() + patApp.App.Date.ToShortDateString();
                if (!dsr.ContainsKey(key))
                {
                    dsr.Add(key, new cz.valvivex.com.EBooking.DateSegmentRef(patApp.App.CalendarId, patApp.App.Date));
                }
                parent.PatientSummaryDataManager.CancelAppointment(patApp.App);
            }
            // The parent is refreshed once, after all the cancellations.
            parent.RefreshCalendarDateSegmentRef(dsr.Values.ToArray());
            this.refresh();
        }

        public void Dispose()
        {
            // Removes the handler attached in the constructor, so the parent's event no longer
            // references this model.
            parent.PropertyChanged -= propertyChangedHandler;
        }

        /// <summary>
        /// The first load; with no patient selected it only sets an empty list and raises the
        /// notifications.
        /// </summary>
        public void Initialize()
        {
            this.refresh();
        }

        public PermissionResponse IsCurrentUserInRoleCalendarContributor(Guid calendarId)
        {
            return parent.PatientSummaryDataManager.IsLoggedUserInRole(EbookingContract.PermissionRole.CalendarContributor, null, null, calendarId);
        }

        public void ModelReady()
        {
            parent.ChildModelRegistered();
        }

        public void OpenPatientSummaryEmbededForm()
        {
            // The parent's active patient is taken over only when a data manager exists, because
            // refresh calls into it.
            if (parent.PatientSummaryDataManager != null)
            {
                SelectedPatient = parent.ActivePatient;
            }
        }

        /// <summary>
        /// Nastavi vybrany termin; pri dvojkliku jej preda k vyberu v kalendari.
        /// </summary>
        /// <param name="appModel">vybrany termin</param>
        /// <param name="doubleClicked">zda byl termin vybran dvojklikem</param>
        public void SelectedAppointment(PatientAppPresenter appModel, bool doubleClicked)
        {
            _selectedApp = appModel;
            OnPropertyChanged(nameof(SelectedPatApp));
            if (doubleClicked)
            {
                parent.SelectAppointment(SelectedPatApp.App);
            }
        }

        /// <summary>
        /// The trace switch is named after the class in lower case and defaults to "1", so it is
        /// enabled unless configured otherwise.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PatientSummaryEmbededModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(PatientSummaryEmbededModel), "1");

        private void OnPropertyChanged(string propertyName = "")
        {
            // With no subscribers, nothing is logged or raised.
            if (PropertyChanged != null)
            {
                // The pipe-separated log line holds a marker, the object, a round-trip ("o")
                // timestamp and the property name.
                Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{ToString()}|{DateTime.Now.ToString("o")}|{propertyName}|");
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void refresh()
        {
            XmlDocument doc = new XmlDocument();
            if (SelectedPatient == null)
            {
                // Old presenters are disposed before the list is replaced.
                _appPresenters?.ForEach(p => p.Dispose());
                _appPresenters = new List<PatientAppPresenter>();
                _selectedApp = null;
                _calendarsWithPatientAppointments = null;
            }
            else
            {
                // Dates are written as yyyy-MM-dd; the calendar filter and the patient's AIS id
                // are inserted as their string forms.
                doc.LoadXml($"<xmlParam><requestType>patientHistoryAppointments</requestType><startDate>{string.Format("{0:yyyy-MM-dd}", StartDate)}</startDate><endDate>{string.Format("{0:yyyy-MM-dd}", EndDate)}</endDate><calendar>{_calendarFilter.ToString()}</calendar><patient>{SelectedPatient.PatientAisId.ToString()}</patient></xmlParam>");
                cz.valvivex.com.EBooking.AppointmentCli[] appointmentsByXml = parent.PatientSummaryDataManager.GetAppointmentsByXml(doc.DocumentElement);
                cz.valvivex.com.EBooking.Calendar[] calendars = parent.PatientSummaryDataManager.Calendars;

                _calendarsWithPatientAppointments = new List<cz.valvivex.com.EBooking.Calendar>();
                List<PatientAppPresenter> newAppPresenters = new List<PatientAppPresenter>();
                var unordered = appointmentsByXml.ToList();
                // The swapped parameters (b, a) sort dates descending, while ties within a day
                // sort BeginTime ascending. For example, tomorrow's appointments come first, and
                // today's 8:00 precedes today's 10:00.
                unordered.Sort((b, a) => { var result = a.Date.CompareTo(b.Date); if (result == 0) result = b.BeginTime.CompareTo(a.BeginTime); return result; }); // nejnovejsi terminy jsou na zacatku seznamu AppPresenters

                foreach (var item in unordered)
                {
                    var cal = calendars.FirstOrDefault(x => x.Id == item.CalendarId);
                    // Appointments whose calendar is missing from the data manager's Calendars are
                    // dropped from both the list and the calendar set.
                    if (cal != null)
                    {
                        PatientAppPresenter pap = new PatientAppPresenter(this)
                        {
                            Label = item.Label,
                            Date = item.Date,
                            BeginTime = item.BeginTime,
                            EndTime = item.EndTime,
                            Calendar = cal.Name,
                            EsAppointment = item.EsAppointments,
                            Source = item.Source,
                            Note = item.Note,
                            Activity = item.Activity,
                            App = item,
                            PresenceState = item.PresenceState,
                            Canceled = item.Canceled
                        };
                        newAppPresenters.Add(pap);
                        _calendarsWithPatientAppointments.Add(cal);
                    }
                }
                // The selection is cleared on every reload, because the presenters it pointed to
                // are replaced.
                _selectedApp = null;
                if (_appPresenters != null)
                {
                    foreach (PatientAppPresenter appPresenter in _appPresenters)
                    {
                        appPresenter.Dispose();
                    }
                }
                _appPresenters = newAppPresenters;
            }
            // Raised in both branches, so bindings see the cleared state as well as the reloaded
            // one.
            OnPropertyChanged(nameof(AppPresenters));
            OnPropertyChanged(nameof(SelectedPatApp));
            OnPropertyChanged(nameof(ActivityCount));
            OnPropertyChanged(nameof(CalendarsWithPatientAppointments));
        }
    }
}
