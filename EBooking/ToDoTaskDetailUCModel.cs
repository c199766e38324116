using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EBooking
{
    public class ToDoTaskDetailUCModel : INotifyPropertyChanged, IActivityTypesSearchModelParent, IDisposable
    {
        private bool isMinimalLayout;
        /// <summary>
        /// Starting note height, equal to the top of the 30–100 range that
        /// setNoteHeightAndButtonsMinimalLayout clamps to.
        /// </summary>
        private double noteHeight = 100;
        private IToDoTaskModelParent parent;
        private Patient selectedPatient;


        public ToDoTaskDetailUCModel()
        {

        }

        /// <summary>
        /// With a null argument the field stays null and no subscription is made.
        /// </summary>
        public ToDoTaskDetailUCModel(IToDoTaskModelParent parent)
        {
            if (parent != null)
            {
                this.parent = parent;
                parent.PropertyChanged += parent_PropertyChangedHandler;
            }
        }
       
        public event PropertyChangedEventHandler PropertyChanged;

        public int AnimationTime
        {
            get
            {
                return parent.AnimationTime;
            }
        }
        
        [Bindable(true)]
        public string CalendarLabel
        {
            get
            {
                return parent.CalendarLabel;
            }
        }

        [Bindable(true)]
        public DateTime? EndDate
        {
            get
            {
                // Without a task there is no date to show, so the getter returns null.
                DateTime? resDate = null;
                if (parent.ToDoTask != null)
                {
                    resDate = parent.ToDoTask.EndDate;
                }

                return resDate;
            }
            set
            {
                // Edits made while the parent holds no task are dropped.
                if (parent.ToDoTask != null)
                {
                    parent.ToDoTask.EndDate = value;
                    // Clearing the date to null is stored but raises no change notice, and the
                    // start date is left alone.
                    if (value.HasValue)
                    {
                        propertyChanged("EndDate");
                        // Keeps start no later than end. If the start is on day 10 and the end is
                        // set to day 8, the start is pulled back to day 8. The StartDate setter
                        // then finds end equal to start, not earlier, so the two setters do not
                        // loop.
                        if (StartDate.HasValue && value.HasValue && StartDate.Value > value.Value)
                        {
                            StartDate = value;
                        }
                    }

                }

            }
        }

        [Bindable(true)]
        public bool IsEditEnabled
        {
            get
            {
                return parent.IsEditEnabled;
            }
        }

        public bool IsMinimalLayout
        {
            get { return this.isMinimalLayout; }
            set
            {
                this.isMinimalLayout = value;
                this.propertyChanged("IsMinimalLayout");
            }
        }

        public bool IsTaskAppLabelVisible
        {
            get
            {
                bool val = false;
                // Shown only in read-only mode, and only when the task links to an appointment
                // that the parent can find, since TaskAppLabel is empty otherwise.
                if (!IsEditEnabled && parent.ToDoTask != null)
                {
                    if (parent.ToDoTask.AppointmentId.HasValue && !string.IsNullOrEmpty(TaskAppLabel))
                    {
                        val = true;
                    }
                }

                return val;
            }
        }

        [Bindable(true)]
        public string Label
        {
            get
            {
                string resVal = string.Empty;
                if (parent.ToDoTask != null)
                {
                    resVal = parent.ToDoTask.Label;
                }

                return resVal;
            }
            set
            {
                if (parent.ToDoTask != null)
                {
                    parent.ToDoTask.Label = value;
                }

                // The notice is raised even when no task took the value.
                propertyChanged("Label");
            }
        }

        [Bindable(true)]
        public string Note
        {
            get
            {
                string resVal = string.Empty;
                if (parent.ToDoTask != null)
                {
                    resVal = parent.ToDoTask.Note;
                }

                return resVal;
            }
            set
            {
                if (parent.ToDoTask != null)
                {
                    parent.ToDoTask.Note = value;
                }
            }
        }

        public double NoteHeight
        {
            get { return this.noteHeight; }
            set
            {
                this.noteHeight = value;
                this.propertyChanged("NoteHeight");
            }
        }

        public IToDoTaskModelParent Parent
        {
            get { return parent; }
        }


        [Bindable(true)]
        public string PriorityLabel
        {
            get
            {
                string resVal = "-";
                if (parent != null && parent.ToDoTask != null)
                {
                    // A priority of 0 is shown as "-", so the dash and 0 mean the same thing in
                    // both directions.
                    resVal = parent.ToDoTask.Priority == 0 ? "-" : parent.ToDoTask.Priority.ToString();
                }

                return resVal;
            }
            set
            {
                int val = 0;
                // A null or "-" gives 0. An unparsable string also gives 0, because TryParse sets
                // its out value to 0 on failure. For example, "3" stores 3 and "abc" stores 0,
                // which then shows as "-".
                if (value != null && value != "-")
                {
                    int.TryParse(value, out val);
                }
                // Raises the notice only when the stored value actually changes.
                if (parent.ToDoTask.Priority != val)
                {
                    parent.ToDoTask.Priority = val;
                    this.OnPropertyChanged("PriorityLabel");
                }
            }
        }

        [Bindable(true)]
        public string RepetitionLabel
        {
            get
            {
                // Shows 1 when no task is loaded.
                string resVal = 1.ToString();
                if (parent != null && parent.ToDoTask != null)
                {
                    resVal = parent.ToDoTask.Repetition.ToString();
                }

                return resVal;
            }
            set
            {
                int val = 1;
                // Only null keeps the default of 1. A non-null unparsable string makes TryParse
                // write 0, so "x" stores a repetition of 0.
                if (value != null)
                {
                    int.TryParse(value, out val);
                }
                if (parent.ToDoTask.Repetition != val)
                {
                    parent.ToDoTask.Repetition = val;
                    this.OnPropertyChanged("RepetitionLabel");
                }
            }
        }

        public Patient SelectedPatient
        {
            get { return this.selectedPatient; }
            set
            {
                this.selectedPatient = value;
                // Picking a patient copies the name and the patient id into the task and stamps
                // today's date. Setting null clears only the local field and leaves the task's
                // patient data as it was.
                if (value != null)
                {
                    SelectedPatientName = value.Name;
                    Parent.ToDoTask.PatientId = value.PatientAisId;
                    Parent.ToDoTask.PatientNameDate = DateTime.Now.Date;
                    this.propertyChanged("SelectedPatientName");
                }
            }
        }

        [Bindable(true)]
        public string SelectedPatientName
        {
            get
            {
                string resVal = string.Empty;
                if (parent.ToDoTask != null)
                {
                    resVal = parent.ToDoTask.PatientName;
                }

                return resVal;
            }
            set
            {
                if (parent.ToDoTask != null)
                {
                    parent.ToDoTask.PatientName = value;
                }
            }
        }

        [Bindable(true)]
        public DateTime? StartDate
        {
            get
            {
                DateTime? resDate = null;
                if (parent.ToDoTask != null)
                {
                    resDate = parent.ToDoTask.StartDate;
                }

                return resDate;
            }
            set
            {
                if (parent.ToDoTask != null)
                {
                    parent.ToDoTask.StartDate = value;
                    if (value.HasValue)
                    {
                        propertyChanged("StartDate");
                        // Mirror of the EndDate rule: a start later than the current end moves the
                        // end forward to match.
                        if (EndDate.HasValue && value.HasValue && EndDate.Value < value.Value)
                        {
                            EndDate = value;
                        }
                    }

                }

            }
        }

        [Bindable(true)]
        public string TaskAppLabel
        {
            get
            {
                string val = string.Empty;
                if (parent.ToDoTask != null)
                {
                    if (parent.ToDoTask.AppointmentId.HasValue)
                    {
                        // Resolved through the parent on every read, so the text tracks the
                        // parent's appointment data.
                        AppointmentCli app = parent.GetAppointmentById(parent.ToDoTask.AppointmentId.Value);
                        if (app != null)
                        {
                            // Combines the appointment label, its date as dd.MM.yyyy, its begin
                            // time and its activity.
                            val = string.Format("Vytvořeno z objednávky: {0}, {1:dd.MM.yyyy} {2} ({3})", app.Label, app.Date, app.BeginTime, app.Activity);
                        }
                    }
                }

                return val;
            }
        }

        [Bindable(true)]
        public double TaskAppLabelHeight
        {
            get
            {
                // Returns 20 or 0 so the label's row collapses to nothing whenever the label is
                // hidden.
                if (this.IsTaskAppLabelVisible)
                {
                    return 20;
                }

                return 0;
            }
        }


        public Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities()
        {
            return parent.GetCurrentContextActivities();
        }

        public MultiSelectListModel GetMultiSelectListModel(string p)
        {
            List<ISelectable> selectableObjectsList = getSelectablePlanningSources();
            // The flag passed to the strategy is true only when none of the offered calendars is
            // selected on the task.
            bool selected = true;
            ISelectable[] selectedGroup = selectableObjectsList.Where(x => x.IsSelected == true).ToArray();
            if (selectedGroup.Length > 0)
            {
                selected = false;
            }
            // The strategy is built with Guid.Empty as the id of its all-calendars entry.
            IMultiSelectListStrategy strategy = new MultiSelectListStrategySelectAllWithoutAll(
                ToDoTaskSummaryEmbededFormModel.ALL_CALENDARS_SELECTED_LABEL, Guid.Empty, selected);
            return new MultiSelectListModel(selectableObjectsList, p, strategy, "Vybrat", "");
        }

        public Activity[] GetUserSelectedFreeTimeBlocksAsActivities()
        {
            throw new NotImplementedException();
        }

        public bool IsCurrentToDoTaskModified()
        {
            return parent.IsCurrentToDoTaskModified();
        }

        public void SaveBtnLogic()
        {
            Parent.SaveToDoTask();
        }

        public void SetPlanningSourcesFromMultiSelectList(MultiSelectListModel multiSelectModel)
        {
            Guid[] selectedPlaningSources = multiSelectModel.GetSelectedObjects()
                .Select(o =>
                {
                    // Anything that is not a Guid maps to Guid.Empty and is filtered out, which
                    // also drops the all-calendars entry built with that id.
                    Guid g = Guid.Empty;
                    if (o is Guid)
                    {
                        g = (Guid)o;
                    }

                    return g;
                })
                .Where(x => x != Guid.Empty).ToArray();

            Parent.ToDoTask.Calendars = selectedPlaningSources;
            // CalendarLabel is read from the parent, so it is refreshed here after the task's
            // calendar list has been replaced.
            this.propertyChanged("CalendarLabel");
        }

        public void StornoBtnLogic()
        {
            Parent.Storno();
        }

        public void TaskAppLabelClicked()
        {
            if (parent.ToDoTask != null)
            {
                if (parent.ToDoTask.AppointmentId.HasValue)
                {
                    AppointmentCli app = parent.GetAppointmentById(parent.ToDoTask.AppointmentId.Value);
                    parent.SelectAppointment(app);
                }
            }
        }

        private List<ISelectable> getSelectablePlanningSources()
        {
            // Builds the picker list: the calendars from GetCalendars(true), with those on the
            // task marked selected, plus any task calendars missing from that list, looked up
            // through GetCalendars(false) and added as selected. For example, task {A, B} and
            // first list {A, C} gives A selected, C unselected and B added selected, then
            // everything is sorted by title.
            List<ISelectable> selectableObjectsList = new List<ISelectable>();

            List<Calendar> selectableCalendars = Parent.GetCalendars(true);
            // A task with no calendar array is treated as having none selected.
            Guid[] selectedCalendars = Parent.ToDoTask.Calendars == null ? new Guid[] { } : Parent.ToDoTask.Calendars;
            // Ids on the task that do not appear in the first list, so they would otherwise not be
            // offered at all.
            Guid[] selectedCalendarsNotActive = selectedCalendars.Where(x => !selectableCalendars.Exists(y => y.Id == x)).ToArray();
            if (selectableCalendars != null && selectableCalendars.Count > 0)
            {
                selectableObjectsList = selectableCalendars.Select(x => new SelectableObject(x.Id, x.Name)
                    {
                        IsSelected = selectedCalendars.Where(y => y == x.Id).Count() > 0 ? true : false
                    }).ToList<ISelectable>();
            }

            if (selectedCalendarsNotActive != null && selectedCalendarsNotActive.Length > 0)
            {
                List<Calendar> calsNotActive = Parent.GetCalendars(false);
                // Ids that are found in neither list are silently left out of the picker.
                selectableObjectsList.AddRange(calsNotActive.Where(x => selectedCalendarsNotActive.ToList().Exists(y => y == x.Id))
                    .Select(x => new SelectableObject(x.Id, x.Name) { IsSelected = true }));
            }

            return selectableObjectsList.OrderBy(sel => sel.Title).ToList<ISelectable>();

        }


        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }

        private void parent_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // A new task changes every task-backed property at once, so all of them are re-raised
            // for the bindings.
            if (e.PropertyName == "ToDoTask")
            {
                this.propertyChanged("Label");
                this.propertyChanged("Note");
                this.propertyChanged("SelectedPatientName");
                this.propertyChanged("StartDate");
                this.propertyChanged("EndDate");
                this.propertyChanged("TaskAppLabel");
                this.propertyChanged("IsTaskAppLabelVisible");
                this.propertyChanged("TaskAppLabelHeight");
                this.propertyChanged("PriorityLabel");
                this.propertyChanged("RepetitionLabel");
                this.propertyChanged("CalendarLabel");
            }

            // Edit mode also decides whether the appointment label shows and how tall its row is.
            if (e.PropertyName == "IsEditEnabled")
            {
                this.propertyChanged("IsEditEnabled");
                this.propertyChanged("IsTaskAppLabelVisible");
                this.propertyChanged("TaskAppLabelHeight");
            }

            if (e.PropertyName == "MainWindowLayout")
            {
                this.setNoteHeightAndButtonsMinimalLayout();
            }
        }

        private void propertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private void setNoteHeightAndButtonsMinimalLayout()
        {
            // Starts from the current height, so when neither branch below applies, only the clamp
            // to 30–100 is applied and IsMinimalLayout stays as it was.
            double noteHeight = NoteHeight;
            double noteHeightMin = 30;
            double noteHeightMax = 100;


            // Fullscreen uses the monitor's working-area height. The note gets the height minus
            // 880, and the minimal layout applies below 880 (height − 850 < 30). For a height of
            // 1000 the note gets 120, clamped to 100, with the full layout. For 900 it gets 20,
            // raised to 30, still with the full layout.
            if (parent.MainWindowStateConfig.IsFullscreen != null && parent.MainWindowStateConfig.IsFullscreen.Value
                && parent.MainWindowStateConfig.MonitorWorkingAreaY1 != null && parent.MainWindowStateConfig.MonitorWorkingAreaY2 != null)
            {
                int screenHeigth = (int)(parent.MainWindowStateConfig.MonitorWorkingAreaY2.Value
                    - parent.MainWindowStateConfig.MonitorWorkingAreaY1.Value);
                noteHeight = screenHeigth - 880;
                if (screenHeigth - 850 < noteHeightMin)
                {
                    IsMinimalLayout = true;
                }
                else
                {
                    IsMinimalLayout = false;
                }
            }
            else
            {
                // A windowed layout uses the window's own height. The note gets the height minus
                // 720, and the minimal layout applies below 800 (height − 770 < 30). For a height
                // of 780 the note gets 60 with the minimal layout.
                if (parent.MainWindowStateConfig.WindowY2 != null && parent.MainWindowStateConfig.WindowY1 != null)
                {
                    int windowHeight = (int)(parent.MainWindowStateConfig.WindowY2.Value - parent.MainWindowStateConfig.WindowY1.Value);
                    noteHeight = windowHeight - 720;
                    if (windowHeight - 770 < noteHeightMin)
                    {
                        IsMinimalLayout = true;
                    }
                    else
                    {
                        IsMinimalLayout = false;
                    }
                }
            }

            if (noteHeight < noteHeightMin)
            {
                noteHeight = noteHeightMin;
            }

            if (noteHeight > noteHeightMax)
            {
                noteHeight = noteHeightMax;
            }
            NoteHeight = noteHeight;
        }

        /// <summary>
        /// Unhooks from the parent. Otherwise the parent's event keeps a reference to this model
        /// and keeps calling the handler after the panel is gone.
        /// </summary>
        public void Dispose()
        {
            if (parent != null)
            {
                parent.PropertyChanged -= parent_PropertyChangedHandler;
            }
        }
    }
}
