/*
 * Model of the day note panel (DayNoteControl): shows the note of the day under the calendar cursor
 * and lets the user edit, save and delete it. Notes are read and written through the data manager.
 */
using EbookingContract;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace EBooking
{
    /// <summary>
    /// Keeps the cursor's day, its stored note and a separate edit buffer. The stored note changes
    /// only on load, save or delete, so cancelling an edit restores it.
    /// </summary>
    public class DayNoteModel : INotifyPropertyChanged, IDisposable
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DayNoteModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DayNoteModel).ToString(), "1");

        private readonly IDayNoteModelParent parent;
        private Dispatcher dispatcher;
        private IDisposable loadSubscription;
        private DateTime? date;
        private string note;
        private string editedNote;
        private bool isEditMode;

        public event PropertyChangedEventHandler PropertyChanged;

        public DayNoteModel(IDayNoteModelParent parent)
        {
            this.parent = parent;
            // Needed to follow cursor moves and panel state; Dispose removes it.
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        /// <summary>Day the note belongs to.</summary>
        public DateTime? Date => date;

        /// <summary>The stored note of the day.</summary>
        public string Note => note;

        /// <summary>The text in the edit box.</summary>
        public string EditedNote
        {
            get { return editedNote; }
            set { editedNote = value; OnPropertyChanged(nameof(EditedNote)); }
        }

        /// <summary>
        /// Visibility depends on edit mode, so IsUserControlVisible is raised along with it.
        /// </summary>
        public bool IsEditMode
        {
            get { return isEditMode; }
            private set
            {
                isEditMode = value;
                OnPropertyChanged(nameof(IsEditMode));
                OnPropertyChanged(nameof(IsUserControlVisible));
            }
        }

        /// <summary>
        /// The expanded state lives in the parent and is shared with it. Changes made on the parent
        /// side come back through Parent_PropertyChanged.
        /// </summary>
        public bool IsExpanded
        {
            get { return parent.DayNoteControlExpanded; }
            set { parent.DayNoteControlExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        /// <summary>The panel shows while the day has a note or the note is being edited, and the e-services panel is closed.</summary>
        public bool IsUserControlVisible => !parent.IsEsPanelOpen && (isEditMode || !string.IsNullOrEmpty(note));

        public double Width => parent.LeftInfoPannelItemWidth;

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            // Without a cursor the panel starts on today.
            LoadDate(parent.CurrentCursorRef != null ? parent.CurrentCursorRef.Date.Date : DateTime.Today);
        }

        /// <summary>Opens the editor on the note of the given day.</summary>
        public void EditDate(DateTime day)
        {
            // EditedNote copies the note known at this moment. If the day changes and its load
            // finishes later, edit mode is already on, so the arriving note updates Note but not
            // the edit text.
            LoadDate(day.Date);
            EditedNote = note;
            IsEditMode = true;
            IsExpanded = true;
        }

        /// <summary>
        /// Does nothing until a day has been loaded.
        /// </summary>
        public void Edit()
        {
            if (date.HasValue)
            {
                EditDate(date.Value);
            }
        }

        /// <summary>
        /// Drops the edit text by copying the stored note back; the day stays the same.
        /// </summary>
        public void CancelEdit()
        {
            EditedNote = note;
            IsEditMode = false;
        }

        public void SaveNoteToDb()
        {
            if (!date.HasValue)
            {
                return;
            }
            // A blank edit deletes the note instead of storing whitespace.
            if (string.IsNullOrWhiteSpace(editedNote))
            {
                DeleteNoteFromDb();
                return;
            }
            parent.DayNoteModelDataManager.SaveNoteToDb(new DayNote() { Date = date.Value, Note = editedNote });
            // The shown note is set straight from the saved text, without a reload.
            SetNote(editedNote);
            IsEditMode = false;
        }

        public void DeleteNoteFromDb()
        {
            if (!date.HasValue)
            {
                return;
            }
            parent.DayNoteModelDataManager.DeleteNoteFromDb(date.Value);
            SetNote(null);
            // With both the note and edit mode gone, IsUserControlVisible becomes false and the
            // panel hides.
            EditedNote = null;
            IsEditMode = false;
        }

        public void Dispose()
        {
            parent.PropertyChanged -= Parent_PropertyChanged;
            loadSubscription?.Dispose();
            loadSubscription = null;
        }

        private void LoadDate(DateTime day)
        {
            // The same day means no new query, so cursor moves within one day keep the loaded
            // note. For example, moving from 9:00 to 14:00 of that day reuses it.
            if (date == day)
            {
                return;
            }
            date = day;
            OnPropertyChanged(nameof(Date));
            // The old subscription is dropped so that a slow answer for the previous day cannot
            // arrive; the date check inside guards the same case.
            loadSubscription?.Dispose();
            IObservable<DayNote[]> notes = parent.DayNoteModelDataManager.GetDayNoteByDatesObservable(new[] { day });
            if (dispatcher != null)
            {
                notes = notes.ObserveOn(dispatcher);
            }
            loadSubscription = notes.Subscribe(
                dn =>
                {
                    if (date == day)
                    {
                        DayNote found = (dn ?? new DayNote[0]).FirstOrDefault(n => n.Date.Date == day);
                        SetNote(found != null ? found.Note : null);
                        // Outside edit mode the edit box follows the loaded note; in edit mode the
                        // user's text is kept.
                        if (!isEditMode)
                        {
                            EditedNote = note;
                        }
                    }
                },
                ex => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|LoadDate FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex)));
        }

        private void SetNote(string value)
        {
            // Visibility depends on the note being non-empty, so a second notification is needed.
            note = value;
            OnPropertyChanged(nameof(Note));
            OnPropertyChanged(nameof(IsUserControlVisible));
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IDayNoteModelParent.CurrentCursorRef):
                    // While editing, cursor moves do not switch the day, so the edited text stays
                    // with its own day. A null cursor keeps the current day.
                    if (!isEditMode && parent.CurrentCursorRef != null)
                    {
                        LoadDate(parent.CurrentCursorRef.Date.Date);
                    }
                    break;
                // The remaining cases pass parent changes on to the bound properties built from
                // them.
                case nameof(IDayNoteModelParent.IsEsPanelOpen):
                    OnPropertyChanged(nameof(IsUserControlVisible));
                    break;
                case nameof(IDayNoteModelParent.DayNoteControlExpanded):
                    OnPropertyChanged(nameof(IsExpanded));
                    break;
                case nameof(IDayNoteModelParent.LeftInfoPannelItemWidth):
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
