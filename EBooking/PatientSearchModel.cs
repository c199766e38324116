/*
 * Drives a paged patient search grid. loadData asks the data manager for one more row than the
 * 23-row page and trims the surplus to learn whether a further page exists. It can append
 * unregistered patients built from appointment labels, then refills the shared dataGridData
 * collection. Keyboard and button handlers move the selection and call NextPage, which pages from
 * the anchor of the first or last real row. Init must run first: it wires throttled Rx pipelines
 * that reload on FilterTbText changes and, after each burst of grid changes, fetch presence flags
 * and notes for the shown rows. Dispose tears those pipelines down.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace EBooking
{
    public class PatientSearchModel : INotifyPropertyChanged, IDisposable, IPatientSearchItemModelParent
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Quiet period in milliseconds after the last FilterTbText change before the search
        /// reloads, so typing a word triggers one query instead of one per keystroke.
        /// </summary>
        private const int PATIENT_SERACH_THROTTLE_TIMEOUT = 300;

        /// <summary>
        /// Supplies the presence-marking switches read in Init and the note-column switch read in
        /// PatientNoteCollumnVisibility and Init.
        /// </summary>
        private IPresenceConfig config;

        /// <summary>
        /// loadData clears and refills this same instance, and the Init pipelines listen to its
        /// CollectionChanged event and look up rows in it when results arrive.
        /// </summary>
        private ObservableCollection<PatientSearchItemModel> dataGridData = new ObservableCollection<PatientSearchItemModel>();
        public ObservableCollection<PatientSearchItemModel> DataGridData
        {
            get { return dataGridData; }
            set
            {
                dataGridData = value;
                OnPropertyChanged("DataGridData");
            }
        }

        /// <summary>
        /// Can be -1 or past the end, which PatientSelected treats as no selection. loadData sets
        /// it to 0 when it fills rows, and the navigation handlers overwrite it right after
        /// loading.
        /// </summary>
        private int datagridSelectedIndex;
        public int DatagridSelectedIndex
        {
            get { return datagridSelectedIndex; }
            set
            {
                datagridSelectedIndex = value;
                OnPropertyChanged("DatagridSelectedIndex");
            }
        }

        private IPatientSearchDataManager dataManager;

        /// <summary>
        /// Set by Init and used to bring throttled filter reloads back onto the UI thread.
        /// </summary>
        Dispatcher Dispatcher;
        private string filterTbText;
        public string FilterTbText
        {
            get { return filterTbText; }
            set
            {
                filterTbText = value;
                OnPropertyChanged("FilterTbText");
            }
        }

        private IDisposable filterTbTextChangedSubscription;
        /// <summary>
        /// Text that InitData places into the filter, uppercased, before the first load.
        /// </summary>
        public string InitSearchFragment { get; set; }

        /// <summary>
        /// Page size. loadData requests one more than this, so with 23 it asks for 24, and a 24th
        /// result means another page exists in the paging direction.
        /// </summary>
        private int numberRows = 23;

        /// <summary>
        /// Set only by loadData, and true only when a page of exactly numberRows real rows came
        /// back with more rows forward, or was loaded backward from an anchor.
        /// </summary>
        private bool nextBtEnabled;
        public bool NextBtEnabled
        {
            get { return nextBtEnabled; }
            private set
            {
                nextBtEnabled = value;
                OnPropertyChanged("NextBtEnabled");
            }
        }

        private IDisposable notesSubscription;

        /// <summary>
        /// Collapsed only when the config flag is explicitly true; null or false keep the note
        /// column visible.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public Visibility PatientNoteCollumnVisibility
        {
            get
            {
                var result = Visibility.Visible;
                if (this.config.PatientSearchNoteDissabled != null)
                {
                    if (this.config.PatientSearchNoteDissabled == true)
                    {
                        result = Visibility.Collapsed;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// For a row with an AIS id, fetches the patient from the data manager by that id parsed as
        /// an integer; a non-numeric id yields a wrapper around null. A row without an id but
        /// flagged virtual becomes a PatientVirtual built from its name, Rc and note. Any other
        /// row, or an out-of-range index, gives null.
        /// </summary>
        public AbstractPatient PatientSelected
        {
            get
            {
                AbstractPatient result = null;
                if (DatagridSelectedIndex < 0 || DatagridSelectedIndex >= DataGridData.Count)
                {
                    return result;
                }
                var selItem = DataGridData[DatagridSelectedIndex];
                if (selItem != null)
                {
                    var patId = selItem.PatientAisId;
                    if (!string.IsNullOrWhiteSpace(patId))
                    {
                        cz.valvivex.com.EBooking.Patient patient = null;
                        var patItem = DataGridData.Where(x => x.PatientAisId == patId).FirstOrDefault();
                        int aisId = 0;
                        if (int.TryParse(patItem.PatientAisId, out aisId))
                        {
                            patient = dataManager.GetPatientInfo(aisId);
                        }
                        result = new AbstractPatient(patient);
                    }
                    else if (selItem.IsVirtualPatientModel)
                    {
                        result = new AbstractPatient(new PatientVirtual(selItem.Name, selItem.Rc, selItem.Note));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Rows returned by GetPatients for the current load after the surplus row is trimmed;
        /// replaced on every load.
        /// </summary>
        private List<PatientSearchItemData> patientSearchItems = new List<PatientSearchItemData>();

        /// <summary>
        /// Unregistered patients derived from appointment labels for the current load; cleared at
        /// the start of loadData.
        /// </summary>
        private List<PatientVirtual> patientsVirtual = new List<PatientVirtual>();
        
        private IDisposable presenceSubscription;

        private bool prevBtEnabled;
        public bool PrevBtEnabled
        {
            get { return prevBtEnabled; }
            private set
            {
                prevBtEnabled = value;
                OnPropertyChanged("PrevBtEnabled");
            }
        }

        /// <summary>
        /// When true, pages shorter than numberRows are topped up with virtual patients taken from
        /// appointment labels.
        /// </summary>
        private bool SearchVirtualPacs;

        /// <summary>
        /// 670 when the note column shows, 370 when it is collapsed.
        /// </summary>
        public double WidthProp
        {
            get
            {
                double result = 370;
                if (this.PatientNoteCollumnVisibility == Visibility.Visible)
                {
                    result = 670;
                }
                return result;
            }
        }

        public PatientSearchModel(IPatientSearchDataManager dataManager, IPresenceConfig parent, bool searchVirtualPacs)
        {
            this.dataManager = dataManager;
            config = parent;
            SearchVirtualPacs = searchVirtualPacs;
        }

        public void Dispose()
        {
            Dispose2();
        }

        /// <summary>
        /// Disposes each subscription that Init created and nulls it, so repeated calls, or a call
        /// before Init, do nothing further.
        /// </summary>
        public void Dispose2()
        {
            if (presenceSubscription != null)
            {
                presenceSubscription.Dispose();
                presenceSubscription = null;
            }
            if (notesSubscription != null)
            {
                notesSubscription.Dispose();
                notesSubscription = null;
            }
            if (filterTbTextChangedSubscription != null)
            {
                filterTbTextChangedSubscription.Dispose();
                filterTbTextChangedSubscription = null;
            }
        }

        /// <summary>
        /// Loads backward from an empty anchor and then selects the last row; on an empty grid the
        /// selection is left as it was.
        /// </summary>
        public void EndKey()
        {
            loadData(FilterTbText, "", false);
            if (DataGridData.Count == 0)
            {
                return;
            }
            DatagridSelectedIndex = DataGridData.Count - 1;
        }

        /// <summary>
        /// Reloads forward from an empty anchor and selects the top row, even when the grid came
        /// back empty.
        /// </summary>
        public void HomeKey()
        {
            loadData(FilterTbText, "", true);
            DatagridSelectedIndex = 0;
        }

        /// <summary>
        /// Needs the UI dispatcher. The presence and note pipelines are built only when their
        /// config switches allow. Each waits 150 ms after the last CollectionChanged, so one Clear
        /// plus 23 Adds from loadData cause a single request. It then snapshots the AIS ids on the
        /// dispatcher and uses Switch, so a newer request replaces an older one and that older
        /// one's results are dropped.
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            if ((this.config.MarkNotPresentNotExcusedPatients) || (this.config.MarkNotPresentButExcusedPatients))
            {
                presenceSubscription = Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(dataGridData, "CollectionChanged")
                    .Throttle(TimeSpan.FromMilliseconds(150))
                    .ObserveOn(dispatcher)
                    .Select(dummy => dataGridData.Select(pat => pat.PatientAisId).ToArray())
                    .Select(pacIds => dataManager.GetPatientsPresence(pacIds))
                    .Switch()
                    .ObserveOn(dispatcher)
                    .Subscribe(patsPresences =>
                    {
                        foreach (var patPresence in patsPresences)
                        {
                            var patInGrid = dataGridData.Where(pat => pat.PatientAisId == patPresence.PatientAisID).FirstOrDefault();
                            if (patInGrid != null)
                            {
                                // The excused flag is set only when the not-excused flag is not,
                                // so each row shows at most one presence mark; each flag is also
                                // gated by its own config switch.
                                patInGrid.HasPoorPresenceNotPresentedNotExcused = patPresence.HasPoorPresenceNotPresentedNotExcused && config.MarkNotPresentNotExcusedPatients;
                                patInGrid.HasPoorPresenceNotPresentedButExcused = !patInGrid.HasPoorPresenceNotPresentedNotExcused && config.MarkNotPresentButExcusedPatients && patPresence.HasPoorPresenceNotPresentedButExcused;
                            }
                        }
                    });
            }
            // Notes load unless the disable flag is explicitly true, matching the rule in
            // PatientNoteCollumnVisibility.
            if (!this.config.PatientSearchNoteDissabled.HasValue || !this.config.PatientSearchNoteDissabled.Value)
            {
                notesSubscription = Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(dataGridData, "CollectionChanged")
                    .Throttle(TimeSpan.FromMilliseconds(150))
                    .ObserveOn(dispatcher)
                    .Select(dummy => dataGridData.Select(pat => pat.PatientAisId).ToArray())
                    .Select(pacIds => dataManager.GetPatientNoteByUsersIdObservable(pacIds))
                    .Switch()
                    .ObserveOn(dispatcher)
                    .Subscribe(patsNotes =>
                    {
                        foreach (var patNote in patsNotes)
                        {
                            // Rows are matched by AIS id; results for ids no longer in the grid
                            // are ignored.
                            var patInGrid = this.dataGridData.Where<PatientSearchItemModel>(pat => { return pat.PatientAisId == patNote.PatientAisId; }).FirstOrDefault();
                            if (patInGrid != null)
                            {
                                patInGrid.PatientNote = patNote.Note;
                            }
                        }
                    });
            }
            // Reloads forward from an empty anchor 300 ms after the last FilterTbText
            // notification. The reload runs on the dispatcher because loadData changes the bound
            // collection.
            this.filterTbTextChangedSubscription =
                   Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                   .Where(x => x.EventArgs.PropertyName == "FilterTbText")
                   .Select(dummy => new Object())
                   .Throttle(TimeSpan.FromMilliseconds(PATIENT_SERACH_THROTTLE_TIMEOUT))
                   .DistinctUntilChanged()
                   .ObserveOn(Dispatcher)
                   .Subscribe(dummy =>
                   {
                       loadData(FilterTbText, "", true);
                   });
        }

        /// <summary>
        /// Writes the backing field rather than FilterTbText, so no PropertyChanged is raised and
        /// the filter pipeline does not start a second, throttled load of the same text.
        /// </summary>
        public void InitData()
        {
            string text = (String.IsNullOrEmpty(InitSearchFragment)) ? String.Empty : InitSearchFragment.ToUpper();
            this.filterTbText = text;
            loadData(text, "", true);
            DatagridSelectedIndex = 0;
        }

        /// <summary>
        /// The first click jumps to the last row. A click while already on the last row loads the
        /// next page and keeps the same row index, clamped to the new row count. Example: on row 22
        /// of 23, the next page returns 10 rows, so row 9 is selected.
        /// </summary>
        public void NextBtClick()
        {
            int index = DatagridSelectedIndex;
            if (index != DataGridData.Count - 1)
            {
                index = DataGridData.Count - 1;
            }
            else
            {
                if (NextBtEnabled == false)
                {
                    return;
                }
                NextPage(true);
                if (index > DataGridData.Count - 1)
                {
                    index = DataGridData.Count - 1;
                }
            }
            DatagridSelectedIndex = index;
        }

        /// <summary>
        /// Picks the paging anchor: forward uses the last row with an AIS id, backward the first.
        /// Virtual rows have no id and are skipped. With no such row, an empty anchor is passed on
        /// to loadData.
        /// </summary>
        public void NextPage(bool direction)
        {
            string fragment = FilterTbText;

            PatientSearchItemModel edge = null;
            if (direction)
            {
                for (int i = dataGridData.Count - 1; i >=0; i--)
                {
                    if (!String.IsNullOrEmpty(dataGridData[i].PatientAisId))
                    {
                        edge = dataGridData[i];
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i <= dataGridData.Count - 1; i++)
                {
                    if (!String.IsNullOrEmpty(dataGridData[i].PatientAisId))
                    {
                        edge = dataGridData[i];
                        break;
                    }
                }
            }
            string edgePatName = (edge != null) ? edge.Anchor : String.Empty;
            loadData(fragment, edgePatName, direction);
        }

        /// <summary>
        /// From the top row it jumps to row numberRows - 1, which is 22. From any other row it
        /// loads the next page and keeps the index, clamped to the new count. Does nothing when no
        /// next page is available.
        /// </summary>
        public void PageDownKey()
        {
            int index = DatagridSelectedIndex;
            if (index == 0)
            {
                index = numberRows - 1;
            }
            else
            {
                if (NextBtEnabled == false)
                {
                    return;
                }
                NextPage(true);
                if (index > DataGridData.Count - 1)
                {
                    index = DataGridData.Count - 1;
                }
            }
            DatagridSelectedIndex = index;
        }

        /// <summary>
        /// From the last row it jumps to the top. Otherwise it loads the previous page and keeps
        /// the index, clamped to the new count, and does nothing when no previous page exists.
        /// </summary>
        public void PageUpKey()
        {
            int index = DatagridSelectedIndex;
            if (index == DataGridData.Count - 1)
            {
                index = 0;
            }
            else
            {
                if (PrevBtEnabled == false)
                {
                    return;
                }
                NextPage(false);
                if (index > DataGridData.Count - 1)
                {
                    index = DataGridData.Count - 1;
                }
            }
            DatagridSelectedIndex = index;
        }

        /// <summary>
        /// Like PageUpKey, but the jump to the top also needs index &gt; 0, so in a one-row grid
        /// (where index 0 is also the last row) it pages backward instead.
        /// </summary>
        public void PrevBtClick()
        {
            int index = DatagridSelectedIndex;
            if ((index == dataGridData.Count - 1) && (index > 0))
            {
                index = 0;
            }
            else
            {
                if (PrevBtEnabled == false)
                {
                    return;
                }
                NextPage(false);
                if (index > dataGridData.Count - 1)
                {
                    index = dataGridData.Count - 1;
                }
            }
            DatagridSelectedIndex = index;
        }

        /// <summary>
        /// Both buttons are disabled first, so they stay off if the grid ends up empty.
        /// </summary>
        private void loadData(string searchFragment, string edgePatName, bool direction = true)
        {
            this.PrevBtEnabled = false;
            this.NextBtEnabled = false;
            this.patientsVirtual.Clear();
            // The surplus row is trimmed from the far end in the paging direction, which marks
            // that more rows lie that way.
            patientSearchItems = dataManager.GetPatients(searchFragment, edgePatName, numberRows + 1, direction);
            bool prevAvailable = false;
            bool nextAvailable = false;
            while (patientSearchItems.Count > numberRows)
            {
                if (direction)
                {
                    patientSearchItems.RemoveAt(patientSearchItems.Count - 1);
                    nextAvailable = true;
                }
                else
                {
                    patientSearchItems.RemoveAt(0);
                    prevAvailable = true;
                }
            }
            // The side paged from counts as having rows whenever an anchor was given; for a
            // forward load with an empty anchor, prevAvailable stays false.
            if (direction)
            {
                prevAvailable = !String.IsNullOrEmpty(edgePatName);
            }
            else
            {
                nextAvailable = !String.IsNullOrEmpty(edgePatName);
            }

            // Only a page shorter than numberRows gets virtual patients: labels of non-cancelled
            // appointments, deduplicated, each with a fixed Rc text and an empty note.
            if (patientSearchItems.Count < numberRows && this.SearchVirtualPacs)
            {
                var appointments = this.dataManager.GetAppointmentsByLabel(searchFragment, new System.Guid[0], true);
                if (appointments != null)
                {
                    var virtualPacs = appointments.Where(x => !x.Canceled).Select(x => x.Label).Distinct().Select(x => new PatientVirtual(x, "NEZALOŽEN", string.Empty)).ToArray();
                    patientsVirtual.AddRange(virtualPacs);
                }
            }
            // A backward page shorter than numberRows means the start of the list was reached, so
            // the first page is reloaded forward instead, Prev stays disabled and the virtual rows
            // are rebuilt for that page. Example: a backward result of 15 rows is discarded and a
            // forward request for 24 rows is made.
            if (!direction && patientSearchItems.Count < numberRows)
            {
                patientSearchItems = dataManager.GetPatients(searchFragment, "", numberRows + 1, true);
                nextAvailable = false;
                while (patientSearchItems.Count > this.numberRows)
                {
                    patientSearchItems.RemoveAt(patientSearchItems.Count - 1);
                    nextAvailable = true;
                }

                prevAvailable = false;
                this.patientsVirtual.Clear();
                if (patientSearchItems.Count < numberRows && this.SearchVirtualPacs)
                {
                    var appointments = this.dataManager.GetAppointmentsByLabel(searchFragment, new System.Guid[0], true);
                    if (appointments != null)
                    {
                        var virtualPacs = appointments.Where(x => !x.Canceled).Select(x => x.Label).Distinct().Select(x => new PatientVirtual(x, "NEZALOŽEN", string.Empty)).ToArray();
                        patientsVirtual.AddRange(virtualPacs);
                    }
                }
            }
            // Clearing and re-adding fire many CollectionChanged events, which the Init pipelines
            // collapse into one presence request and one note request.
            this.dataGridData.Clear();
            if ((patientSearchItems.Count > 0) || (this.patientsVirtual.Count > 0))
            {
                for (int i = 0; i < patientSearchItems.Count; i++)
                {
                    var pat = patientSearchItems[i];
                    PatientSearchItemModel addPat = new PatientSearchItemModel(pat, (IPatientSearchItemModelParent)this);
                    // Marks a task row that is directly followed by a task-less row, when its
                    // Anchor has four pipe-separated parts and the fourth equals pac_todo. The
                    // last real row is never marked because it has no successor.
                    if ((i + 1 < patientSearchItems.Count) && (pat.HasTask == true) && (patientSearchItems[i + 1].HasTask == false) && (pat.Anchor.Split('|').Length == 4) && (pat.Anchor.Split('|')[3] == "pac_todo"))
                    {
                        addPat.IsLastPatWithTask = true;
                    }
                    dataGridData.Add(addPat);
                }
                // Virtual rows are appended after all real rows, so they never sit between real
                // rows.
                foreach (var virtuaPatInf in this.patientsVirtual)
                {
                    PatientSearchItemModel addPat = new PatientSearchItemModel(virtuaPatInf.Name, virtuaPatInf.Rc, String.Empty);
                    addPat.IsVirtualPatientModel = true;
                    dataGridData.Add(addPat);
                }
                DatagridSelectedIndex = 0;
                // Prev needs at least one real row; Next needs a full page of exactly numberRows
                // real rows.
                if (((patientSearchItems != null) && (patientSearchItems.Count > 0)) 
						&& (prevAvailable == true)
                    )
                {
                    PrevBtEnabled = true;
                }
				if (((patientSearchItems != null) && (patientSearchItems.Count == numberRows)) && (nextAvailable == true))
                {
                    NextBtEnabled = true;
                }
            }
        }

        /// <summary>
        /// Copies the handler to a local, so an unsubscribe between the null check and the call
        /// cannot leave a null delegate being invoked.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
