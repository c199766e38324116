/*
 * Model of the patient note panel (PatientNoteControl): shows the note of the active patient and
 * lets the user edit, save and delete it. Notes are read and written through the data manager.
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
    /// Keeps one loaded patient at a time, identified by patientAisId. An edit session works on
    /// editedNote, separate from the stored note, until it is saved, deleted or cancelled.
    /// </summary>
    public class PatientNoteModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The switch is named after the lower-cased class name and is on by default ("1"); it
        /// gates the trace written when loading a note fails.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PatientNoteModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(PatientNoteModel).ToString(), "1");

        /// <summary>
        /// Besides raising change events, the parent holds the expanded state and the data manager
        /// that reads and writes notes.
        /// </summary>
        private readonly IPatientNoteModelParent parent;
        private Dispatcher dispatcher;
        private IDisposable loadSubscription;
        /// <summary>
        /// The patient whose note is loaded or loading; null means none. LoadPatient compares
        /// against it to skip reloads and to drop stale results.
        /// </summary>
        private string patientAisId;
        private string note;
        /// <summary>
        /// Kept separate from note so that cancelling can restore the stored text.
        /// </summary>
        private string editedNote;
        private bool isEditMode;

        public event PropertyChangedEventHandler PropertyChanged;

        public PatientNoteModel(IPatientNoteModelParent parent)
        {
            this.parent = parent;
            // Released in Dispose; until then, parent changes keep this model updating.
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        /// <summary>The stored note of the patient.</summary>
        public string Note => note;

        /// <summary>The text in the edit box.</summary>
        public string EditedNote
        {
            get { return editedNote; }
            set { editedNote = value; OnPropertyChanged(nameof(EditedNote)); }
        }

        public bool IsEditMode
        {
            get { return isEditMode; }
            // Raises IsUserControlVisible too, since entering edit mode can show the panel for a
            // patient without a note.
            private set
            {
                isEditMode = value;
                OnPropertyChanged(nameof(IsEditMode));
                OnPropertyChanged(nameof(IsUserControlVisible));
            }
        }

        public bool IsExpanded
        {
            // The state lives on the parent, so it is shared with anything else that reads
            // PatientNoteControlExpanded.
            get { return parent.PatientNoteControlExpanded; }
            set { parent.PatientNoteControlExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        /// <summary>
        /// The panel shows when patient notes are on, a patient is active, the e-services panel is
        /// closed and the patient has a note or it is being edited.
        /// </summary>
        public bool IsUserControlVisible =>
            parent.PatientNote == true && parent.ActivePatient != null && !parent.IsEsPanelOpen && (isEditMode || !string.IsNullOrEmpty(note));

        public double Width => parent.LeftInfoPannelItemWidth;

        /// <summary>
        /// The dispatcher is set before the first load, so that load's result arrives on it.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            LoadPatient(parent.ActivePatient != null ? parent.ActivePatient.PatientAisId : null);
        }

        /// <summary>Opens the editor on the note of the given patient.</summary>
        public void EditNote(string patientAisId)
        {
            // When the same patient is already loaded, LoadPatient returns at once and the editor
            // starts from the stored note.
            LoadPatient(patientAisId);
            EditedNote = note;
            IsEditMode = true;
            IsExpanded = true;
        }

        /// <summary>
        /// Does nothing when no patient is loaded.
        /// </summary>
        public void Edit()
        {
            if (patientAisId != null)
            {
                EditNote(patientAisId);
            }
        }

        public void CancelEdit()
        {
            // Throws away the edited text by copying the stored note back, then returns focus to
            // the calendar.
            EditedNote = note;
            IsEditMode = false;
            parent.FocusCalendarControl();
        }

        public void SaveNoteToDb()
        {
            if (patientAisId == null)
            {
                return;
            }
            // Blank or whitespace-only text deletes the note instead of storing it; for example,
            // saving "  " removes the patient's note.
            if (string.IsNullOrWhiteSpace(editedNote))
            {
                DeleteNoteFromDb();
                return;
            }
            parent.PatientNoteModelDataManager.SetPatientNote(new PatientNote(patientAisId, editedNote));
            // The shown note is taken from the edited text right after the call, without reading
            // it back from the store.
            SetNote(editedNote);
            IsEditMode = false;
            parent.FocusCalendarControl();
        }

        public void DeleteNoteFromDb()
        {
            if (patientAisId == null)
            {
                return;
            }
            // After the delete, the panel is hidden unless something else keeps it visible,
            // because the note is null and edit mode ends.
            parent.PatientNoteModelDataManager.DeletePatientNote(patientAisId);
            SetNote(null);
            EditedNote = null;
            IsEditMode = false;
            parent.FocusCalendarControl();
        }

        public void Dispose()
        {
            // Disposing the pending load stops a late result from changing a disposed model.
            parent.PropertyChanged -= Parent_PropertyChanged;
            loadSubscription?.Dispose();
            loadSubscription = null;
        }

        private void LoadPatient(string aisId)
        {
            // The same id, null included, does not reload, so an open edit of that patient keeps
            // its text.
            if (aisId == patientAisId)
            {
                return;
            }
            patientAisId = aisId;
            loadSubscription?.Dispose();
            loadSubscription = null;
            // Clears the note at once, so the previous patient's note is never shown while the new
            // one loads.
            SetNote(null);
            if (aisId == null)
            {
                return;
            }
            // Requests the notes of a one-element id list; the handler picks the note whose id
            // matches.
            IObservable<PatientNote[]> notes = parent.PatientNoteModelDataManager.GetPatientNoteByUsersIdObservable(new[] { aisId });
            if (dispatcher != null)
            {
                notes = notes.ObserveOn(dispatcher);
            }
            loadSubscription = notes.Subscribe(
                pn =>
                {
                    // Ignores results for a patient that is no longer the loaded one.
                    if (patientAisId == aisId)
                    {
                        PatientNote found = (pn ?? new PatientNote[0]).FirstOrDefault(n => n.PatientAisId == aisId);
                        SetNote(found != null ? found.Note : null);
                        // The edit box follows the loaded note only outside edit mode, so text
                        // being edited is not overwritten.
                        if (!isEditMode)
                        {
                            EditedNote = note;
                        }
                    }
                },
                ex => Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|LoadPatient FAILED|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex)));
        }

        /// <summary>
        /// Raises IsUserControlVisible as well, because visibility depends on whether a note
        /// exists.
        /// </summary>
        private void SetNote(string value)
        {
            note = value;
            OnPropertyChanged(nameof(Note));
            OnPropertyChanged(nameof(IsUserControlVisible));
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IPatientNoteModelParent.ActivePatient):
                    // A patient switch leaves edit mode first, so any unsaved edit is dropped and
                    // the panel's visibility is recalculated for the new patient.
                    IsEditMode = false;
                    LoadPatient(parent.ActivePatient != null ? parent.ActivePatient.PatientAisId : null);
                    break;
                case nameof(IPatientNoteModelParent.IsEsPanelOpen):
                // Matched by its literal name; the handler only re-evaluates visibility.
                case "PatientNoteEnabled":
                    OnPropertyChanged(nameof(IsUserControlVisible));
                    break;
                case nameof(IPatientNoteModelParent.PatientNoteControlExpanded):
                    OnPropertyChanged(nameof(IsExpanded));
                    break;
                case nameof(IPatientNoteModelParent.LeftInfoPannelItemWidth):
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
