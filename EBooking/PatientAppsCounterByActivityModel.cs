/*
 * Counts the appointments of the selected patient with the selected activity (past and planned),
 * for the counter beside the activity in the appointment forms. The count is loaded whenever the
 * patient or the activity changes, while the counter is switched on in the settings.
 */
using cz.valvivex.com.EBooking;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;
using System.Xml;

namespace EBooking
{
    /// <summary>
    /// Follows the parent through PropertyChanged and keeps at most one running request. Results
    /// are applied only while they still match the parent's current patient and activity.
    /// </summary>
    public class PatientAppsCounterByActivityModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The switch is named after the lower-cased class name and is on by default ("1") unless
        /// the configuration sets it otherwise. It gates the failure trace in Load.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PatientAppsCounterByActivityModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(PatientAppsCounterByActivityModel).ToString(), "1");

        // how far back the patient's history is searched
        private const int HISTORY_YEARS = 10;

        /// <summary>
        /// Subscribed in the constructor and released only in Dispose, so an undisposed counter
        /// stays attached to its parent.
        /// </summary>
        private readonly IPatientAppsCounterByActivityModelParent parent;
        /// <summary>
        /// Null until Init. Until then, results are handled on whatever thread the observable uses.
        /// </summary>
        private Dispatcher dispatcher;
        /// <summary>
        /// Each Load disposes the previous subscription first, so only the newest request can
        /// deliver labels.
        /// </summary>
        private IDisposable loadSubscription;
        private string actCountLabel = String.Empty;
        private string actCountLabelToolTip = String.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is loaded here. Parent changes that arrive before Init still start a load, just
        /// without the dispatcher.
        /// </summary>
        public PatientAppsCounterByActivityModel(IPatientAppsCounterByActivityModelParent parent)
        {
            this.parent = parent;
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        /// <summary>Number of the patient's appointments with the activity, e.g. "3×".</summary>
        public string ActCountLabel => actCountLabel;

        public string ActCountLabelToolTip => actCountLabelToolTip;

        public void Init(Dispatcher dispatcher)
        {
            // The dispatcher is stored before the first load so that this load's result is already
            // observed on it.
            this.dispatcher = dispatcher;
            Load();
        }

        public void Dispose()
        {
            parent.PropertyChanged -= Parent_PropertyChanged;
            loadSubscription?.Dispose();
        }

        /// <summary>
        /// Captures the patient and activity up front; the result handler compares against these
        /// copies.
        /// </summary>
        private void Load()
        {
            loadSubscription?.Dispose();
            loadSubscription = null;
            string patientId = parent.SelectedPatientId;
            string activity = parent.SelectedActivity;
            // A switched-off counter, a missing patient or a missing activity empties both labels
            // and sends no request.
            if (!parent.ShowPatientActivityCount || string.IsNullOrEmpty(patientId) || string.IsNullOrEmpty(activity))
            {
                SetLabels(String.Empty, String.Empty);
                return;
            }

            // Today is read once, so the query window and the past/planned split use the same day.
            DateTime today = DateTime.Today;
            var request = new XmlDocument();
            // The window spans HISTORY_YEARS before and after today. Dates are formatted with the
            // invariant culture, and the patient id is XML-escaped so characters like < or & keep
            // the document well-formed.
            request.LoadXml(string.Format(CultureInfo.InvariantCulture,
                "<xmlParam><requestType>patientHistoryAppointments</requestType><startDate>{0:yyyy-MM-dd}</startDate><endDate>{1:yyyy-MM-dd}</endDate><calendar>{2}</calendar><patient>{3}</patient></xmlParam>",
                today.AddYears(-HISTORY_YEARS), today.AddYears(HISTORY_YEARS), Guid.Empty, SecurityElementEscape(patientId)));

            IObservable<AppointmentCli[]> load = parent.GetAppointmentsByXmlObservable(request.DocumentElement);
            if (dispatcher != null)
            {
                // Results are marshalled to the UI thread that owns the labels.
                load = load.ObserveOn(dispatcher);
            }
            loadSubscription = load.Subscribe(
                apps =>
                {
                    // Drops a result that belongs to a patient or activity the parent has since
                    // moved away from.
                    if (patientId != parent.SelectedPatientId || activity != parent.SelectedActivity)
                    {
                        return;
                    }
                    // A null array counts as empty. Cancelled appointments are skipped, and
                    // activities are compared ignoring case under the current culture.
                    var withActivity = (apps ?? new AppointmentCli[0])
                        .Where(a => !a.Canceled && string.Equals(a.Activity, activity, StringComparison.CurrentCultureIgnoreCase))
                        .ToArray();
                    // An appointment dated before today is past; today and later are planned.
                    // Example: five matches, two of them before today, give "5×" and the tooltip
                    // counts 2 and 3.
                    int past = withActivity.Count(a => a.Date.Date < today);
                    int planned = withActivity.Length - past;
                    SetLabels(
                        string.Format(CultureInfo.CurrentCulture, "{0}×", withActivity.Length),
                        string.Format(CultureInfo.CurrentCulture, "{0}: {1} proběhlých, {2} plánovaných", activity, past, planned));
                },
                ex => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Load FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex)));
        }

        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, ' and " into XML entities.
        /// </summary>
        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        /// <summary>
        /// Both notifications are raised even when the texts have not changed.
        /// </summary>
        private void SetLabels(string label, string toolTip)
        {
            actCountLabel = label;
            actCountLabelToolTip = toolTip;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActCountLabel)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActCountLabelToolTip)));
        }

        /// <summary>
        /// Any other property of the parent is ignored.
        /// </summary>
        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IPatientAppsCounterByActivityModelParent.SelectedActivity):
                case nameof(IPatientAppsCounterByActivityModelParent.SelectedPatientId):
                case nameof(IPatientAppsCounterByActivityModelParent.ShowPatientActivityCount):
                    Load();
                    break;
            }
        }
    }
}
