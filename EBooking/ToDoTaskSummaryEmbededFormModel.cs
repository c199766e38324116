/*
 * Model of the embedded to-do tasks summary: the tasks of the days shown in the calendar, the
 * selected task in an editable detail, saving and cancelling its changes.
 */
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking
{
    public class ToDoTaskSummaryEmbededFormModel : INotifyPropertyChanged, IDisposable, IToDoTaskPresenterParent, IToDoTaskModelParent
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ToDoTaskSummaryEmbededFormModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ToDoTaskSummaryEmbededFormModel).ToString(), "1");

        /// <summary>Shown for a task that is not limited to some calendars.</summary>
        public const string ALL_CALENDARS_SELECTED_LABEL = "Všechny kalendáře";

        private readonly IToDoTaskSummaryEmbededFormModelParent parent;
        private readonly IPatientSearchDataManager patientSearch;
        private readonly IPresenceConfig presenceConfig;
        private readonly string focusTaskId;
        private Dispatcher dispatcher;
        private IDisposable loadSubscription;
        private ToDoTaskPresenter selectedTask;
        private ToDoTask editedTask;

        public event PropertyChangedEventHandler PropertyChanged;

        public ToDoTaskSummaryEmbededFormModel(IToDoTaskSummaryEmbededFormModelParent parent, IPatientSearchDataManager patientSearch, IPresenceConfig presenceConfig, string focusTaskId = null)
        {
            this.parent = parent;
            this.patientSearch = patientSearch;
            this.presenceConfig = presenceConfig;
            this.focusTaskId = focusTaskId;
            Tasks = new ObservableCollection<ToDoTaskPresenter>();
        }

        public ObservableCollection<ToDoTaskPresenter> Tasks { get; }

        public ToDoTaskPresenter SelectedTask
        {
            get { return selectedTask; }
            set
            {
                selectedTask = value;
                editedTask = value != null ? new ToDoTask(value.Data) : null;
                ToDoTaskModel?.Dispose();
                ToDoTaskModel = value != null ? new ToDoTaskDetailUCModel(this) : null;
                OnPropertyChanged(nameof(SelectedTask));
                OnPropertyChanged(nameof(ToDoTaskModel));
                OnPropertyChanged(nameof(ToDoTask));
            }
        }

        /// <summary>Detail (editor) of the selected task.</summary>
        public ToDoTaskDetailUCModel ToDoTaskModel { get; private set; }

        /// <summary>Day the summary refers to: the calendar cursor's day, else today.</summary>
        private DateTime ActualDate => parent.CurrentCursorRef != null ? parent.CurrentCursorRef.Date.Date : DateTime.Today;

        public string GroupLabelForActualDate => string.Format(CultureInfo.GetCultureInfo("cs-CZ"), "Úkoly k {0:d.M.yyyy}", ActualDate);

        public string GroupLabelForFutureSatisfactoryTasks => "Úkoly k pozdějšímu splnění";

        /// <summary>A task that can only be met later: its period starts after the actual day.</summary>
        public bool IsFueatureSatisfactoryTask(DateTime? taskStart, DateTime? taskEnd, string id)
        {
            return taskStart.HasValue && taskStart.Value.Date > ActualDate;
        }

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            Load();
        }

        /// <summary>Loads the tasks of the days shown in the calendar.</summary>
        public void Load()
        {
            loadSubscription?.Dispose();
            IObservable<ToDoTask[]> load = parent.GetToDoTasksObservable(parent.CalendarViewStartDate.Date, parent.CalendarViewEndDate.Date);
            if (dispatcher != null)
            {
                load = load.ObserveOn(dispatcher);
            }
            loadSubscription = load.Subscribe(
                tasks =>
                {
                    string selectedId = editedTask != null ? editedTask.Id : focusTaskId;
                    Tasks.Clear();
                    foreach (ToDoTask task in (tasks ?? new ToDoTask[0]).OrderBy(t => t.StartDate))
                    {
                        Tasks.Add(new ToDoTaskPresenter(task, this));
                    }
                    SelectedTask = Tasks.FirstOrDefault(t => string.Equals(t.Data.Id, selectedId, StringComparison.OrdinalIgnoreCase));
                },
                ex => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Load FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex)));
        }

        public bool Close()
        {
            return parent.CloseOpenedEmebededForm();
        }

        public void Dispose()
        {
            loadSubscription?.Dispose();
            ToDoTaskModel?.Dispose();
        }

        #region IToDoTaskModelParent

        public int AnimationTime => parent.AnimationTime;

        public string CalendarLabel => selectedTask != null ? selectedTask.CalendarLabel : ALL_CALENDARS_SELECTED_LABEL;

        public bool IsEditEnabled => editedTask != null;

        public IMainWindowStateConfig MainWindowStateConfig => parent.MainWindowStateConfig;

        public IPatientSearchDataManager PatientSearch => patientSearch;

        public IPresenceConfig PresenceConfig => presenceConfig;

        public ToDoTask ToDoTask => editedTask;

        public AppointmentCli GetAppointmentById(Guid appointmentId) => parent.GetAppointmentById(appointmentId);

        public List<Calendar> GetCalendars(bool activeOnly) => parent.GetCalendars(activeOnly);

        public Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities() => parent.GetCurrentContextActivities();

        public void SelectAppointment(IAppointment appointment) => parent.SelectAppointment(appointment);

        public bool IsCurrentToDoTaskModified()
        {
            return editedTask != null && selectedTask != null && !editedTask.Equals(selectedTask.Data);
        }

        /// <summary>Saves the edited task and reloads the list.</summary>
        public void SaveToDoTask()
        {
            if (editedTask == null)
            {
                return;
            }
            parent.SetToDoTaskData(editedTask);
            Load();
        }

        /// <summary>Drops the changes of the edited task.</summary>
        public void Storno()
        {
            SelectedTask = selectedTask;
        }

        #endregion

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
