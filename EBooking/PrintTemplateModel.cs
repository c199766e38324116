/*
 * Holds the editable print settings of a chosen print template as bindable properties that raise
 * PropertyChanged. LoadTemplates gets the templates from the parent, Load picks one, and the
 * SelectedTemplate setter copies its stored options into the fields through SetTemplateProperties
 * and publishes it on SelectedTemplateObservable. PreSaveValues snapshots the current settings
 * into a private PrintTemplateCache and asks the parent to refresh. ResetValuesToPrevious later
 * restores that snapshot, and ResetValuesToDefault reloads the template's own values.
 * GetPrintOptions writes the current settings back out as a printoptions XML element whose child
 * names match the ones PrintTemplateWrapper reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Windows;

namespace EBooking
{
    public class PrintTemplateModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The four point sizes behind the radio-style IsPrintFontSize* flags; a size outside this
        /// set matches none of the flags.
        /// </summary>
        private const int FONT_SIZE_BIG = 20;
        private const int FONT_SIZE_MEDIUM = 16;
        private const int FONT_SIZE_NORMAL = 13;
        private const int FONT_SIZE_SMALL = 11;
        /// <summary>
        /// Source of the templates, and the target of the data and layout refresh requests made
        /// after settings change.
        /// </summary>
        private IPrintTemplateModelParent parent;
        /// <summary>
        /// Snapshot taken by PreSaveValues. While it is non-null, AdvancedSettingsText carries the
        /// asterisk; selecting a template or resetting to defaults sets it back to null.
        /// </summary>
        private PrintTemplateCache previousTemplateSettings;
        private PrintTemplateWrapper[] templates;
        private bool _appointmentLabelForceDegreeToSuffix;
        private bool _birthDayInsteadBirthNumber;
        private bool _extractPatPersonalDataFromNote;
        /// <summary>
        /// Holds the actual point size; the four IsPrintFontSize* booleans are computed from it
        /// rather than stored.
        /// </summary>
        private int _fontsize;
        private bool _isFavouriteGlobally;
        private bool _isFavouriteOnComputer;        
        private string _label;
        private bool _pageBreakAfterGroup;
        private bool _pageNumbersDisabled;
        private bool _printColumnHeader;
        private bool _printDayForAllCalendars;
        private string _printHeader;
        private bool _printWorkingHoursWithNoApp;
        private PrintRowHeight _selectedRowHeight;
        private PrintTemplateWrapper _selectedTemplate;
        /// <summary>
        /// Receives each non-null template assigned to SelectedTemplate and is exposed only as
        /// IObservable, so outside code can subscribe but cannot push values.
        /// </summary>
        private Subject<PrintTemplateWrapper> _selectedTemplateSubject;
        private bool _withoutNotesOfESPatients;
        #endregion

        #region Constructors

        public PrintTemplateModel(IPrintTemplateModelParent parent)
        {
            this.parent = parent;
            this._selectedTemplateSubject = new Subject<PrintTemplateWrapper>();
            // AllRowHeights is built once here, so SelectRowHeight and the blank-template branch
            // pick from the same instances the bound list holds.
            this.AllRowHeights = this.GetAllRowHeights();
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        [Bindable(true)]
        public string AdvancedSettingsText
        {
            get
            {
                // The asterisk appears only while a PreSaveValues snapshot exists. This property
                // has no setter, so code that changes previousTemplateSettings must raise
                // AdvancedSettingsText itself.
                string text = "Pokročilé nastavení";
                if (this.previousTemplateSettings != null)
                {
                    text += " *";
                }
                return text;
            }
        }

        [Bindable(true)]
        public PrintRowHeight[] AllRowHeights { get; private set; }

        [Bindable(true)]
        public bool AppointmentLabelForceDegreeToSuffix
        {
            get { return _appointmentLabelForceDegreeToSuffix; }
            set { _appointmentLabelForceDegreeToSuffix = value; OnPropertyChanged("AppointmentLabelForceDegreeToSuffix"); }
        }

        [Bindable(true)]
        public bool BirthDayInsteadBirthNumber
        {
            get { return _birthDayInsteadBirthNumber; }
            set { _birthDayInsteadBirthNumber = value; OnPropertyChanged("BirthDayInsteadBirthNumber"); }
        }

        [Bindable(true)]
        public bool ExtractPatPersonalDataFromNote
        {
            get { return _extractPatPersonalDataFromNote; }
            set { _extractPatPersonalDataFromNote = value; OnPropertyChanged("ExtractPatPersonalDataFromNote"); }
        }

        public Action<string, string> ErrorMessageService { get; set; }

        [Bindable(true)]
        public bool IsDayPrintPlanMode
        {
            get
            {
                // Stays false when no template is selected; the SelectedTemplate setter raises
                // this name so that bindings read it again.
                bool result = false;
                if (this.SelectedTemplate != null)
                {
                    result = (SelectedTemplate.Type == cz.valvivex.com.EBooking.PrintPlanModeEnum.day);
                }
                return result;
            }
        }

        public bool IsFavouriteGlobally
        {
            get { return _isFavouriteGlobally; }
            set { _isFavouriteGlobally = value; }
        }

        [Bindable(true)]
        public bool IsFavouriteOnComputer
        {
            get { return _isFavouriteOnComputer; }
            set { _isFavouriteOnComputer = value; OnPropertyChanged("IsFavouriteOnComputer"); }
        }

        [Bindable(true)]
        public bool IsPatientPrintPlanMode
        {
            get
            {
                bool result = false;
                if (this.SelectedTemplate != null)
                {
                    result = (SelectedTemplate.Type == cz.valvivex.com.EBooking.PrintPlanModeEnum.patientSummary);
                }
                return result;
            }
        }

        /// <summary>
        /// Setting true stores 20 and notifies all four flags, so the flag that was checked before
        /// clears. Setting false changes nothing but still notifies, which fits radio buttons,
        /// where only the newly checked button sends true.
        /// </summary>
        [Bindable(true)]
        public bool IsPrintFontSizeBig { get { return this._fontsize == FONT_SIZE_BIG; } set { if (value) { this._fontsize = FONT_SIZE_BIG; } this.NotifyFontSize(); } }

        [Bindable(true)]
        public bool IsPrintFontSizeMedium { get { return this._fontsize == FONT_SIZE_MEDIUM; } set { if (value) { this._fontsize = FONT_SIZE_MEDIUM; } this.NotifyFontSize(); } }

        [Bindable(true)]
        public bool IsPrintFontSizeNormal { get { return this._fontsize == FONT_SIZE_NORMAL; } set { if (value) { this._fontsize = FONT_SIZE_NORMAL; } this.NotifyFontSize(); } }

        [Bindable(true)]
        public bool IsPrintFontSizeSmall { get { return this._fontsize == FONT_SIZE_SMALL; } set { if (value) { this._fontsize = FONT_SIZE_SMALL; } this.NotifyFontSize(); } }

        [Bindable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; this.OnPropertyChanged("Label"); }
        }

        [Bindable(true)]
        public bool PageBreakAfterGroup
        {
            get { return _pageBreakAfterGroup; }
            set { _pageBreakAfterGroup = value; OnPropertyChanged("PageBreakAfterGroup"); }
        }

        [Bindable(true)]
        public bool PageNumbersDisabled
        {
            get { return _pageNumbersDisabled; }
            set { _pageNumbersDisabled = value; OnPropertyChanged("PageNumbersDisabled"); }
        }

        [Bindable(true)]
        public bool PrintColumnHeader
        {
            get { return _printColumnHeader; }
            set { _printColumnHeader = value; OnPropertyChanged("PrintColumnHeader"); }
        }

        [Bindable(true)]
        public bool PrintDayForAllCalendars
        {
            get { return _printDayForAllCalendars; }
            set { _printDayForAllCalendars = value; OnPropertyChanged("PrintDayForAllCalendars"); }
        }

        /// <summary>
        /// Accepts any int; a value other than 11, 13, 16 or 20 leaves all four IsPrintFontSize*
        /// flags false.
        /// </summary>
        public int PrintFontSize
        {
            get { return this._fontsize; }
            set { this._fontsize = value; this.NotifyFontSize(); }
        }

        [Bindable(true)]
        public string PrintHeader
        {
            get { return _printHeader; }
            set { _printHeader = value; OnPropertyChanged("PrintHeader"); }
        }

        [Bindable(true)]
        public bool PrintWorkingHoursWithNoApp
        {
            get { return _printWorkingHoursWithNoApp; }
            set { _printWorkingHoursWithNoApp = value; OnPropertyChanged("PrintWorkingHoursWithNoApp"); }
        }

        public Func<string, string, bool> QuestionMessageService { get; set; }

        [Bindable(true)]
        public PrintRowHeight SelectedRowHeight
        {
            get { return _selectedRowHeight; }
            set { _selectedRowHeight = value; OnPropertyChanged("SelectedRowHeight"); }
        }

        [Bindable(true)]
        public PrintTemplateWrapper SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                // The old snapshot is dropped before the new template's values are copied in, so a
                // later ResetValuesToPrevious reloads this template instead of restoring settings
                // taken under the previous one.
                _selectedTemplate = value;
                this.previousTemplateSettings = null;
                this.SetTemplateProperties(this._selectedTemplate);
                // Only non-null selections reach SelectedTemplateObservable subscribers; assigning
                // null blanks the fields without telling them.
                if (this._selectedTemplate != null)
                {
                    this._selectedTemplateSubject.OnNext(this._selectedTemplate);
                }
                this.OnPropertyChanged("SelectedTemplate");
                // The two mode flags depend on the new selection and the settings label depends on
                // the cleared snapshot, so each is announced here.
                this.OnPropertyChanged("IsDayPrintPlanMode");
                this.OnPropertyChanged("IsPatientPrintPlanMode");
                this.OnPropertyChanged("AdvancedSettingsText");
            }
        }

        public IObservable<PrintTemplateWrapper> SelectedTemplateObservable
        {
            get { return _selectedTemplateSubject; }
        }

        [Bindable(true)]
        public PrintTemplateWrapper[] Templates
        {
            get { return templates; }
            set { templates = value; OnPropertyChanged("Templates"); }
        }

        [Bindable(true)]
        public bool WithoutNotesOfESPatients
        {
            get { return _withoutNotesOfESPatients; }
            set { _withoutNotesOfESPatients = value; OnPropertyChanged("WithoutNotesOfESPatients"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the values 0, 1, 2, 3, 4, 5, 10 and 20 in that order. The first entry, value 0,
        /// is the fallback in SelectRowHeight and in the blank-template case. Each call creates new
        /// instances, so SelectRowHeight picks from AllRowHeights rather than from a fresh call.
        /// </summary>
        public PrintRowHeight[] GetAllRowHeights()
        {
            List<PrintRowHeight> rowheights = new List<PrintRowHeight>()
            {
                new PrintRowHeight("neomezeně",0),
                new PrintRowHeight("1 řádek",1),
                new PrintRowHeight("2 řádky",2),
                new PrintRowHeight("3 řádky",3),
                new PrintRowHeight("4 řádky",4),
                new PrintRowHeight("5 řádků",5),
                new PrintRowHeight("10 řádků",10),
                new PrintRowHeight("20 řádků",FONT_SIZE_BIG)
            };
            return rowheights.ToArray();
        }

        /// <summary>
        /// Builds printoptions with one child per setting. XElement writes bool content as true or
        /// false and int content as digits, which the TryParse getters of PrintTemplateWrapper read
        /// back; for example, a font size of 16 becomes an element holding 16. A null PrintHeader
        /// adds no content, so that element is empty and reads back as an empty string.
        /// </summary>
        public System.Xml.Linq.XElement GetPrintOptions()
        {
            System.Xml.Linq.XElement xElement = new System.Xml.Linq.XElement("printoptions");
            xElement.Add(new System.Xml.Linq.XElement("printdayforallcalendars", new object[]
			{
				this.PrintDayForAllCalendars
			}));
            xElement.Add(new System.Xml.Linq.XElement("printworkinghourswithnoapp", new object[]
			{
				this.PrintWorkingHoursWithNoApp
			}));
            xElement.Add(new System.Xml.Linq.XElement("printheader", new object[]
			{
				this.PrintHeader
			}));
            xElement.Add(new System.Xml.Linq.XElement("printfontsize", new object[]
			{
				this.PrintFontSize
			}));
            // Stores the row limit as its number, for example 5 for the five-row entry, not its
            // display text. SelectedRowHeight must be non-null here.
            xElement.Add(new System.Xml.Linq.XElement("maxrowheight", new object[]
			{
				this.SelectedRowHeight.Value
			}));
            xElement.Add(new System.Xml.Linq.XElement("pagebreakaftergroup", new object[]
			{
				this.PageBreakAfterGroup
			}));
            xElement.Add(new System.Xml.Linq.XElement("pagenumbersdisabled", new object[]
			{
				this.PageNumbersDisabled
			}));
            xElement.Add(new System.Xml.Linq.XElement("withoutnotesofespatients", new object[]
			{
				this.WithoutNotesOfESPatients
			}));
            xElement.Add(new System.Xml.Linq.XElement("appointmentlabelforcedegreetosuffix", new object[]
            {
                this.AppointmentLabelForceDegreeToSuffix
            }));
            // Element names are case-sensitive and must match the strings PrintTemplateWrapper
            // looks up, including the mixed-case names here and on the next child.
            xElement.Add(new System.Xml.Linq.XElement("birthDayInsteadBirthNumber", new object[]
            {
                this.BirthDayInsteadBirthNumber
            }));
            xElement.Add(new System.Xml.Linq.XElement("extractPatPersonalDataFromNote", new object[]
            {
                this.ExtractPatPersonalDataFromNote
            }));
            xElement.Add(new System.Xml.Linq.XElement("printcolumnheader", new object[]
           {
               this.PrintColumnHeader
           }));
            return xElement;
        }

        public void Init(Dispatcher dispatcher)
        {

        }

        /// <summary>
        /// Reloads the templates from the parent first, so the selection is always made from a
        /// fresh list.
        /// </summary>
        public void Load(Guid templateToSelectID)
        {
            this.LoadTemplates();
            if (templateToSelectID != Guid.Empty)
            {
                // When no template has this ID, the result is null, which the SelectedTemplate
                // setter turns into blank default settings.
                this.SelectedTemplate = this.Templates.FirstOrDefault((PrintTemplateWrapper t) => t.Template.ID == templateToSelectID);
            }
            else
            {
                // Without an ID the choice falls through in this order: favourite on this
                // computer, global favourite, two fixed labels, then the first template.
                PrintTemplateWrapper printTemplateWrapper = this.Templates.FirstOrDefault((PrintTemplateWrapper t) => t.IsFavouriteOnComputer);
                if (printTemplateWrapper == null)
                {
                    printTemplateWrapper = this.Templates.FirstOrDefault((PrintTemplateWrapper t) => t.IsFavouriteGlobally);
                }
                if (printTemplateWrapper == null)
                {
                    // ToLower on both sides makes the label comparison ignore case.
                    printTemplateWrapper = this.Templates.FirstOrDefault((PrintTemplateWrapper t) => t.Label.ToLower() == "embededFormModified".ToLower());
                }
                if (printTemplateWrapper == null)
                {
                    printTemplateWrapper = this.Templates.FirstOrDefault((PrintTemplateWrapper t) => t.Label.ToLower() == "VALVIVEX šablona".ToLower());
                }
                if (printTemplateWrapper == null)
                {
                    // Last resort; indexing here needs at least one loaded template.
                    printTemplateWrapper = this.Templates[0];
                }
                this.SelectedTemplate = printTemplateWrapper;
            }
        }

        /// <summary>
        /// Snapshots every setting except Label, storing the row height as its Value, so
        /// SelectedRowHeight must be non-null. The parent then rebuilds its data and layout from
        /// the current values. Because previousTemplateSettings is now non-null,
        /// AdvancedSettingsText gains its asterisk, which the last line announces.
        /// </summary>
        public void PreSaveValues()
        {
            this.previousTemplateSettings = new PrintTemplateCache(this.PrintDayForAllCalendars, this.PrintFontSize, this.PrintWorkingHoursWithNoApp, this.PrintHeader, this.IsFavouriteOnComputer, this.IsFavouriteGlobally, this.SelectedRowHeight.Value, this.PageBreakAfterGroup, this.PageNumbersDisabled, this.AppointmentLabelForceDegreeToSuffix, this.PrintColumnHeader, this.BirthDayInsteadBirthNumber, this.WithoutNotesOfESPatients, this.ExtractPatPersonalDataFromNote);
            this.parent.RefreshDataStructure();
            this.parent.RefreshPrintLayout();
            this.OnPropertyChanged("AdvancedSettingsText");
        }

        /// <summary>
        /// Reloads the selected template's stored values, then discards the snapshot and announces
        /// the label, which loses its asterisk.
        /// </summary>
        public void ResetValuesToDefault()
        {
            this.SetTemplateProperties(this._selectedTemplate);
            this.previousTemplateSettings = null;
            this.OnPropertyChanged("AdvancedSettingsText");
        }

        /// <summary>
        /// Restores the PreSaveValues snapshot, or the template's own values when none exists, and
        /// then has the parent refresh. The snapshot is kept, so repeated calls restore the same
        /// values.
        /// </summary>
        public void ResetValuesToPrevious()
        {
            if (this.previousTemplateSettings != null)
            {
                this.PrintHeader = this.previousTemplateSettings.PrintHeader;
                this.PrintFontSize = this.previousTemplateSettings.PrintFontSize;
                this.PrintWorkingHoursWithNoApp = this.previousTemplateSettings.PrintWorkingHoursWithNoApp;
                this.PrintDayForAllCalendars = this.previousTemplateSettings.PrintDayForAllCalendars;
                this.IsFavouriteOnComputer = this.previousTemplateSettings.IsFavouriteOnComputer;
                this.IsFavouriteGlobally = this.previousTemplateSettings.IsFavouriteGlobally;
                // The cache keeps only the number, so it is mapped back to an AllRowHeights entry;
                // an unknown number falls back to the first entry, value 0.
                this.SelectRowHeight(this.previousTemplateSettings.MaxRowHeight);
                this.PageBreakAfterGroup = this.previousTemplateSettings.PageBreakAfterGroup;
                this.PageNumbersDisabled = this.previousTemplateSettings.PageNumbersDisabled;
                this.WithoutNotesOfESPatients = this.previousTemplateSettings.WithoutNotesOfESPatients;
                this.AppointmentLabelForceDegreeToSuffix = this.previousTemplateSettings.AppointmentLabelForceDegreeToSuffix;
                this.BirthDayInsteadBirthNumber = this.previousTemplateSettings.BirthDayInsteadBirthNumber;
                this.ExtractPatPersonalDataFromNote = this.previousTemplateSettings.ExtractPatPersonalDataFromNote;
                this.PrintColumnHeader = this.previousTemplateSettings.PrintColumnHeader;
            }
            else
            {
                this.SetTemplateProperties(this._selectedTemplate);
            }
            this.parent.RefreshDataStructure();
            this.parent.RefreshPrintLayout();
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local before the null check means that a subscriber
            // detaching between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void LoadTemplates()
        {
            // Wrapping each template parses its XML, so one template whose text fails to parse
            // makes the whole load throw. The Templates setter raises the change notification.
            this.Templates = (from t in this.parent.GetTemplates() select new PrintTemplateWrapper(t)).ToArray<PrintTemplateWrapper>();
        }

        /// <summary>
        /// All four flags are raised because one size change can switch one flag off and another
        /// on.
        /// </summary>
        private void NotifyFontSize()
        {
            this.OnPropertyChanged("IsPrintFontSizeSmall");
            this.OnPropertyChanged("IsPrintFontSizeNormal");
            this.OnPropertyChanged("IsPrintFontSizeMedium");
            this.OnPropertyChanged("IsPrintFontSizeBig");
        }

        /// <summary>
        /// Example: 10 selects the ten-row entry, while 7 matches nothing and selects the first
        /// entry, value 0. AllRowHeights is only ever assigned the eight-entry array in the
        /// constructor, so the fallback is never null.
        /// </summary>
        private void SelectRowHeight(int maxrowheight)
        {
            PrintRowHeight rowHeight = this.AllRowHeights.FirstOrDefault((PrintRowHeight rh) => rh.Value == maxrowheight);
            if (rowHeight == null)
            {
                rowHeight = this.AllRowHeights.FirstOrDefault();
            }
            this.SelectedRowHeight = rowHeight;
        }

        /// <summary>
        /// Copies a template's options into the bindable properties, and each setter raises its own
        /// notification. Missing or unparseable boolean options become false.
        /// </summary>
        private void SetTemplateProperties(PrintTemplateWrapper template)
        {
            if (template != null)
            {
                this.Label = template.Label;
                this.PrintWorkingHoursWithNoApp = template.PrintWorkingHoursWithNoApp.HasValue ? template.PrintWorkingHoursWithNoApp.Value : false;
                this.PrintDayForAllCalendars = template.PrintDayForAllCalendars.HasValue ? template.PrintDayForAllCalendars.Value : false;
                this.PrintHeader = template.PrintHeader;
                this.IsFavouriteOnComputer = template.IsFavouriteOnComputer;
                this.IsFavouriteGlobally = template.IsFavouriteGlobally;
                this.PageBreakAfterGroup = template.PageBreakAfterGroup.HasValue ? template.PageBreakAfterGroup.Value : false;
                this.PageNumbersDisabled = template.PageNumbersDisabled.HasValue ? template.PageNumbersDisabled.Value : false;
                this.WithoutNotesOfESPatients = template.WithoutNotesOfESPatients.HasValue ? template.WithoutNotesOfESPatients.Value : false;
                this.AppointmentLabelForceDegreeToSuffix = template.AppointmentLabelForceDegreeToSuffix.HasValue ? template.AppointmentLabelForceDegreeToSuffix.Value : false;
                this.BirthDayInsteadBirthNumber = template.BirthDayInsteadBirthNumber.HasValue ? template.BirthDayInsteadBirthNumber.Value : false;
                this.ExtractPatPersonalDataFromNote = template.ExtractPatPersonalDataFromNote.HasValue ? template.ExtractPatPersonalDataFromNote.Value : false;
                this.PrintColumnHeader = template.PrintColumnHeader.HasValue ? template.PrintColumnHeader.Value : false;

                // A missing or non-numeric stored size becomes 13.
                int fontsize = template.PrintFontSize.HasValue ? template.PrintFontSize.Value : FONT_SIZE_NORMAL;
                this.PrintFontSize = fontsize;

                // A stored size that matches none of the four constants, for example 15, leaves
                // every flag false, so 13 replaces it and one radio option stays checked.
                if (!this.IsPrintFontSizeNormal && !this.IsPrintFontSizeMedium && !this.IsPrintFontSizeBig && !this.IsPrintFontSizeSmall)
                {
                    this.IsPrintFontSizeNormal = true;
                }
                this.SelectRowHeight(template.MaxRowHeight);
            }
            else
            {
                // With no template, every setting takes its blank default: empty texts, font 13
                // and the first row-height entry.
                this.Label = (this.PrintHeader = string.Empty);
                this.PrintWorkingHoursWithNoApp = false;
                this.PrintDayForAllCalendars = false;
                this.PrintFontSize = FONT_SIZE_NORMAL;
                this.IsFavouriteOnComputer = false;
                this.IsFavouriteGlobally = false;
                this.PageBreakAfterGroup = false;
                this.PageNumbersDisabled = false;
                this.WithoutNotesOfESPatients = false;
                this.AppointmentLabelForceDegreeToSuffix = false;
                this.BirthDayInsteadBirthNumber = false;
                this.ExtractPatPersonalDataFromNote = false;
                this.PrintColumnHeader = false;
                this.SelectedRowHeight = this.AllRowHeights.FirstOrDefault<PrintRowHeight>();
            }
        }

        #endregion

        /// <summary>
        /// Plain holder for one snapshot of the advanced settings, read back field by field in
        /// ResetValuesToPrevious. It keeps the row limit as an int and has no Label.
        /// </summary>
        private class PrintTemplateCache
        {
            #region Constructors

            /// <summary>
            /// Most parameters are consecutive bools, so type checking cannot catch swapped
            /// arguments; PreSaveValues passes them by position in exactly this order.
            /// </summary>
            public PrintTemplateCache(bool printdayforallcals, int fontsize, bool printworkinghourswithnoapp, string header, bool isfavouriteOnComp, bool isfavouriteGlobally, int maxrowheight, bool pagebreakaftergroup, bool pagenumbersdisabled, bool appointmentLabelForceDegreeToSuffix, bool printColumnHeader, bool birthDayInsteadBirthNumber, bool withoutNotesOfESPatients, bool extractPatPersonalDataFromNote)
            {
                this.PrintDayForAllCalendars = printdayforallcals;
                this.PrintFontSize = fontsize;
                this.PrintWorkingHoursWithNoApp = printworkinghourswithnoapp;
                this.PrintHeader = header;
                this.IsFavouriteOnComputer = isfavouriteOnComp;
                this.IsFavouriteGlobally = isfavouriteGlobally;
                this.MaxRowHeight = maxrowheight;
                this.PageBreakAfterGroup = pagebreakaftergroup;
                this.PageNumbersDisabled = pagenumbersdisabled;
                this.WithoutNotesOfESPatients = withoutNotesOfESPatients;
                this.AppointmentLabelForceDegreeToSuffix = appointmentLabelForceDegreeToSuffix;
                this.BirthDayInsteadBirthNumber = birthDayInsteadBirthNumber;
                this.ExtractPatPersonalDataFromNote = extractPatPersonalDataFromNote;
                this.PrintColumnHeader = printColumnHeader;
            }

            #endregion

            #region Properties

            public bool AppointmentLabelForceDegreeToSuffix { get; set; }

            public bool BirthDayInsteadBirthNumber { get; set; }

            public bool ExtractPatPersonalDataFromNote { get; set; }

            public bool IsFavouriteGlobally { get; set; }

            public bool IsFavouriteOnComputer { get; set; }

            public int MaxRowHeight { get; set; }

            public bool PageBreakAfterGroup { get; set; }

            public bool PageNumbersDisabled { get; set; }

            public bool PrintColumnHeader { get; set; }

            public bool PrintDayForAllCalendars { get; set; }

            public int PrintFontSize { get; set; }

            public string PrintHeader { get; set; }

            public bool PrintWorkingHoursWithNoApp { get; set; }

            public bool WithoutNotesOfESPatients { get; set; }

            #endregion
        }
    }
}
