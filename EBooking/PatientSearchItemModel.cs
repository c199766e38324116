/*
 * Represents one patient row in a search list, built either from a contract data item or from
 * separate values, and exposes text for display binding. The data-item constructor builds a
 * one-line task summary once and keeps the task array. Note joins that summary with the patient
 * note. ToolTip rebuilds a multi-line text from the stored tasks on every read. Only the two
 * presence flags and PatientNote raise PropertyChanged, and setting PatientNote announces Note and
 * ToolTip because both are derived from it.
 */
using EbookingContract;
using System;
using System.Linq;

namespace EBooking
{
    public class PatientSearchItemModel : System.ComponentModel.INotifyPropertyChanged
    {
        public PatientSearchItemModel(PatientSearchItemData dataItem, IPatientSearchItemModelParent parent)
        {
            Name = dataItem.Name;
            Rc = dataItem.Rc;
            PatientAisId = dataItem.PatientAisId;
            Excluded = dataItem.Excluded;
            Anchor = dataItem.Anchor;

            HasToDoTask = dataItem.HasTask;
            tasks = dataItem.Tasks;

            // The summary is built only when the item reports a task, so tasksNote stays null
            // otherwise and Note falls back to the patient note alone.
            if (dataItem.HasTask)
            {
                tasksNote = "Úkoly: ";

                foreach (var task in dataItem.Tasks)
                {
                    var tail = string.Empty;
                    // An end date of DateTime.MaxValue counts as open-ended, so no date is
                    // appended, the same as when EndDate is null.
                    if(task.EndDate.HasValue && task.EndDate.Value != DateTime.MaxValue)
                    {
                        tail = $" do {task.EndDate.Value.ToString("dd.MM.yyyy")}";
                    }
                    
                    // The prefix already ends in a space and the format adds another. For tasks
                    // labelled X and Y without end dates the result is the prefix, two spaces,
                    // then "X | Y".
                    tasksNote = $"{tasksNote} {task.Label}{tail}";

                    // The check compares references with the last element, so no separator follows
                    // the final task, and none follows any earlier entry that is the same instance
                    // as the last.
                    if (task != dataItem.Tasks.Last()) tasksNote = $"{tasksNote} |";
                }
            }

            this.parent = parent;
        }

        /// <summary>
        /// This path never sets tasks or tasksNote, so Note shows only the patient note and ToolTip
        /// lists no tasks. HasToDoTask is set only when true is passed; null and false both leave
        /// it false.
        /// </summary>
        public PatientSearchItemModel(string name, string rc, string patientAisId, string note = null,
            bool? hasPoorPresenceNotPresentedButExcused = null, bool? hasPoorPresenceNotPresentedNotExcused = null, bool? hasToDoTask = false,
            string anchor = null, IPatientSearchItemModelParent parent = null, bool excluded = false)
        {
            Name = name;
            Rc = rc;
            PatientAisId = patientAisId;
            Excluded = excluded;
            this.parent = parent;

            if (note != null) PatientNote = note;
            if (hasPoorPresenceNotPresentedButExcused.HasValue) HasPoorPresenceNotPresentedButExcused = hasPoorPresenceNotPresentedButExcused.Value;
            if (hasPoorPresenceNotPresentedNotExcused.HasValue) HasPoorPresenceNotPresentedNotExcused = hasPoorPresenceNotPresentedNotExcused.Value;
            if (hasToDoTask.HasValue && hasToDoTask.Value) HasToDoTask = true;
            if (!string.IsNullOrEmpty(anchor)) Anchor = anchor;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Anchor { get; private set; }

        public bool HasPoorPresenceNotPresentedButExcused
        {
            get { return hasPoorPresenceNotPresentedButExcused; }
            set
            {
                hasPoorPresenceNotPresentedButExcused = value;
                OnPropertyChanged("HasPoorPresenceNotPresentedButExcused");
            }
        }

        public bool HasPoorPresenceNotPresentedNotExcused
        {
            get { return hasPoorPresenceNotPresentedNotExcused; }
            set
            {
                hasPoorPresenceNotPresentedNotExcused = value;
                OnPropertyChanged("HasPoorPresenceNotPresentedNotExcused");
            }
        }
        public bool HasToDoTask { get; set; }

        public bool IsLastPatWithTask { get; set; }

        public bool IsVirtualPatientModel { get; set; }

        public string Name { get; private set; }
        
        public string Note
        {
            get
            {
                string patNote = string.Empty;

                // The " | " separator is added only when a task summary exists. Trim then strips
                // the summary's trailing or leading spaces, so a note of "abc" alone yields "abc".
                if(!string.IsNullOrEmpty(PatientNote)) patNote = string.IsNullOrEmpty(tasksNote) ? PatientNote : $" | {PatientNote}";
                
                return $"{tasksNote}{patNote}".Trim();
            }
        }

        public string PatientAisId { get; private set; }

        public bool Excluded { get; private set; }

        public string PatientNote
        {
            // The getter is private, so callers can only read the note through Note or ToolTip.
            private get { return patientNote; }
            set
            {
                patientNote = value;
                OnPropertyChanged("Note");
                OnPropertyChanged("ToolTip");
            }
        }
        public string Rc { get; private set; }

        public string ToolTip
        {
            get
            {
                string tasksToolTipText = string.Empty;
                string patNoteOnToolTip = string.Empty;
                
                if (tasks != null)
                {
                    foreach (var task in tasks)
                    {
                        string validityString = string.Empty;
                        string noteString = string.Empty;

                        // A null date formats as empty text, so a task with only a start date
                        // shows the start followed by " - " and nothing after it.
                        // DateTime.MaxValue is printed here, unlike in the summary.
                        if (task.StartDate.HasValue || task.EndDate.HasValue) validityString = $"\nPlatnost: {task.StartDate:dd.MM.yyyy} - {task.EndDate:dd.MM.yyyy}";

                        if (!string.IsNullOrEmpty(task.Note)) noteString = $"\nPoznámka: {task.Note}";

                        // Each task entry starts with a newline, so the first one begins on the
                        // line below the name or the patient note.
                        tasksToolTipText = $"{tasksToolTipText}\nÚkol: {task.Label}{validityString}{noteString}";
                    }
                }
                
                if (!string.IsNullOrEmpty(PatientNote)) patNoteOnToolTip = $"\nPoznámka pacienta: {this.PatientNote}";

                return $"{Name}{patNoteOnToolTip}{tasksToolTipText}";
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        private bool hasPoorPresenceNotPresentedButExcused;
        private bool hasPoorPresenceNotPresentedNotExcused;
        private IPatientSearchItemModelParent parent;
        private string patientNote;
        private ToDoTask[] tasks;
        private string tasksNote;
    }
}
