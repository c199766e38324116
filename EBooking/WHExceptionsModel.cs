/*
 * Backs a screen for browsing, creating, editing and deleting working-hours exception definitions.
 * The data manager supplies definitions newest first in pages, and each one is wrapped in a
 * WHExceptionPresenter inside the observable WHExceptions collection. Edit and New switch on edit
 * mode and keep a cloned snapshot, which Storno puts back. Save and Delete write through the data
 * manager, set Modified, and ask the parent to synchronize calendars when it has an eServices
 * connection. Init must supply a dispatcher before synchronizing, because the result callback runs
 * through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using cz.valvivex.com.EBooking;

namespace EBooking
{
public class WHExceptionsModel : IWHExceptionModelParent, INotifyPropertyChanged
{
private const string eservicesFailMsg = "Nezdařilo se nahrát definice dovolené do eSERVICES.";
/// <summary>
/// Page size. LoadWHExceptions asks for one more record than this, only to learn whether another
/// page exists.
/// </summary>
private readonly int loadCount = 200;
/// <summary>
/// Set by NewWHExceptionClick so that SaveWHExceptionClick does not look for an existing entry to
/// remove before inserting.
/// </summary>
private bool isNewWHexception = false;
private bool moreWHXexcExist;
/// <summary>
/// Upper date bound for the next page. MaxValue means the newest page. The filter setter resets it,
/// and LoadMoreWHExceptionClick moves it back.
/// </summary>
private DateTime startBeforeDate = DateTime.MaxValue;
public Action<string> ErrorMessageService { private get; set; }
private bool _canExecute = true;
private WHExceptionPresenter selectedItem;
private PlanningSource planningSourceFilter;
private IWHExceptionsModelDataManager datamanager;
private IWHExceptionsModelParent parent;
private System.Windows.Input.ICommand _editClickCommand;
private System.Windows.Input.ICommand _stornoClickCommand;
private System.Windows.Input.ICommand _newClickCommand;
private System.Windows.Input.ICommand _delClickCommand;
private System.Windows.Input.ICommand _saveClickCommand;
private System.Windows.Input.ICommand _loadMoreClickCommand;
/// <summary>
/// Id to select after the next load. LoadWHExceptions reads it once and then clears it.
/// </summary>
private Nullable<Guid> _whExceptionToSelect;
private AppoimtmentFaceItem[] _faces;
private Dispatcher _dispatcher;
/// <summary>
/// Clone taken when edit mode starts. StornoWHExceptionClick restores it into the collection and
/// the selection.
/// </summary>
private WHExceptionPresenter previouslySelectedItem = null;
/*"Funkce služby pro zrušení neuložených změn."*/
public Action CancelService { get; set; }
public Func<string, string, bool> QuestionMessageService { private get; set; }
public bool Modified { get; private set; }
public event PropertyChangedEventHandler PropertyChanged;

/// <summary>
/// The requested id is parsed before the first load, so that load can select the matching
/// definition.
/// </summary>
public WHExceptionsModel(IWHExceptionsModelDataManager datamanager, IWHExceptionsModelParent parent, string whexcidToSelect) {
this.datamanager = datamanager;
this.parent = parent;
SelectWHexception(whexcidToSelect);
LoadWHExceptions(false);
IsEditMode = false;
}
#region viewmodel

[System.ComponentModel.Bindable(true)]
public System.Windows.Input.ICommand DeleteWHExcCommand {
// Each command is created lazily and only once, so later changes to _canExecute are not seen by an
// already-built command.
get { return _delClickCommand ?? (_delClickCommand = new CommandHandler(() => DeleteWHExceptionClick(), _canExecute)); }
}

[System.ComponentModel.Bindable(true)]
public System.Windows.Input.ICommand EditWHExcCommand {
get { return _editClickCommand ?? (_editClickCommand = new CommandHandler(() => EditWHExceptionClick(), _canExecute)); }
}

/// <summary>
/// Built on first read with appFaces false, which means category ids are looked up with an offset
/// of 100.
/// </summary>
public AppoimtmentFaceItem[] Faces {
get {
if(_faces == null)
LoadFaces(false);
return _faces;
}
set { _faces = value; }
}

[System.ComponentModel.Bindable(true)]
public bool IsEditEnabled {
get { return !IsEditMode && SelectedItem != null; }
}

[System.ComponentModel.Bindable(true)]
public bool IsEditMode { get; private set; }

[System.ComponentModel.Bindable(true)]
public System.Windows.Input.ICommand LoadOlderWHExcCommand {
get { return _loadMoreClickCommand ?? (_loadMoreClickCommand = new CommandHandler(() => LoadMoreWHExceptionClick(), _canExecute)); }
}

[System.ComponentModel.Bindable(true)]
public bool MoreWHExcExist {
get { return moreWHXexcExist; }
}

[System.ComponentModel.Bindable(true)]
public System.Windows.Input.ICommand NewWHExcCommand {
get { return _newClickCommand ?? (_newClickCommand = new CommandHandler(() => NewWHExceptionClick(), _canExecute)); }
}

[System.ComponentModel.Bindable(true)]
public PlanningSource PlanningSourceFilter {
get {
return planningSourceFilter;
}
// A new filter restarts paging from the newest record and replaces the whole list.
set { 
planningSourceFilter = value;
startBeforeDate = DateTime.MaxValue;
LoadWHExceptions(true); 
}
}

[System.ComponentModel.Bindable(true)]
public System.Windows.Input.ICommand SaveWHExcCommand {
get { return _saveClickCommand ?? (_saveClickCommand = new CommandHandler(() => SaveWHExceptionClick(), _canExecute)); }
}

[System.ComponentModel.Bindable(true)]
public WHExceptionPresenter SelectedItem {
get {
return selectedItem;
}
// Selection changes from the view are ignored while editing, so the edited presenter stays
// selected until Save or Storno.
set { 
if(IsEditMode)
return;
selectedItem = value;
OnPropertyChanged("SelectedItem");
OnPropertyChanged("IsEditEnabled"); 
}
}

[System.ComponentModel.Bindable(true)]
public System.Windows.Input.ICommand StornoWHExcCommand {
get { return _stornoClickCommand ?? (_stornoClickCommand = new CommandHandler(() => StornoWHExceptionClick(), _canExecute)); }
}

[System.ComponentModel.Bindable(true)]
public bool TimeControlsEnabled {
get {
return IsEditMode && selectedItem != null && !selectedItem.IsAllDay;
}
}

[System.ComponentModel.Bindable(true)]
public System.Collections.ObjectModel.ObservableCollection<WHExceptionPresenter> WHExceptions { get; set; }
#endregion

#region view methods

public void AllDayEventSet()
{
OnPropertyChanged("TimeControlsEnabled");
}

/// <summary>
/// Sources sorted by name, with two entries placed in front: the "none" entry first, then the
/// all-organisation entry. The "none" entry uses Guid.Empty, which loading and saving treat as "no
/// filter".
/// </summary>
public List<PlanningSource> GetAllPlanningSources()
{
List<PlanningSource> planningSources = datamanager.GetPlanningSources().OrderBy(ps => ps.Name).ToList();
planningSources.Insert(0, PlanningSource.GetAllOrgPlanningSource());
planningSources.Insert(0, new PlanningSource(Guid.Empty, "žádný", PlanningSourceType.NONE));
return planningSources;
}

public MultiSelectListModel GetMultiSelectListModel(string itemsLabel)
{
List<ISelectable> selectableSources = getSelectablePlanningSources();
// Needs a non-null SelectedItem. The "all" box starts checked when the item already holds the
// all-organisation source.
bool isCheckedAll = SelectedItem.Sources.Where(source => source.Id == PlanningSource.ALL_ORG_WHEXC_ID).FirstOrDefault() != null;
IMultiSelectListStrategy strategy = new MultiSelectListStrategySelectAllWithoutAll(PlanningSource.ALL_ORG_WHEXC_TEXT, PlanningSource.ALL_ORG_WHEXC_ID, isCheckedAll);
return new MultiSelectListModel(selectableSources, itemsLabel, strategy, "Vybrat", "");
}

/*"Vrací model pro prezentační komponentu pro 2 skupiny zdrojů."*/
public DoubleMultiSelectListModel GetDoubleMultiSelectListModel(string firstItemsLabel, string nextItemsLabel, string selectionSwitchTitle)
{
List<ISelectable> firstSelectables = getSelectablePlanningSources();
// The second group offers only the planning sources whose ids match the parent's active calendars.
List<ISelectable> nextSelectables = getSelectablePlanningSources(true);
bool isCheckedAll = SelectedItem.Sources.Where(source => source.Id == PlanningSource.ALL_ORG_WHEXC_ID).FirstOrDefault() != null;
IMultiSelectListStrategy strategy = new MultiSelectListStrategySelectAllWithoutAll(PlanningSource.ALL_ORG_WHEXC_TEXT, PlanningSource.ALL_ORG_WHEXC_ID, isCheckedAll);
return new DoubleMultiSelectListModel(firstSelectables, firstItemsLabel, nextSelectables, nextItemsLabel, selectionSwitchTitle, strategy, "Vybrat", "");
}

/*"Zavolá se metoda služby, která inicializuje dispatcher potřebný k volání eservices z jiného threadu."*/
public void Init(Dispatcher dispatcher)
{
// Used by SynchronizeCalendarsEServices to deliver the eServices result back on this dispatcher's
// thread.
_dispatcher = dispatcher;
}

/*"V případě příchodu parametru jako GUID definice výl.
je tato výl. po načtení vybrána jako zvolená."*/
public void SelectWHexception(string whexcidstr)
{
Guid wheuid = Guid.Empty;
// A string that does not parse, including null, clears any pending selection.
if(Guid.TryParse(whexcidstr, out wheuid))
_whExceptionToSelect = wheuid;
else
_whExceptionToSelect = null;
}

public void SetPlanningSourcesFromMultiSelectList(MultiSelectListModel multiSelectModel)
{
PlanningSource[] sources = multiSelectModel.GetSelectedObjects().Select(o =>
{
PlanningSource ps = null;
// The all-organisation choice comes back as its Guid marker rather than a PlanningSource, so it is
// replaced by the shared all-organisation source. Any other object that is not a PlanningSource
// becomes null.
if(o.GetType() == typeof(Guid) && (Guid)o == PlanningSource.ALL_ORG_WHEXC_ID) {
ps = PlanningSource.GetAllOrgPlanningSource();
} else
ps = o as PlanningSource;
return ps;
}).ToArray();
SelectedItem.Sources = sources;
}

public void SetPlanningSourcesFromDoubleMultiSelectList(DoubleMultiSelectListModel doubleMultiSelectModel)
{
PlanningSource[] sources = doubleMultiSelectModel.GetSelectedObjects().Select(o =>
{
PlanningSource ps = null;
if(o.GetType() == typeof(Guid) && (Guid)o == PlanningSource.ALL_ORG_WHEXC_ID) {
ps = PlanningSource.GetAllOrgPlanningSource();
} else
ps = o as PlanningSource;
return ps;
}).ToArray();
SelectedItem.Sources = sources;
}
#endregion
protected void OnPropertyChanged(string name)
{
// Copying the handler to a local keeps an unsubscribe between the check and the call from causing
// a null call.
var handler = PropertyChanged;
if (handler != null)
{
handler(this, new PropertyChangedEventArgs(name));
}
}

private void DeleteWHExceptionClick() {
// QuestionMessageService must be set. Nothing is deleted unless the user confirms.
if(selectedItem != null && QuestionMessageService("Přejete si smazat vybranou dovolenou?", "")) {
datamanager.DeleteWHException(selectedItem.Model);
Modified = true;
if(parent.Eservices != null) {
SynchronizeCalendarsEServices();
}
//"Z kolekce se vyjme prezentátor smazané definice."
for(int i = 0; i < WHExceptions.Count; i++) {
if(WHExceptions.ElementAt(i).Id == selectedItem.Id) {
WHExceptions.Remove(WHExceptions.ElementAt(i));
break;
}
}
// After removal the first remaining definition is selected, or nothing if the list is empty.
selectedItem = WHExceptions.FirstOrDefault();
NotifyView();
}
}

private void EditWHExceptionClick() {
if(selectedItem == null)
return;
// The clone, not the live presenter, is what Storno restores.
previouslySelectedItem = selectedItem.Clone();
IsEditMode = true;
NotifyView();
}

private List<ISelectable> getSelectablePlanningSources(bool onlyActive = false)
{
PlanningSource[] planningSources = datamanager.GetPlanningSources();
PlanningSource[] selectedItemSources = new PlanningSource[]{};
if(selectedItem != null) {
selectedItemSources = selectedItem.Sources;
}
List<ISelectable> sources = new List<ISelectable>();
if(planningSources != null && planningSources.Length > 0) {
if(onlyActive) {
cz.valvivex.com.EBooking.Calendar[] activeCalendars = parent.ActiveCalendars;
// Keeps only the sources whose id appears among the parent's active calendars.
sources = planningSources.Where(item => activeCalendars.Select(ac => ac.Id).ToArray().Contains(item.Id)).ToArray().Select(ps => new SelectableObject(ps, ps.Name) { IsSelected = selectedItemSources.Contains(ps) }).ToList<ISelectable>();
} else {
sources = planningSources.Select(ps => new SelectableObject(ps, ps.Name) { IsSelected = selectedItemSources.Contains(ps) }).ToList<ISelectable>();
}
}
// Both variants are returned ordered by title.
return sources.OrderBy(sel => sel.Title).ToList();
}

/// <summary>
/// Keeps WHExceptions in descending StartDate order by inserting before the first item that starts
/// earlier. For start days 10, 8 and 5, a new item starting on day 7 goes to index 2. Items with an
/// equal start are passed over, so the new one lands after them.
/// </summary>
private void insertPresenter(WHExceptionPresenter presenter)
{
bool inserted = false;
for(int i = 0; i < WHExceptions.Count(); i++) {
if(WHExceptions.ElementAt(i).StartDate < presenter.StartDate) {
WHExceptions.Insert(i, presenter);
inserted = true;
break;
}
}
if(!inserted)
WHExceptions.Add(presenter);
}

private void LoadFaces(bool appFaces) {
// Each row holds three strings that become the face's constructor arguments.
string[,] faces = CalendarBrushes.GetCalendarBrushes().GetAppBrushesDefs();
List<Category> categories = parent.GetCategories();
//"Poslední definice se nenačítá, protože je to definice všech ostatních AppointmentFace."
int count = faces.GetLength(0) - 1;
_faces = new AppoimtmentFaceItem[count];
int catID = 0;
for(int i = 0; i < count; i++) {
catID = i;
// For view faces the category id is the index plus 100, so face 3 looks up category 103. Without a
// match, the label stays the index text.
if(!appFaces)
catID += 100;
string label = i.ToString();
foreach(Category cat in categories) {
if(cat.Id == catID) {
label = cat.Label;
break;
}
}
AppoimtmentFaceItem face = new AppoimtmentFaceItem(i, faces[i, 0], faces[i, 1], faces[i, 2], label);
_faces[i] = face;
}
}

private void LoadMoreWHExceptionClick() {
// Because the list is ordered newest first, the earliest StartDate is the oldest loaded item.
WHExceptionPresenter lastWH = WHExceptions.OrderBy(wh => wh.StartDate).FirstOrDefault();
if(lastWH != null) {
startBeforeDate = lastWH.StartDate;
// Every loaded entry on that oldest calendar date is removed before the next page is appended,
// using that date as the bound.
for(int i = WHExceptions.Count - 1; i >= 0; i--) {
if(WHExceptions.ElementAt(i).StartDate.Date == startBeforeDate.Date)
WHExceptions.RemoveAt(i);
}
LoadWHExceptions(false);
}
}

/*"Metoda na načtení definic dovolené. clear rozhoduje, jestli se má kolekce vyčistit
(v případě načtení dalších definic se volá metoda s parametrem clear=false)"*/
private void LoadWHExceptions(bool clear) {
Guid planningSourceID = Guid.Empty;
if(planningSourceFilter != null)
planningSourceID = planningSourceFilter.Id;
// For example, if 201 records come back, MoreWHExcExist becomes true and the extra record is
// dropped, so 200 are shown.
WHExceptionDef[] whexceptions = datamanager.GetWHExceptions(startBeforeDate, loadCount + 1, planningSourceID);
moreWHXexcExist = whexceptions.Count() > loadCount;
List<WHExceptionPresenter> presenters = new List<WHExceptionPresenter>();
if(whexceptions != null && whexceptions.Length > 0) {
presenters = whexceptions.Select(whe => new WHExceptionPresenter(this, whe)).ToList();
if(moreWHXexcExist)
presenters.Remove(presenters.Last());
}
if(WHExceptions == null)
WHExceptions = new System.Collections.ObjectModel.ObservableCollection<WHExceptionPresenter>();
// Clearing happens only for a filter change. Load-more appends to the existing list.
if(clear)
WHExceptions.Clear();
foreach(WHExceptionPresenter presenter in presenters) {
WHExceptions.Add(presenter);
}
OnPropertyChanged("MoreWHExcExist");
// A pending id wins if it is in the loaded list; otherwise the first item is chosen. The field is
// set directly, without a change notification.
if(_whExceptionToSelect != null) {
WHExceptionPresenter selwhe = WHExceptions.FirstOrDefault(whe => whe.Id == _whExceptionToSelect.Value);
if(selwhe != null)
selectedItem = selwhe;
else
selectedItem = WHExceptions.FirstOrDefault();
_whExceptionToSelect = null;
}
else
selectedItem = WHExceptions.FirstOrDefault();
}

private void NewWHExceptionClick() {
previouslySelectedItem = selectedItem != null ? selectedItem.Clone() : null;
IsEditMode = isNewWHexception = true;
// The new draft is an all-day entry for now with a fresh id and no sources, so validate rejects it
// until a source is chosen. It is not in WHExceptions until it is saved.
selectedItem = new WHExceptionPresenter(this, new WHExceptionDef() { StartDate = DateTime.Now, EndDate = DateTime.Now, IsAllDay = true, Type = EbookingContract.WHExceptionType.RIDING, StartTime = TimeSpan.FromTicks(0), EndTime = TimeSpan.FromTicks(0), Id = Guid.NewGuid(), Sources = new PlanningSource[] { }, Note = string.Empty, Color = AppointmentFace.Face1 });
NotifyView();
}

/// <summary>
/// Raises change notifications for the selection and every property derived from the edit state,
/// because the command handlers assign the fields directly.
/// </summary>
private void NotifyView()
{
OnPropertyChanged("SelectedItem");
OnPropertyChanged("IsEditMode");
OnPropertyChanged("IsEditEnabled");
OnPropertyChanged("TimeControlsEnabled");
}

private void SaveWHExceptionClick() {
if(selectedItem == null)
return;
if(!validate())
return;
// The record is stored before synchronization, so a failed eServices call only shows a message and
// does not undo the save.
datamanager.SetWHException(selectedItem.Model);
Modified = true;
if(parent.Eservices != null) {
SynchronizeCalendarsEServices();
}
IsEditMode = false;
// An edited item is taken out and inserted again through insertPresenter, so the descending date
// order still holds after its dates change.
if(!isNewWHexception)
//"Pokud se jedná o novou definici, nemá se z kolekce nic vymazávat, protože v ní ani nedefice není."
for(int i = 0; i < WHExceptions.Count; i++) {
if(WHExceptions.ElementAt(i).Id == selectedItem.Id) {
WHExceptions.Remove(WHExceptions.ElementAt(i));
break;
}
}
if(isNewWHexception)
isNewWHexception = false;
// The saved item goes back into the list only if it matches the current filter. A null filter or
// one with an empty id matches everything.
if(planningSourceFilter == null || planningSourceFilter.Id == Guid.Empty || SelectedItem.Sources.Any(s => s.Id == planningSourceFilter.Id)) {
WHExceptionPresenter whePresenter = selectedItem;
insertPresenter(whePresenter);
}
NotifyView();
}

private void StornoWHExceptionClick()
{
// When editing, the snapshot replaces the edited presenter in its slot. For a new draft the slot
// is not found, and the selection returns to the earlier item, or to the first item.
if(IsEditMode)
{
IsEditMode = false;
int idx = WHExceptions.IndexOf(selectedItem);
if(idx >= 0 && previouslySelectedItem != null)
WHExceptions[idx] = previouslySelectedItem;
selectedItem = previouslySelectedItem;
if(selectedItem == null)
selectedItem = WHExceptions.FirstOrDefault();
NotifyView();
} else {
// Outside edit mode, cancelling is passed to CancelService, which must be set.
CancelService();
OnPropertyChanged("IsEditEnabled");
}
}

private void SynchronizeCalendarsEServices() {
try {
// The result arrives through the dispatcher, and an unsuccessful result shows the failure message.
// An exception thrown while starting the synchronization shows the same message.
EServices.DispatchedMessageBoxInfo callback = new EServices.DispatchedMessageBoxInfo(_dispatcher, (EServices.MessageBoxInfo msg) => {
if(!msg.IsSuccessful)
ErrorMessageService(eservicesFailMsg);
});
parent.SynchronizeCalendarClick(callback);
} catch {
ErrorMessageService(eservicesFailMsg);
}
}

/// <summary>
/// Checks run in order and stop at the first failure: sources present, start date not after end
/// date, on a single day start time not after end time, and a span of at most one year. A
/// definition from 1 January to 2 January of the next year fails the last check.
/// </summary>
private bool validate() {
if(selectedItem.Sources == null || selectedItem.Sources.Length == 0) {
ErrorMessageService("Musíte zadat zdroj dovolené.");
return false;
}
if(selectedItem.StartDate > selectedItem.EndDate) {
ErrorMessageService("Datum začátku dovolené nesmí být před její ukončením.");
return false;
}
if(selectedItem.StartDate == selectedItem.EndDate && selectedItem.StartTime > selectedItem.EndTime) {
ErrorMessageService("Datum a čas začátku dovolené nesmí být před její ukončením.");
return false;
}
if(selectedItem.EndDate > selectedItem.StartDate.AddYears(1)) {
ErrorMessageService("Dovolená nesmí trvat déle než jeden rok, zkontrolujte prosím datum Od Do, případně nastavte pro toto období novou pracovní dobu.");
return false;
}
return true;
}
}
}
