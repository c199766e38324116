/*
 * Model of the to-do tasks panel of the active patient (left info panel): the patient's open tasks,
 * reloaded when the active patient changes or the main window asks for a refresh.
 */
using EbookingContract;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace EBooking
{
    /// <summary>
    /// The owner sets the dispatcher through Init. Results of a load are then applied only while
    /// the same patient is still active. Dispose detaches from the parent and drops both
    /// subscriptions.
    /// </summary>
    public class ActivePatientToDoTasksModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The switch is named after the lowercased type name and defaults to "1", so it is on
        /// unless configuration turns it off. It only gates the trace of a failed load.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ActivePatientToDoTasksModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ActivePatientToDoTasksModel).ToString(), "1");

        /// <summary>
        /// The parent supplies the active patient, the expanded flag, the width, the refresh stream
        /// and the task loader. The constructor subscribes to its PropertyChanged, and Dispose
        /// unsubscribes.
        /// </summary>
        private readonly IActivePatientToDoTasksModelParent parent;
        /// <summary>
        /// This stays null until Init is called; after that, load results are marshalled onto it.
        /// </summary>
        private Dispatcher dispatcher;
        private IDisposable refreshSubscription;
        /// <summary>
        /// This holds only the latest load. Disposing it drops the results of a load that has been
        /// superseded.
        /// </summary>
        private IDisposable loadSubscription;
        /// <summary>
        /// The array starts empty and is never set to null, so IsUserControlVisible can always read
        /// its Length.
        /// </summary>
        private ToDoTask[] tasks = new ToDoTask[0];

        public event PropertyChangedEventHandler PropertyChanged;

        public ActivePatientToDoTasksModel(IActivePatientToDoTasksModelParent parent)
        {
            this.parent = parent;
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        public ToDoTask[] Tasks => tasks;

        public bool IsExpanded
        {
            get { return parent.ActivePatientToDoTasksExpanded; }
            set { parent.ActivePatientToDoTasksExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        /// <summary>The panel shows while a real patient is active and has open tasks.</summary>
        public bool IsUserControlVisible => PatientId.HasValue && tasks.Length > 0;

        public double Width => parent.LeftInfoPannelItemWidth;

        /// <summary>
        /// The id is null when there is no active patient, when the patient is not Real, or when
        /// the AIS id is not an integer. For example, "123" gives 123, and "" gives null.
        /// </summary>
        private int? PatientId
        {
            get
            {
                AbstractPatient ap = parent.ActivePatientAbstract;
                int id;
                if (ap != null && ap.PatientType == AbstractPatient.AbstractPatientType.Real && int.TryParse(ap.PatientReal.PatientAisId, out id))
                {
                    return id;
                }
                return null;
            }
        }

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            // The earlier subscription is disposed first, so calling Init twice does not trigger a
            // double refresh.
            refreshSubscription?.Dispose();
            refreshSubscription = parent.RefreshActivePatientTasksObserver.Subscribe(dummy => Refresh());
            Refresh();
        }

        /// <summary>Loads the open tasks of the active patient.</summary>
        public void Refresh()
        {
            loadSubscription?.Dispose();
            loadSubscription = null;
            int? patId = PatientId;
            if (!patId.HasValue)
            {
                SetTasks(new ToDoTask[0]);
                return;
            }
            IObservable<ToDoTask[]> load = parent.GetToDoTasksByPatientObservable(patId.Value, false);
            if (dispatcher != null)
            {
                load = load.ObserveOn(dispatcher);
            }
            loadSubscription = load.Subscribe(
                t =>
                {
                    // The active patient is checked again when the result arrives. For example, a
                    // load started for patient 5 that finishes after a switch to patient 7 is
                    // ignored.
                    if (PatientId == patId)
                    {
                        // A null result counts as no tasks. A failed load is only traced, and the
                        // tasks shown before are kept.
                        SetTasks(t ?? new ToDoTask[0]);
                    }
                },
                ex => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Refresh FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex)));
        }

        public void Dispose()
        {
            parent.PropertyChanged -= Parent_PropertyChanged;
            refreshSubscription?.Dispose();
            loadSubscription?.Dispose();
        }

        private void SetTasks(ToDoTask[] value)
        {
            // Both notifications are raised because visibility depends on the number of tasks.
            tasks = value;
            OnPropertyChanged(nameof(Tasks));
            OnPropertyChanged(nameof(IsUserControlVisible));
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IActivePatientToDoTasksModelParent.ActivePatientAbstract):
                    Refresh();
                    break;
                case nameof(IActivePatientToDoTasksModelParent.ActivePatientToDoTasksExpanded):
                    OnPropertyChanged(nameof(IsExpanded));
                    break;
                case nameof(IActivePatientToDoTasksModelParent.LeftInfoPannelItemWidth):
                    OnPropertyChanged(nameof(Width));
                    break;
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
