using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EBooking
{
    using cz.valvivex.com.EBooking;

    using EbookingContract;

    public class ToDoTaskPresenter : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// Most getters dereference this record directly, so they need Data to be non-null.
        /// </summary>
        private ToDoTask data;

        private string groupLabel = string.Empty;

        private int groupLevel;

        private bool isSatisfactionPossible;

        private bool isVisible;

        private IToDoTaskPresenterParent parent;

        public ToDoTaskPresenter(ToDoTask data, IToDoTaskPresenterParent parent)
        {
            this.Data = data;

            this.parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no resolved calendar this shows the all-calendars label, with one the full name,
        /// and with several the short names. For example, short names "A" and "B" give "A, B".
        /// </summary>
        public string CalendarLabel
        {
            get
            {
                string ret = ToDoTaskSummaryEmbededFormModel.ALL_CALENDARS_SELECTED_LABEL;

                Calendar[] cals = this.getCalendars();
                if (cals.Length == 1)
                {
                    ret = cals.First().Name;
                }
                if (cals.Length > 1)
                {
                    ret = string.Join(", ", cals.Select(x => x.ShortName).ToArray());
                }

                return ret;
            }
        }

        public string CalendarLabelTooltip
        {
            get
            {
                string ret = string.Empty;

                Calendar[] cals = this.getCalendars();
                if (cals.Length == 1)
                {
                    ret = cals.First().Name;
                }
                if (cals.Length > 1)
                {
                    // The leading newline starts the list on its own line after the "Kalendáře:"
                    // caption in ToolTipRow.
                    ret = "\n" + string.Join("\n", cals.Select(x => x.Name).ToArray());
                }
                // This also covers a single calendar whose Name is empty.
                if (ret == string.Empty)
                {
                    ret = ToDoTaskSummaryEmbededFormModel.ALL_CALENDARS_SELECTED_LABEL;
                }

                return ret;
            }
        }

        public ToDoTask Data
        {
            get
            {
                return this.data;
            }

            set
            {
                this.data = value;
                this.NotifyChangeAll();
            }
        }

        [Bindable(true)]
        public bool Done
        {
            get
            {
                // Any resolution other than "NONE" counts as done, including values set outside
                // this class.
                return (this.Data.ResolutionType != null
                        && this.Data.ResolutionType != "NONE");
            }

            set
            {
                if (value)
                {
                    // Unchecking always writes "NONE", so an earlier, more specific resolution
                    // type is lost.
                    this.Data.ResolutionType = "DONE_MANUAL";
                }
                else
                {
                    this.Data.ResolutionType = "NONE";
                }

                // ResolutionLabel and ToolTipRow are both derived from ResolutionType, so they are
                // refreshed together with Done.
                this.OnPropertyChanged("Done");
                this.OnPropertyChanged("ResolutionLabel");
                this.OnPropertyChanged("ToolTipRow");
            }
        }

        /// <summary>
        /// Todo date (EndDate)
        /// </summary>
        [Bindable(true)]
        public DateTime? EndDate
        {
            get
            {
                return this.Data.EndDate;
            }
        }

        [Bindable(true)]
        public string GroupLabel
        {
            get
            {
                return this.groupLabel;
            }

            set
            {
                // The change notification fires only when the value actually differs. GroupLevel
                // and IsSatisfactionPossible follow the same rule, but IsVisible notifies on every
                // assignment.
                if (this.groupLabel != value)
                {
                    this.groupLabel = value;
                    this.OnPropertyChanged("GroupLabel");
                }
            }
        }

        public int GroupLevel
        {
            get
            {
                return this.groupLevel;
            }

            set
            {
                if (this.groupLevel != value)
                {
                    this.groupLevel = value;
                    this.OnPropertyChanged("GroupLevel");
                }
            }
        }

        public string Id
        {
            get
            {
                return this.Data.Id;
            }
        }

        public bool IsSatisfactionPossible
        {
            get
            {
                return this.isSatisfactionPossible;
            }

            set
            {
                if (this.isSatisfactionPossible != value)
                {
                    this.isSatisfactionPossible = value;
                    this.OnPropertyChanged("IsSatisfactionPossible");
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                this.isVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }

        [Bindable(true)]
        public string Label
        {
            get
            {
                return this.Data.Label;
            }
        }

        [Bindable(true)]
        public string Note
        {
            get
            {
                return this.Data.Note;
            }
        }

        [Bindable(true)]
        public string PatientName
        {
            get
            {
                return this.Data.PatientName;
            }
        }

        [Bindable(true)]
        public string PriorityLabel
        {
            get
            {
                // A priority of 0 is shown as "-".
                return this.Data.Priority != 0 ? this.Data.Priority.ToString() : "-";
            }
        }

        [Bindable(true)]
        public string RepetitionLabel
        {
            get
            {
                return this.Data.Repetition.ToString();
            }
        }

        public string ResolutionLabel
        {
            get
            {
                string retVal =
                    ToDoTaskResolution.ToDoTaskResolutionToResoultionLabel(
                        this.Data.ResolutionType);

                // The active state is replaced by the short label plus completed and planned
                // counts. For example, 2 linked appointments with Repetition 3 give "<short label>
                // 2/3".
                if (retVal == ToDoTaskResolution.RESOLUTION_ACTIVE_LABEL)
                {
                    retVal = string.Format(
                        "{0} {1}/{2}",
                        ToDoTaskResolution.RESOLUTION_ACTIVE_LABEL_SHORT,
                        this.resolutionCount,
                        this.RepetitionLabel);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Todo date (StartDate)
        /// </summary>
        [Bindable(true)]
        public DateTime? StartDate
        {
            get
            {
                return this.Data.StartDate;
            }
        }

        [Bindable(true)]
        public string ToolTipRow
        {
            get
            {
                // The placeholders do not follow argument order: {9} is the completed count, {7}
                // the repetition and {6} the calendar tooltip. Null dates format as empty text.
                var ret = string.Format(
                    "Datum: {0:d.M.yyyy} - {1:d.M.yyyy}\nPacient: {2}\nÚkol: {3}\nStatus: {4}\nPriorita: {5}\nSplněno: {9}/{7}\nKalendáře: {6}\nPoznámka: {8}",
                    this.Data.StartDate,
                    this.Data.EndDate,
                    this.PatientName,
                    this.Label,
                    ToDoTaskResolution.ToDoTaskResolutionToResoultionLabel(this.Data.ResolutionType),
                    this.PriorityLabel,
                    this.CalendarLabelTooltip,
                    this.RepetitionLabel,
                    this.Note,
                    this.resolutionCount);

                return ret;
            }
        }

        private bool IsFueatureSatisfactoryTask
        {
            get
            {
                var retVal = false;

                // The parent is consulted only when satisfaction is possible. Otherwise the result
                // is false without a call.
                if (this.IsSatisfactionPossible)
                {
                    retVal = this.parent.IsFueatureSatisfactoryTask(this.Data.StartDate, this.Data.EndDate, this.Data.Id);
                }

                return retVal;
            }
        }

        private string resolutionCount
        {
            get
            {
                // The completed count is the number of linked appointment ids, or "0" when there
                // are none.
                return this.Data.ResolutionAppointmentsIds != null
                    ? this.Data.ResolutionAppointmentsIds.Length.ToString()
                    : "0";
            }
        }

        /// <summary>
        /// Both dated: the earlier EndDate sorts first, and equal dates give 0. A null EndDate on
        /// this task against a dated other gives 1, and the reverse gives -1, so undated tasks sort
        /// last. Both null, or an obj that is not a presenter, gives 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            var retVal = 0;

            var current = this;
            var other = obj as ToDoTaskPresenter;
            if (other != null)
            {
                if (current.EndDate != null)
                {
                    if (other.EndDate != null)
                    {
                        if (current.EndDate.Value > other.EndDate.Value)
                        {
                            retVal = 1;
                        }

                        if (current.EndDate.Value < other.EndDate.Value)
                        {
                            retVal = -1;
                        }
                    }
                }

                if (current.EndDate == null)
                {
                    if (other.EndDate != null)
                    {
                        retVal = 1;
                    }
                }

                if (current.EndDate != null)
                {
                    if (other.EndDate == null)
                    {
                        retVal = -1;
                    }
                }
            }

            return retVal;
        }

        public override string ToString()
        {
            // Math.Min keeps Substring from throwing when the Id is shorter than four characters.
            string s = Id.ToString().Substring(0, Math.Min(4, Id.ToString().Length));

            return string.Format(
                " Id:{5} IsVisible:{1}, IsIsSatisfactionPossible:{2}, IsFueatureSatisfactoryTask:{3} GROUPLEVEL:{4} Label:{0}",
                this.Label,
                this.IsVisible,
                this.IsSatisfactionPossible,
                this.IsFueatureSatisfactoryTask,
                this.GroupLevel,
                s);
        }

        /// <summary>
        /// The result keeps the order of Data.Calendars, drops ids missing from the parent's list
        /// and repeats duplicated ids. The parent is queried on every call, so each CalendarLabel
        /// or tooltip read repeats the lookup.
        /// </summary>
        private Calendar[] getCalendars()
        {
            var retVal = new Calendar[0];

            if (this.Data != null && this.Data.Calendars != null && this.Data.Calendars.Length != 0)
            {
                var qCals = new Queue<Calendar>();

                List<Calendar> allCals = this.parent.GetCalendars(false);

                foreach (Guid calId in this.Data.Calendars)
                {
                    Calendar c = allCals.Where(x => x.Id == calId).FirstOrDefault();
                    if (c != null)
                    {
                        qCals.Enqueue(c);
                    }
                }

                retVal = qCals.ToArray();
            }

            return retVal;
        }

        /// <summary>
        /// Raised after Data is replaced, so that bindings reread the listed properties from the
        /// new record.
        /// </summary>
        private void NotifyChangeAll()
        {
            this.OnPropertyChanged("IsVisible");
            this.OnPropertyChanged("Label");
            this.OnPropertyChanged("StartDate");
            this.OnPropertyChanged("EndDate");
            this.OnPropertyChanged("PatientName");
            this.OnPropertyChanged("Note");

            this.OnPropertyChanged("Done");
            this.OnPropertyChanged("ResolutionLabel");
            this.OnPropertyChanged("PriorityLabel");
            this.OnPropertyChanged("RepetitionLabel");
            this.OnPropertyChanged("CalendarLabel");
            this.OnPropertyChanged("GroupLabel");
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that the null check and the call use the same
            // delegate. Null or empty property names raise nothing.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null && !string.IsNullOrEmpty(propertyName))
            {
                try
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (NullReferenceException)
                {
                }
            }
        }
        public static System.Random rnd = new Random();
    }
}
