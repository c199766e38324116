/*
 * Loads the print rows of a workload from the parent, narrows them by the layout's column filters,
 * orders them by one sort column and can nest them into groups, then publishes the result as
 * DataToShow. The same rows are serialized into an XML document that the parent renders to a PDF,
 * or written out as tab-separated text. Load must run before anything that reads PrintLayoutModel
 * or TemplateModel. Load creates both models, routes layout changes to RefreshDataStructure and
 * template selection to ApplyTemplate, and then loads the templates. ApplyTemplate reloads the
 * rows, applies the template's layout and rebuilds the shown data. printData holds the loaded
 * rows; they are disposed whenever they are reloaded and on Dispose.
 */
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;

    using cz.valvivex.com.EBooking;

    /// <summary>
    /// Model of the print panel (PrintMainControlSummaryEmbeded) and of the dedicated print window:
    /// it loads the print rows of a workload, the column catalogue and the templates, keeps the
    /// filtered, sorted and grouped rows to show, and builds the print document sent to the
    /// server's PDF renderer.
    /// </summary>
    public class PrintMainModel : INotifyPropertyChanged, IDisposable,
        IPrintLayoutModelParent, IPrintTemplateModelParent, IPrintDataModelParent, IPrintSerializableParent,
        ISmsTemplateSelectAndSendFormModelParent, IEmailTemplateSelectAndSendFormModelParent
    {
        /// <summary>
        /// The switch is named after the lower-cased class name and is on by default ("1"); it
        /// gates the Load and PDF traces.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PrintMainModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(PrintMainModel).ToString(), "1");

        /// <summary>
        /// Provides the rows, the column catalogue, the templates and PDF rendering, and receives
        /// template saves.
        /// </summary>
        private readonly IPrintMainModelParent parent;
        /// <summary>
        /// The StartDate setter writes into this object directly.
        /// </summary>
        private readonly PrintWorkload workload;
        private Dispatcher dispatcher;
        /// <summary>
        /// The loaded rows, owned by this model. DisposeRows disposes them whenever they are
        /// replaced and on Dispose.
        /// </summary>
        private List<PrintDataModel> printData = new List<PrintDataModel>();
        /// <summary>
        /// What is shown: plain PrintDataModel rows, or GroupedPrintDataModel nodes when grouping
        /// is on. Flatten turns it back into rows in display order.
        /// </summary>
        private object[] dataToShow = new object[0];
        /// <summary>
        /// Not raised through a setter. ChangeSelectedApp raises the change; LoadData re-points
        /// this field to the reloaded row with the same AppointmentID, or to null.
        /// </summary>
        private PrintDataModel selectedApp;
        /// <summary>
        /// Pixel offset of the selected row, computed by SelectNextItem as the sum of the heights
        /// of the rows above it.
        /// </summary>
        private double scrollOffset;
        private MemoryStream lastLoadedPDFStream;
        /// <summary>
        /// Null before the first LoadData; afterwards it records whether that load covered all
        /// calendars. RefreshDataStructure reloads when the template's option no longer matches it.
        /// </summary>
        private bool? loadedForAllCalendars;
        private IDisposable templateSubscription;
        private IDisposable containersSubscription;

        /// <summary>
        /// Nothing is loaded here. Result starts as Close and IsLayoutEdit as true until the caller
        /// changes them.
        /// </summary>
        public PrintMainModel(IPrintMainModelParent parent, PrintWorkload workload)
        {
            this.parent = parent;
            this.workload = workload;
            this.PrintPlanMode = workload.PrintPlanMode;
            this.IsLayoutEdit = true;
            this.Result = PrintResult.Close;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when a template has been applied to the layout and the data.</summary>
        public event Action SelectedTemplateReady;

        /// <summary>
        /// Receives the DataTemplate generated from the layout on every refresh; when this is null,
        /// the template refresh is skipped.
        /// </summary>
        public Action<System.Windows.DataTemplate> DataTemplateService { get; set; }

        /// <summary>
        /// Handed to TemplateModel in Load, so it must be set before Load to take effect there.
        /// </summary>
        public Func<string, string, bool> QuestionMessageService { get; set; }

        public PrintPlanModeEnum PrintPlanMode { get; set; }

        public PrintLayoutModel PrintLayoutModel { get; private set; }

        public PrintTemplateModel TemplateModel { get; private set; }

        public PrintResult Result { get; set; }

        public bool IsLayoutEdit { get; set; }

        /// <summary>
        /// Writes into the workload, which LoadData reads, so the next load uses the new day.
        /// </summary>
        public DateTime StartDate
        {
            get { return this.workload.Date; }
            set
            {
                this.workload.Date = value;
                this.OnPropertyChanged("StartDate");
                // The rows, the preview, the file and the SMS/e-mail of the plan follow the new day
                // at once (before Load there is no layout to refresh yet).
                if (this.PrintLayoutModel != null)
                {
                    // Reloads the rows and renders the PDF synchronously on the calling thread.
                    this.RefreshDataByTemplate();
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by RefreshDataStructure and never modified in place; a change
        /// notification follows each replacement.
        /// </summary>
        [Bindable(true)]
        public object[] DataToShow
        {
            get { return this.dataToShow; }
        }

        public PrintDataModel SelectedApp
        {
            get { return this.selectedApp; }
        }

        public double ScrollOffset
        {
            get { return this.scrollOffset; }
            set { this.scrollOffset = value; this.OnPropertyChanged("ScrollOffset"); }
        }

        public MemoryStream LastLoadedPDFStream
        {
            get { return this.lastLoadedPDFStream; }
        }

        public int AnimationTime { get { return this.parent.AnimationTime; } }

        /// <summary>
        /// Used by GetPrintDataRowHeight as a maximum number of lines; 0 means no limit. It is also
        /// 0 before Load or when the template sets no row height.
        /// </summary>
        public int MaxRowHeight
        {
            get { return (this.TemplateModel != null && this.TemplateModel.SelectedRowHeight != null) ? this.TemplateModel.SelectedRowHeight.Value : 0; }
        }

        public int PrintFontSize
        {
            // Falls back to 13 while there is no template model, which makes the row line height
            // 18 px.
            get { return this.TemplateModel != null ? this.TemplateModel.PrintFontSize : 13; }
        }

        #region template form parents (forwarded to the main model)

        /// <summary>
        /// These members only pass through to the parent; nothing is stored here.
        /// </summary>
        public XmlDocument[] AllEmailTemplates { get { return this.parent.AllEmailTemplates; } }

        public XmlDocument DefaultEmailTemplate { get { return this.parent.DefaultEmailTemplate; } set { this.parent.DefaultEmailTemplate = value; } }

        public bool EmailTemplateAlwaysSelect { get { return this.parent.EmailTemplateAlwaysSelect; } }

        public XmlDocument[] AllSmsForChDateTemplates { get { return this.parent.AllSmsForChDateTemplates; } }

        public XmlDocument[] AllSmsForStornoTemplates { get { return this.parent.AllSmsForStornoTemplates; } }

        public XmlDocument[] AllSmsTemplates { get { return this.parent.AllSmsTemplates; } }

        public XmlDocument DefaultSmsForChDateTemplate { get { return this.parent.DefaultSmsForChDateTemplate; } set { this.parent.DefaultSmsForChDateTemplate = value; } }

        public XmlDocument DefaultSmsForStornoTemplate { get { return this.parent.DefaultSmsForStornoTemplate; } set { this.parent.DefaultSmsForStornoTemplate = value; } }

        public XmlDocument DefaultSmsTemplate { get { return this.parent.DefaultSmsTemplate; } set { this.parent.DefaultSmsTemplate = value; } }

        public bool SmsForChDateTemplateAlwaysSelect { get { return this.parent.SmsForChDateTemplateAlwaysSelect; } }

        public bool SmsForStornoTemplateAlwaysSelect { get { return this.parent.SmsForStornoTemplateAlwaysSelect; } }

        public bool SmsTemplateAlwaysSelect { get { return this.parent.SmsTemplateAlwaysSelect; } }

        public void SendEmailByRequest(SendEmailRequest seRequest)
        {
            this.parent.SendEmailByRequest(seRequest);
        }

        public void SendSmsByRequest(SendSmsRequest ssRequest)
        {
            this.parent.SendSmsByRequest(ssRequest);
        }

        #endregion

        /// <summary>
        /// Takes the view's dispatcher and the signal that the row containers exist; after each
        /// regeneration the view is scrolled back to the selected row.
        /// </summary>
        public void Init(Dispatcher dispatcher, IObservable<object> containersGenerated)
        {
            this.dispatcher = dispatcher;
            if (this.containersSubscription != null)
            {
                this.containersSubscription.Dispose();
            }
            this.containersSubscription = containersGenerated.Subscribe(_ => this.OnPropertyChanged("ScrollOffset"));
        }

        public void Load()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Load|{1:o}|{2}", ssIntf.DisplayName, DateTime.Now, this.PrintPlanMode));
            // Without Init, the dispatcher of the thread calling Load is used for the rows and for
            // publishing the PDF.
            if (this.dispatcher == null)
            {
                this.dispatcher = Dispatcher.CurrentDispatcher;
            }
            this.TemplateModel = new PrintTemplateModel(this);
            this.TemplateModel.QuestionMessageService = this.QuestionMessageService;
            this.PrintLayoutModel = new PrintLayoutModel(this);
            // The columns are loaded before the layout events are subscribed.
            this.PrintLayoutModel.Load(this.parent.GetPrintColumns());
            this.PrintLayoutModel.PrintLayoutChanged += this.RefreshDataStructure;
            this.PrintLayoutModel.FilterChanged += (s, e) => this.RefreshDataStructure();
            this.PrintLayoutModel.SortChanged += (s, e) => this.RefreshDataStructure();
            // Every template selection, now or later, runs ApplyTemplate, which reloads and
            // rebuilds the rows.
            this.templateSubscription = this.TemplateModel.SelectedTemplateObservable.Subscribe(this.ApplyTemplate);
            this.OnPropertyChanged("TemplateModel");
            this.OnPropertyChanged("PrintLayoutModel");
            // Runs after the subscription, so any template this load selects reaches
            // ApplyTemplate.
            this.TemplateModel.Load(Guid.Empty);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Load|{1:o}|{2}", ssIntf.DisplayName, DateTime.Now, this.printData.Count));
        }

        /// <summary>A model over the same workload for another print mode (the dedicated print window).</summary>
        public PrintMainModel GetNewPrintMainModel(PrintPlanModeEnum printPlanMode)
        {
            PrintWorkload copy = new PrintWorkload()
            {
                AllCals = this.workload.AllCals,
                Calendar = this.workload.Calendar,
                Date = this.workload.Date,
                EndDate = this.workload.EndDate,
                PatientAppointments = this.workload.PatientAppointments,
                PatientDateRefs = this.workload.PatientDateRefs,
                PatientID = this.workload.PatientID,
                PrintPlanMode = this.workload.PrintPlanMode,
                SelectedCals = this.workload.SelectedCals
            };
            PrintMainModel model = new PrintMainModel(this.parent, copy);
            model.PrintPlanMode = printPlanMode;
            model.QuestionMessageService = this.QuestionMessageService;
            return model;
        }

        /// <summary>
        /// Loads the rows again (the calendar set may have changed), rebuilds what is shown and
        /// renders the PDF from it at once, so a print that follows prints the current rows.
        /// </summary>
        public void RefreshDataByTemplate()
        {
            // Rows are loaded first, so the filters, grouping and PDF all see the current calendar
            // set.
            this.LoadData();
            this.RefreshDataStructure();
            // The PDF is rendered synchronously on the calling thread.
            this.lastLoadedPDFStream = this.CreatePdf(this.GetPrintDocument());
            this.OnPropertyChanged("LastLoadedPDFStream");
        }

        /// <summary>Renders the current rows through the server and publishes the PDF as LastLoadedPDFStream.</summary>
        public void RefreshPDFStream()
        {
            XDocument document = this.GetPrintDocument();
            Task.Factory.StartNew(() => this.CreatePdf(document)).ContinueWith(t =>
            {
                // On failure the error is only traced and LastLoadedPDFStream keeps its previous
                // value.
                if (t.Exception != null)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|RefreshPDFStream|{1:o}|{2}", ssIntf.DisplayName, DateTime.Now, t.Exception));
                    return;
                }
                Action publish = () =>
                {
                    this.lastLoadedPDFStream = t.Result;
                    this.OnPropertyChanged("LastLoadedPDFStream");
                };
                // The stream is published on the dispatcher when there is one; otherwise it is
                // published on the task's thread.
                if (this.dispatcher != null)
                {
                    this.dispatcher.BeginInvoke(publish);
                }
                else
                {
                    publish();
                }
            });
        }

        /// <summary>
        /// Walks the groups depth-first, so the rows come out in the order they are displayed.
        /// </summary>
        public IEnumerable<PrintDataModel> GetDataToShow()
        {
            return Flatten(this.dataToShow);
        }

        public string GetActualPrintHeader()
        {
            string header = this.TemplateModel != null ? this.TemplateModel.PrintHeader : null;
            // An empty or whitespace header is replaced by the date string of StartDate.
            if (string.IsNullOrWhiteSpace(header))
            {
                header = PrintToolbox.GetDateString(this.StartDate);
            }
            return header;
        }

        public PrintTemplateWrapper GetTemplateByLabel(string label)
        {
            if (this.TemplateModel == null || this.TemplateModel.Templates == null)
            {
                return null;
            }
            // Returns the first template whose label matches, ignoring case under the current
            // culture; it returns null before Load or when nothing matches.
            return this.TemplateModel.Templates.FirstOrDefault(t => string.Equals(t.Label, label, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>Stores the current layout and options as the template with the given label and id, then selects it.</summary>
        public void SaveCurrentTemplateAs(string label, Guid id)
        {
            // The template XML is a printtemplate root holding the layout followed by the options.
            XDocument templateDoc = new XDocument(new XElement("printtemplate", this.PrintLayoutModel.GetPrintLayout(), this.TemplateModel.GetPrintOptions()));
            PrintTemplate template = new PrintTemplate()
            {
                ID = id,
                Label = label,
                Template = templateDoc.ToString(),
                Type = this.workload.PrintPlanMode,
                IsFavouriteOnComputer = this.TemplateModel.IsFavouriteOnComputer,
                IsFavouriteGlobally = this.TemplateModel.IsFavouriteGlobally,
                OwnerID = this.parent.LoginInfo != null ? this.parent.LoginInfo.AisUserId.ToString() : null
            };
            this.parent.SetPrintTemplate(template, true, false);
            // Reloading with the new id lets the template model select the template it just saved.
            this.TemplateModel.Load(id);
        }

        /// <summary>Makes the selected template the favourite of this computer, and of everybody when asked.</summary>
        public void SetCurrentTemplateFavourite(bool forEveryUser)
        {
            PrintTemplateWrapper selected = this.TemplateModel != null ? this.TemplateModel.SelectedTemplate : null;
            if (selected == null)
            {
                return;
            }
            PrintTemplate template = selected.Template;
            // The computer flag is always set, while the global flag follows the argument, so
            // passing false clears an earlier global favourite. The selected wrapper's template
            // object is changed in place.
            template.IsFavouriteOnComputer = true;
            template.IsFavouriteGlobally = forEveryUser;
            this.parent.SetPrintTemplate(template, false, true);
            // Reloading with the same id keeps that template selected.
            this.TemplateModel.Load(template.ID);
        }

        public void SaveToFile(string fileName, PrintFileType fileType)
        {
            if (fileType == PrintFileType.PDF)
            {
                // The PDF is rendered afresh from the current rows; the parent's stream is copied
                // into the file.
                using (Stream pdf = this.CreatePdf(this.GetPrintDocument()))
                using (FileStream file = File.Create(fileName))
                {
                    pdf.CopyTo(file);
                }
            }
            else
            {
                // Text output is a header line, a tab-separated line of column labels, then one
                // ToString(this) per top-level shown entry that implements IPrintSerializable.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(this.GetActualPrintHeader());
                sb.AppendLine(string.Join("\t", this.GetHeaderColumnDataCollection().Select(c => c.Label)));
                foreach (IPrintSerializable item in this.dataToShow.OfType<IPrintSerializable>())
                {
                    sb.AppendLine(item.ToString(this));
                }
                // Encoding.UTF8 writes a byte-order mark at the start of the file.
                File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>Moves the selection to the next (down) or previous row as shown and scrolls to it.</summary>
        public void SelectNextItem(bool down)
        {
            List<PrintDataModel> rows = this.GetDataToShow().ToList();
            if (rows.Count == 0)
            {
                return;
            }
            // A selection that is not among the shown rows counts as no selection.
            int index = this.selectedApp == null ? -1 : rows.IndexOf(this.selectedApp);
            if (index < 0)
            {
                // Example: with no selection, moving down selects the first row and moving up
                // selects the last.
                index = down ? 0 : rows.Count - 1;
            }
            else
            {
                // Clamped at both ends; for example, with 5 rows and the last one selected, moving
                // down stays on index 4.
                index = Math.Max(0, Math.Min(rows.Count - 1, index + (down ? 1 : -1)));
            }
            this.ChangeSelectedApp(rows[index]);
            // Example: with the default font size each one-line row is 18 px, so selecting index 2
            // scrolls to 36.
            this.ScrollOffset = rows.Take(index).Sum(r => this.GetPrintDataRowHeight(r));
        }

        public void ChangeSelectedApp(PrintDataModel newSelectedApp)
        {
            this.selectedApp = newSelectedApp;
            // Raised even when the same row is chosen again.
            this.OnPropertyChanged("SelectedApp");
        }

        /// <summary>A double click (or Return, with null) moves the calendar cursor to the row's appointment.</summary>
        public void ChangeDoubleclickedApp(PrintDataModel newSelectedApp)
        {
            PrintDataModel app = newSelectedApp ?? this.selectedApp;
            if (app == null)
            {
                return;
            }
            this.ChangeSelectedApp(app);
            IMainFormEmbededModelParent mainParent = this.parent as IMainFormEmbededModelParent;
            // The calendar cursor moves only when the parent is a main-form parent and the row has
            // a calendar; it goes to the day the row's appointment starts.
            if (mainParent != null && app.CalendarID != Guid.Empty)
            {
                mainParent.MoveCursorToDateSegmentRef(new DateSegmentRef(app.CalendarID, app.StartDate.Date));
            }
        }

        public IObservable<List<object>> GetAppointmentProtocolDocument(Guid appguid)
        {
            IAppointmentEventsDataManager events = this.parent as IAppointmentEventsDataManager;
            // A parent without the events interface yields a single empty list.
            return events != null ? events.GetAppointmentProtocolDocument(appguid) : Observable.Return(new List<object>());
        }

        #region IPrintTemplateModelParent

        public PrintTemplate[] GetTemplates()
        {
            // A null answer from the parent becomes an empty array.
            return this.parent.GetPrintTemplates(this.workload.PrintPlanMode) ?? new PrintTemplate[0];
        }

        /// <summary>Filters, sorts and groups the loaded rows by the current layout and shows them.</summary>
        public void RefreshDataStructure()
        {
            if (this.PrintLayoutModel == null)
            {
                return;
            }
            // Rows are reloaded only after a first load, and only when the template's
            // all-calendars option differs from the one the loaded rows were fetched with.
            if (this.TemplateModel != null && this.loadedForAllCalendars.HasValue && this.loadedForAllCalendars.Value != this.TemplateModel.PrintDayForAllCalendars)
            {
                this.LoadData();
            }

            IEnumerable<PrintDataModel> rows = this.printData;
            // Filters from header and group columns are applied one after another, so a row must
            // pass all of them.
            foreach (IPrintColumnExtended column in this.PrintLayoutModel.SelectedHeaderColumns.Cast<IPrintColumnExtended>().Concat(this.PrintLayoutModel.SelectedGroupColumns))
            {
                if (column.IsFiltered)
                {
                    Guid keyColumn = this.GetKeyColumnID(column.ID);
                    object[] allowed = column.FilteredObjects;
                    // Compares the key column's value against the allowed objects; for example,
                    // allowing {A, B} drops a row whose value is C. ToArray fixes each step's
                    // result before the next one.
                    rows = rows.Where(r => allowed.Contains(ColumnsHelper.GetAppointmentDataValueByID(r, keyColumn))).ToArray();
                }
            }

            // Only the first header column showing a sort indicator orders the rows. LINQ ordering
            // is stable, so equal values keep their loaded order.
            PrintHeaderColumnModel sortColumn = this.PrintLayoutModel.SelectedHeaderColumns.FirstOrDefault(c => c.SortingVisibility == Visibility.Visible);
            if (sortColumn != null)
            {
                Guid sortId = sortColumn.ID;
                rows = sortColumn.Direction == ListSortDirection.Ascending
                    ? rows.OrderBy(r => ColumnsHelper.GetAppointmentDataValueByID(r, sortId))
                    : rows.OrderByDescending(r => ColumnsHelper.GetAppointmentDataValueByID(r, sortId));
            }

            object[] result = rows.Cast<object>().ToArray();
            PrintGroupColumnModel[] groups = this.GetGroupColumns();
            if (groups.Length > 0)
            {
                // The root holds all rows one level above the first group column; the groups it
                // creates take this model as their parent.
                GroupedPrintDataModel root = new GroupedPrintDataModel(this, null, 0, Guid.Empty, result) { GroupLevel = -1 };
                for (int level = 0; level < groups.Length; level++)
                {
                    // Each level groups by the key column of its group column, in that column's
                    // direction.
                    root.GroupData(level, this.GetKeyColumnID(groups[level].ID), groups[level].Direction);
                }
                result = root.Value;
            }

            // The new data is in place before the layout template is regenerated and before
            // DataToShow is raised.
            this.dataToShow = result;
            this.RefreshPrintLayout();
            this.OnPropertyChanged("DataToShow");
        }

        /// <summary>
        /// Does nothing before Load or when no DataTemplateService is set.
        /// </summary>
        public void RefreshPrintLayout()
        {
            if (this.PrintLayoutModel != null && this.DataTemplateService != null)
            {
                this.DataTemplateService(this.PrintLayoutModel.GenerateDataTemplate());
            }
        }

        #endregion

        #region IPrintLayoutModelParent / IGroupedPrintDataModelParent

        /// <summary>
        /// Collects values from all loaded rows, not only the filtered ones. Nulls are dropped and
        /// duplicates removed with Equals.
        /// </summary>
        public object[] GetAllValuesFromData(Guid columnID)
        {
            Guid keyColumn = this.GetKeyColumnID(columnID);
            return this.printData.Select(r => ColumnsHelper.GetAppointmentDataValueByID(r, keyColumn)).Where(v => v != null).Distinct().ToArray();
        }

        public ColumnData GetColumnDataByID(Guid columnID)
        {
            PrintColumnModel column = this.PrintLayoutModel != null ? this.PrintLayoutModel.GetPrintColumnModelByID(columnID) : null;
            return column != null ? column.ColumnData : null;
        }

        /// <summary>
        /// Returns an empty array before Load, which leaves the rows ungrouped.
        /// </summary>
        public PrintGroupColumnModel[] GetGroupColumns()
        {
            return this.PrintLayoutModel != null ? this.PrintLayoutModel.SelectedGroupColumns.ToArray() : new PrintGroupColumnModel[0];
        }

        /// <summary>Value of chainedColumn in the first row whose grouped column has the value groupColValue.</summary>
        public object GetValueByColumnChainedByGroupedColumn(Guid groupColID, object groupColValue, Guid chainedColumn)
        {
            Guid keyColumn = this.GetKeyColumnID(groupColID);
            PrintDataModel row = this.printData.FirstOrDefault(r => object.Equals(ColumnsHelper.GetAppointmentDataValueByID(r, keyColumn), groupColValue));
            return row != null ? ColumnsHelper.GetAppointmentDataValueByID(row, chainedColumn) : null;
        }

        #endregion

        #region IPrintSerializableParent

        public ColumnData[] GetHeaderColumnDataCollection()
        {
            // Returns an empty array before Load, which gives an empty label line in text exports.
            return this.PrintLayoutModel != null ? this.PrintLayoutModel.SelectedHeaderColumns.Select(c => c.ColumnData).ToArray() : new ColumnData[0];
        }

        /// <summary>
        /// Height of a row in pixels: the number of wrapped lines of the longest cell (an average
        /// character is taken as 0.6 of the font size wide), limited by MaxRowHeight, times the line
        /// height used by the on-screen template (font size + 5).
        /// </summary>
        public double GetPrintDataRowHeight(PrintDataModel model)
        {
            double lineHeight = this.PrintFontSize + 5;
            double charWidth = this.PrintFontSize * 0.6;
            int lines = 1;
            if (this.PrintLayoutModel != null)
            {
                foreach (PrintHeaderColumnModel column in this.PrintLayoutModel.SelectedHeaderColumns)
                {
                    object value = ColumnsHelper.GetAppointmentDataValueByID(model, column.ID);
                    if (value == null)
                    {
                        continue;
                    }
                    string text = string.IsNullOrEmpty(column.ContentStringFormat) ? value.ToString() : string.Format(column.ContentStringFormat, value);
                    // At least one character per line, even for very narrow columns.
                    int charsPerLine = Math.Max(1, (int)(column.Width / charWidth));
                    // Each line break starts a new line, and an empty line still counts as one.
                    int cellLines = text.Split('\n').Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length / (double)charsPerLine)));
                    lines = Math.Max(lines, cellLines);
                }
            }
            if (this.MaxRowHeight > 0)
            {
                lines = Math.Min(lines, this.MaxRowHeight);
            }
            return lines * lineHeight;
        }

        #endregion

        /// <summary>
        /// Drops both subscriptions, disposes the loaded rows and releases the view's template
        /// callback.
        /// </summary>
        public void Dispose()
        {
            if (this.templateSubscription != null)
            {
                this.templateSubscription.Dispose();
                this.templateSubscription = null;
            }
            if (this.containersSubscription != null)
            {
                this.containersSubscription.Dispose();
                this.containersSubscription = null;
            }
            this.DisposeRows();
            this.DataTemplateService = null;
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a concurrent unsubscribe between the
            // check and the call cannot make it null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void ApplyTemplate(PrintTemplateWrapper template)
        {
            // LoadData reads PrintDayForAllCalendars from the template model before the layout is
            // applied. Because the rows now match that option, the RefreshDataStructure that
            // follows does not load them again.
            this.LoadData();
            // A template without a layout keeps the current layout.
            if (template.PrintLayout != null)
            {
                this.PrintLayoutModel.SetPrintLayout(template.PrintLayout);
            }
            this.RefreshDataStructure();
            // Raised only after the rows have been rebuilt for the new template.
            Action ready = this.SelectedTemplateReady;
            if (ready != null)
            {
                ready();
            }
        }

        private void LoadData()
        {
            bool allCalendars = this.TemplateModel != null && this.TemplateModel.PrintDayForAllCalendars;
            // The ESSummary mode loads rows from its own source, which ignores the all-calendars
            // option.
            PrintDataDef[] defs = this.workload.PrintPlanMode == PrintPlanModeEnum.ESSummary
                ? this.parent.GetPrintDataForES(this.workload)
                : this.parent.GetPrintData(this.workload, allCalendars);
            // The old rows are disposed only after the new definitions have been fetched.
            this.DisposeRows();
            // A null answer yields no rows. Each new row gets the dispatcher current at load time.
            this.printData = (defs ?? new PrintDataDef[0]).Select(d => new PrintDataModel(this, d, this.dispatcher)).ToList();
            this.loadedForAllCalendars = allCalendars;
            if (this.selectedApp != null)
            {
                // The selection survives a reload when a row with the same AppointmentID comes
                // back; otherwise it becomes null.
                this.selectedApp = this.printData.FirstOrDefault(r => r.AppointmentID == this.selectedApp.AppointmentID);
            }
        }

        private void DisposeRows()
        {
            foreach (PrintDataModel row in this.printData)
            {
                row.Dispose();
            }
            this.printData = new List<PrintDataModel>();
        }

        /// <summary>A column group is keyed by the column it shows; a plain column by itself.</summary>
        private Guid GetKeyColumnID(Guid columnID)
        {
            ColumnData data = this.GetColumnDataByID(columnID);
            // Example: a column group that shows another column filters, sorts and groups by that
            // column's value; a plain column, or a group with an empty ShowColumnID, uses its own
            // id.
            return (data != null && data.IsColumnGroup && data.ShowColumnID != Guid.Empty) ? data.ShowColumnID : columnID;
        }

        /// <summary>
        /// The document the server renders (its ebprint.xsl): headers, options, the shown columns
        /// with their widths, and the shown rows and groups in display order.
        /// </summary>
        private XDocument GetPrintDocument()
        {
            // Requires Load to have run, since both the layout and template models are read.
            // Widths use the invariant culture, so the decimal separator is always a dot.
            XElement columns = new XElement("Columns", this.PrintLayoutModel.SelectedHeaderColumns.Select(c =>
                new XElement("Column", new XElement("Label", c.Label), new XElement("Width", c.Width.ToString(System.Globalization.CultureInfo.InvariantCulture)))));
            // Only top-level shown entries that implement IPrintSerializable are written, each
            // serializing itself.
            XElement data = new XElement("Data", this.dataToShow.OfType<IPrintSerializable>().Select(item => item.Serialize(this)));
            return new XDocument(new XElement("Print",
                new XElement("Headers",
                    new XElement("PrintHeader", this.TemplateModel.PrintHeader ?? string.Empty),
                    new XElement("PrintHeaderActual", this.GetActualPrintHeader())),
                new XElement("Options",
                    new XElement("FontSize", this.PrintFontSize),
                    new XElement("PageBreakAfterGroup", this.TemplateModel.PageBreakAfterGroup),
                    new XElement("PageNumbersDisabled", this.TemplateModel.PageNumbersDisabled)),
                columns,
                data));
        }

        private MemoryStream CreatePdf(XDocument document)
        {
            MemoryStream result = new MemoryStream();
            // The parent's stream is disposed here once it has been copied.
            using (Stream pdf = this.parent.CreatePDF(document))
            {
                // A null stream from the parent gives an empty result.
                if (pdf != null)
                {
                    pdf.CopyTo(result);
                }
            }
            // Rewound so readers start at the first byte.
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Recurses into each group's Value. Entries that are neither groups nor rows are skipped.
        /// </summary>
        private static IEnumerable<PrintDataModel> Flatten(IEnumerable<object> items)
        {
            foreach (object item in items)
            {
                GroupedPrintDataModel group = item as GroupedPrintDataModel;
                if (group != null)
                {
                    foreach (PrintDataModel row in Flatten(group.Value))
                    {
                        yield return row;
                    }
                }
                else if (item is PrintDataModel)
                {
                    yield return (PrintDataModel)item;
                }
            }
        }
    }
}
