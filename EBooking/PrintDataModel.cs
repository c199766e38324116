/*
 * Represents one appointment row for a list view and for print output. The constructor copies a
 * PrintDataDef into properties, derives display values (presence text, participation answer,
 * fonts) and builds the tooltip. For cancelled, approved or rejected appointments it also asks the
 * parent for the appointment's protocol events through a throttled reactive pipeline, and rebuilds
 * the tooltip on the dispatcher when they arrive. The contact getters and the note fall back to
 * values parsed out of the note text when the parent's template asks for it, and Serialize or
 * ToString(parent) render the row column by column from the parent's header definitions. Dispose
 * must be called to detach the row from the parent's PropertyChanged event.
 */
using valvivex.lib;
using CalendarCntlTypes;
using cz.valvivex.com.EBooking;
using System;
using System.Linq;
using System.Windows;
using EbookingContract;
using EBooking.ClickDoc;
using CxLibrary;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Media;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EBooking
{
    /// <summary>
    /// Data for listview row
    /// </summary>
    public class PrintDataModel : IPrintSerializable, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Kept in a field so that Dispose can unsubscribe the same delegate instance from the
        /// parent; a new lambda would not match and the parent would keep the row alive.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;
        private IDisposable appProtocolSubscription;
        /// <summary>
        /// Feeds appointment IDs into the protocol pipeline built in the constructor; a Subject
        /// does not replay, so any ID pushed before the pipeline subscribes is lost.
        /// </summary>
        private Subject<Guid> appProtocolRequest = new Subject<Guid>();
        /// <summary>
        /// Protocol events returned by the parent; stays null until the asynchronous request
        /// completes, and setToolTip then adds only the status headline without details.
        /// </summary>
        private List<object> _events;
        private string _note;
        /// <summary>
        /// The *FromOrigNote fields hold values parsed from the raw note by
        /// ExtractPatPersonalDataFromNote each time Note is set; they start empty so the getters
        /// never return null from them before a note is assigned.
        /// </summary>
        private string _noteFromOrigNote = string.Empty;
        private string _rc;
        private string _rcFromOrigNote = string.Empty;
        private string _zp;
        private string _zpFromOrigNote = string.Empty;
        private string _email;
        private string _emailFromOrigNote = string.Empty;
        private string _phonenumber;
        private string _telFromOrigNote = string.Empty;
        private string _mobFromOrigNote = string.Empty;
        private string _mobilenumber;
        private IPrintDataModelParent _parent;
        string _patientName;

        public PrintDataModel()
        { }

        /// <summary>
        /// Order matters here: the protocol pipeline is built before any property is set,
        /// setToolTip runs after all properties are copied, and the ID is pushed into the subject
        /// only at the end, once the subscription exists.
        /// </summary>
        public PrintDataModel(IPrintDataModelParent parent, PrintDataDef printData, Dispatcher dispatcher)
        {
            _parent = parent;
            // The same condition is checked again before the request is pushed, so rows that are
            // not cancelled, approved or rejected neither subscribe nor request protocol data.
            if (printData.Cancelled || ClickDocApprovalStatusExtraConverter.ToClickDocApprovalStatus(printData.StatusWeb) == ApprovalStatus.Schvaleno || ClickDocApprovalStatusExtraConverter.ToClickDocApprovalStatus(printData.StatusWeb) == ApprovalStatus.Zamitnuto)
            {
                // Throttle waits 300 ms of quiet before requesting, DistinctUntilChanged skips a
                // repeated ID, Switch keeps only the latest request's result, and ObserveOn moves
                // the result to the UI dispatcher before the tooltip is rebuilt and
                // PropertyChanged is raised.
                this.appProtocolSubscription = this.appProtocolRequest
                    .Throttle(TimeSpan.FromMilliseconds(300))
                    .DistinctUntilChanged()
                    .Select(x => _parent.GetAppointmentProtocolDocument(x))
                    .Switch()
                    .ObserveOn(dispatcher)
                    .Subscribe(events =>
                    {
                        this._events = events;
                        setToolTip();
                    });
            }

            // The row colour depends on the parent's selection, so a change of the parent's
            // SelectedApp is relayed as a change of BackgroundColorRow to make bound rows repaint.
            propertyChangedHandler = (s, e) =>
            {
                if (e.PropertyName == "SelectedApp")
                {
                    OnPropertyChanged("BackgroundColorRow");
                }
            };
            parent.PropertyChanged += propertyChangedHandler;

            // NotExcused is tested after ButExcused, so if both flags are set the text is
            // "nepřišel"; a cancelled row gets a suffix, e.g. "omluven (smazáno)".
            string presence = "OK";
            if (printData.MarkPoorPresenceNotPresentedButExcused)
                presence = "omluven";
            if (printData.MarkPoorPresenceNotPresentedNotExcused)
                presence = "nepřišel";
            if (printData.Cancelled)
                presence = string.Format("{0} (smazáno)", presence);
            Presence = presence;
            CalendarName = printData.CalendarName;
            CalendarNameShort = printData.CalendarNameShort;
            Email = printData.Email;
            Patient = printData.Patient;
            Doctor = printData.Doctor;
            // A doctor name that is empty or only whitespace falls back to the calendar name.
            if (Doctor.Trim() == string.Empty)
                Doctor = CalendarName;
            StartDate = printData.StartDate;
            BeginTime = printData.BeginTime;
            EndTime = printData.EndTime;
            Duration = printData.Duration;
            Activity = printData.Activity;
            Note = printData.Note;
            PatientNote = printData.PatientNote;
            ZP = printData.ZP;
            RC = printData.RC;
            PhoneNumber = printData.PhoneNumber;
            MobileNumber = printData.MobileNumber;
            CablePhoneNumber = printData.CablePhoneNumber;
            AppColor = printData.AppColor;
            AppointmentID = printData.AppointmentID;
            PatientID = printData.PatientID;
            CalendarID = printData.CalendarID;
            MarkPoorPresenceNotPresentedNotExcused = printData.MarkPoorPresenceNotPresentedNotExcused;
            MarkPoorPresenceNotPresentedButExcused = printData.MarkPoorPresenceNotPresentedButExcused;
            Cancelled = printData.Cancelled;
            PresenceDate = printData.PresenceDate;
            StatusWeb = printData.StatusWeb;
            AppSource = printData.AppSource;
            // An explicit confirmation wins; otherwise the SMS reply decides, and any reply value
            // other than the three listed leaves the column empty.
            if (printData.ParticipationConfirmed)
            {
                ParticipationConfirmed = "Ano";
            }
            else
            {
                switch (printData.ParticipationBySmsReply)
                {
                    case ParticipationBySmsReply.Confirmed:
                        ParticipationConfirmed = "Ano"; break;
                    case ParticipationBySmsReply.Declined:
                        ParticipationConfirmed = "Ne"; break;
                    case ParticipationBySmsReply.Unrecognized:
                        ParticipationConfirmed = "?"; break;
                    default:
                        ParticipationConfirmed = string.Empty; break;
                }
            }

            // Cancelled rows are italic and thin; other rows are semi-bold and keep the default
            // font style.
            if (printData.Cancelled)
            {
                FontStyle = FontStyles.Italic;
                FontWeight = FontWeights.Thin;
            }
            else
            {
                FontWeight = FontWeights.SemiBold;
            }

            // Builds the tooltip right away without protocol details; the pipeline's result calls
            // it again once the events are loaded.
            setToolTip();

            if (printData.Cancelled || ClickDocApprovalStatusExtraConverter.ToClickDocApprovalStatus(printData.StatusWeb) == ApprovalStatus.Schvaleno || ClickDocApprovalStatusExtraConverter.ToClickDocApprovalStatus(printData.StatusWeb) == ApprovalStatus.Zamitnuto)
            {
                appProtocolRequest.OnNext(printData.AppointmentID);
            }
        }

        public string Patient
        {
            get { return _patientName; }
            set { _patientName = value; }
        }
        public Guid AppointmentID { get; set; }
        public Guid CalendarID { get; set; }
        public string PatientID { get; set; }
        public string PatientNote { get; set; }
        public string CalendarName { get; set; }
        public string CalendarNameShort { get; set; }
        public string Doctor { get; set; }
        public DateTime StartDate { get; set; }
        public TimeSpan BeginTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public Int32 Duration { get; set; }
        public string Activity { get; set; }
        public DateTime PresenceDate { get; set; }
        public string StatusWeb { get; set; }
        public string ParticipationConfirmed { get; set; }
        public AppointmentSource AppSource { get; set; }

        public string ToolTipPresence { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Like ZP, Email, PhoneNumber and MobileNumber, returns the value parsed from the note
        /// only when the own value is null or empty, the parent is a PrintMainModel and its
        /// template has ExtractPatPersonalDataFromNote set; otherwise returns the own value.
        /// </summary>
        public string RC
        {
            get
            {
                var parent = this._parent as PrintMainModel;
                if (parent != null && string.IsNullOrEmpty(_rc) && parent.TemplateModel != null && parent.TemplateModel.ExtractPatPersonalDataFromNote)
                {
                    return this._rcFromOrigNote;
                }
                return _rc;
            }
            set
            {
                _rc = value;
            }
        }

        public string ZP
        {
            get
            {
                var parent = this._parent as PrintMainModel;
                if (parent != null && string.IsNullOrEmpty(_zp) && parent.TemplateModel != null && parent.TemplateModel.ExtractPatPersonalDataFromNote)
                {
                    return this._zpFromOrigNote;
                }
                return _zp;
            }
            set
            {
                _zp = value;
            }
        }

        public string Presence { get; set; }
        public bool MarkPoorPresenceNotPresentedNotExcused { get; set; }
        public bool MarkPoorPresenceNotPresentedButExcused { get; set; }
        public bool Cancelled { get; private set; }
        public string Email
        {
            get
            {
                var parent = this._parent as PrintMainModel;
                if (parent != null && string.IsNullOrEmpty(_email) && parent.TemplateModel != null && parent.TemplateModel.ExtractPatPersonalDataFromNote)
                {
                    return this._emailFromOrigNote;
                }
                return _email;
            }
            set
            {
                _email = value;
            }
        }
        public string PhoneNumber
        {
            get
            {
                var parent = this._parent as PrintMainModel;
                if (parent != null && string.IsNullOrEmpty(_phonenumber) && parent.TemplateModel != null && parent.TemplateModel.ExtractPatPersonalDataFromNote)
                {
                    return this._telFromOrigNote;
                }
                return _phonenumber;
            }
            set
            {
                _phonenumber = value;
            }
        }
        public string MobileNumber
        {
            get
            {
                var parent = this._parent as PrintMainModel;
                if (parent != null && string.IsNullOrEmpty(_mobilenumber) && parent.TemplateModel != null && parent.TemplateModel.ExtractPatPersonalDataFromNote)
                {
                    return this._mobFromOrigNote;
                }
                return _mobilenumber;
            }
            set
            {
                _mobilenumber = value;
            }
        }
        public string CablePhoneNumber { get; set; }
        public string AppColor { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }

        /// <summary>
        /// With a PrintMainModel parent, WithoutNotesOfESPatients hides the note for the two listed
        /// appointment sources, and ExtractPatPersonalDataFromNote then returns the note stripped
        /// of personal data; the hiding check runs first, so it wins when both flags are on.
        /// </summary>
        public string Note
        {
            get
            {
                var parent = this._parent as PrintMainModel;
                if (parent != null)
                {
                    if (parent.TemplateModel != null && parent.TemplateModel.WithoutNotesOfESPatients)
                    {
                        if (this.AppSource == AppointmentSource.MsOutlook || AppSource == AppointmentSource.MeetingArrived)
                        {
                            return "";
                        }
                    }
                    if (parent.TemplateModel != null && parent.TemplateModel.ExtractPatPersonalDataFromNote)
                    {
                        return this._noteFromOrigNote;
                    }
                }
                return _note;
            }
            set
            {
                // Every assignment re-parses the note, so all *FromOrigNote fields, including the
                // mobile one, always describe the latest note.
                _note = value;
                ExtractPatPersonalDataFromNote(this._note, out this._rcFromOrigNote, out this._zpFromOrigNote, out this._emailFromOrigNote, out this._telFromOrigNote, out this._noteFromOrigNote);
            }
        }

        /// <summary>
        /// A fresh brush is created on every read; the row is transparent (alpha 0) unless its
        /// AppointmentID equals that of the parent's selected appointment.
        /// </summary>
        [Bindable(true)]
        public Brush BackgroundColorRow
        {
            get
            {
                SolidColorBrush _backgroundColorRow = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                var selected = _parent.SelectedApp;
                if (selected != null)
                {
                    if (selected.AppointmentID == AppointmentID)
                        _backgroundColorRow = new SolidColorBrush(Color.FromArgb(255, 51, 71, 99));
                }
                return _backgroundColorRow;
            }
        }

        public Brush ForegroundColor
        {
            get
            {
                // Black text with a rust-like colour for excused absence by default; the three
                // listed print modes switch to white text and an orange colour for excused
                // absence.
                SolidColorBrush ForegroundColor = Brushes.Black;
                var copyColor = Color.FromRgb(183, 65, 14);

                PrintMainModel model = _parent as PrintMainModel;
                if (model != null && (model.PrintPlanMode == PrintPlanModeEnum.Graf3Dny || model.PrintPlanMode == PrintPlanModeEnum.PrintMails || model.PrintPlanMode == PrintPlanModeEnum.PrintSms))
                {
                    ForegroundColor = Brushes.White;
                    copyColor = Color.FromRgb(255, 140, 0);
                }

                // Not excused takes precedence over excused, matching the order used for the
                // presence text in the constructor.
                if (MarkPoorPresenceNotPresentedNotExcused)
                    ForegroundColor = Brushes.Red;
                else if (MarkPoorPresenceNotPresentedButExcused)
                    ForegroundColor = new SolidColorBrush(copyColor);
                return ForegroundColor;
            }
        }

        /// <summary>
        /// Disposes the subscription only once, since the field is nulled afterwards, and removes
        /// the handler so the parent no longer references this row.
        /// </summary>
        public void Dispose()
        {
            if (this.appProtocolSubscription != null)
            {
                this.appProtocolSubscription.Dispose();
                this.appProtocolSubscription = null;
            }
            this._parent.PropertyChanged -= this.propertyChangedHandler;
        }

        /// <summary>
        /// Both methods only forward this row to the parent, which owns the selection and
        /// double-click state.
        /// </summary>
        public void DoubleClickThis()
        {
            _parent.ChangeDoubleclickedApp(this);
        }

        public void SelectThis()
        {
            _parent.ChangeSelectedApp(this);
        }

        /// <summary>
        ///  Vrati  XElement reprezentujici prvek PrintData urceneho ke generovani tisku
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public XElement Serialize(IPrintSerializableParent parent)
        {
            // Builds one child element per header column, named by the column's binding property,
            // followed by a PrintDataOptions element with the absence flags and the row height.
            ColumnData[] collection = parent.GetHeaderColumnDataCollection();
            XElement app_ = new XElement("PrintData");
            for (int i = 0; i < collection.Length; i++)
            {
                var cData = collection[i];
                // A null value becomes an empty element; a non-null value is passed through the
                // column's format string first, if it has one.
                var value = ColumnsHelper.GetAppointmentDataValueByID(this, cData.ID);
                string sValue = string.Empty;
                if (value != null)
                {
                    if (!string.IsNullOrEmpty(cData.ContentStringFormat))
                    {
                        value = string.Format(cData.ContentStringFormat, value);
                    }
                    sValue = value.ToString();
                }
                app_.Add(new XElement(ColumnsHelper.GetBindingPropertyNameByColumnID(cData.ID), sValue));
            }
            XElement app_options_ = new XElement("PrintDataOptions");
            app_options_.Add(new XElement("MarkPoorPresenceNotPresentedNotExcused", MarkPoorPresenceNotPresentedNotExcused));
            app_options_.Add(new XElement("MarkPoorPresenceNotPresentedButExcused", MarkPoorPresenceNotPresentedButExcused));

            // A MaxRowHeight of zero marks item-wise printing, where no row height is written.
            if (parent.MaxRowHeight == 0)
            {
                // pro polozkovy tisk nepridavam vysku radku
                app_options_.Add(new XElement("RowHeight", 0));
            }
            else
            {
                // pro radkovy tisk pridam spravny vypocet vysky radku
                double height_ = 0;
                // Converts device-independent units to millimetres: 96 units per inch divided by
                // 2.54 gives 37.795 units per centimetre, times 10 gives mm. Example: 100 units
                // give 26.458 mm, minus 1 gives 25.458, and the int cast truncates it to 25.
                height_ = (parent.GetPrintDataRowHeight(this) / 37.79527559055118) * 10;
                height_ = height_ - 1; // zmensim 1mm, oprava spravneho vypoctu warningu pri overflow
                int dummy_ = (int)height_;
                app_options_.Add(new XElement("RowHeight", dummy_));
            }
            app_.Add(app_options_);
            return app_;
        }
        /// <summary>
        /// Vrati tabelujici string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Short debugging form: start date, patient and activity separated by pipes.
            return string.Format("{0}|{1}|{2}", StartDate, Patient, Activity);
        }

        /// <summary>
        /// Produces one tab-terminated cell per header column, so the line also ends with a tab; a
        /// null value without a format string yields an empty cell.
        /// </summary>
        public string ToString(IPrintSerializableParent parent)
        {
            ColumnData[] collection = parent.GetHeaderColumnDataCollection();
            StringBuilder sb_ = new StringBuilder();
            for (int i = 0; i < collection.Length; i++)
            {
                var cData = collection[i];
                var value = ColumnsHelper.GetAppointmentDataValueByID(this, cData.ID);
                if (!string.IsNullOrEmpty(cData.ContentStringFormat))
                {
                    value = string.Format(cData.ContentStringFormat, value);
                }
                sb_.Append(value?.ToString() + "\t");
            }
            return sb_.ToString();
        }
        /// <summary>
        /// Raises PropertyChanged for the given name through a local copy of the event, so a
        /// handler removed in between does not cause a null call.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Rebuilds ToolTipPresence from scratch: a base text with patient, date, time, duration
        /// and presence, then one section per status that applies, each with a headline and, when
        /// protocol events are loaded, one line per matching event.
        /// </summary>
        private void setToolTip()
        {
            // The advance notice is shown only for excused absence recorded before the start date.
            // Example: start at 10th 00:00 and presence date at 8th 12:00 gives 1.5 days.
            if (this.MarkPoorPresenceNotPresentedButExcused && this.PresenceDate < this.StartDate)
            {
                string dbTmDif = $"{Math.Round((this.StartDate - this.PresenceDate).TotalDays, 2)} dnů předem.";
                this.ToolTipPresence =
                    $"{this.Patient}\n{this.StartDate.ToString("d.M.yyyy")} {this.BeginTime:h\\:mm}, {this.Duration}min.\n{this.Presence} {dbTmDif}";
            }
            else
            {
                this.ToolTipPresence = $"{this.Patient}\n{this.StartDate.ToString("d.M.yyyy")} {this.BeginTime:h\\:mm}, {this.Duration}min.\n{this.Presence}";
            }

            // For this status only Modify events whose change list contains the field "Potvrzení
            // objednávky" are listed; several matches are joined by newlines.
            if (ClickDocApprovalStatusExtraConverter.ToClickDocApprovalStatus(this.StatusWeb) == ApprovalStatus.Schvaleno)
            {
                string details = "";
                if (this._events != null)
                {
                    foreach (var eventObj in this._events)
                    {
                        HistoryData historyData = eventObj as HistoryData;
                        if (historyData != null && historyData.ActionType == ActionType.Modify)
                        {
                            if (historyData.ChangeList.Where(x => x.FieldName == "Potvrzení objednávky").Count() > 0)
                            {
                                // A missing author or user ID is shown as "-", e.g. "- (id:-)".
                                string author = string.Format("{0} (id:{1})", string.IsNullOrEmpty(historyData.Author) ? "-" : historyData.Author, string.IsNullOrEmpty(historyData.AisAuthUserId) ? "-" : historyData.AisAuthUserId);
                                string date = historyData.ProtocolDateTime.ToString("d.M.yyyy HH:mm");
                                details += (string.IsNullOrEmpty(details) ? "" : "\n") + string.Format("schválil: {0}, dne: {1}", author, date);
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(details))
                {
                    this.ToolTipPresence = $"{this.ToolTipPresence}\nSCHVÁLENÁ OBJEDNÁVKA";
                }
                else
                {
                    this.ToolTipPresence = $"{this.ToolTipPresence}\nSCHVÁLENÁ OBJEDNÁVKA\n{details}";
                }
            }

            // For this status only Create events with protocol type Rejected are listed.
            if (ClickDocApprovalStatusExtraConverter.ToClickDocApprovalStatus(this.StatusWeb) == ApprovalStatus.Zamitnuto)
            {
                string details = "";
                if (this._events != null)
                {
                    foreach (var eventObj in this._events)
                    {
                        HistoryData historyData = eventObj as HistoryData;
                        if (historyData != null && historyData.ActionType == ActionType.Create && historyData.ProtocolType == ProtocolType.Rejected)
                        {
                            string author = string.Format("{0} (id:{1})", string.IsNullOrEmpty(historyData.Author) ? "-" : historyData.Author, string.IsNullOrEmpty(historyData.AisAuthUserId) ? "-" : historyData.AisAuthUserId);
                            string date = historyData.ProtocolDateTime.ToString("d.M.yyyy HH:mm");
                            details += (string.IsNullOrEmpty(details) ? "" : "\n") + string.Format("zamítl: {0}, dne: {1}", author, date);
                        }
                    }
                }
                if (string.IsNullOrEmpty(details))
                {
                    this.ToolTipPresence = $"{this.ToolTipPresence}\nZAMÍTNUTÁ OBJEDNÁVKA";
                }
                else
                {
                    this.ToolTipPresence = $"{this.ToolTipPresence}\nZAMÍTNUTÁ OBJEDNÁVKA\n{details}";
                }
            }

            // For cancelled rows every Create event is listed; this section can follow an approval
            // or rejection section if the status also matches.
            if (this.Cancelled)
            {
                string details = "";
                if (this._events != null)
                {
                    foreach (var eventObj in this._events)
                    {
                        HistoryData historyData = eventObj as HistoryData;
                        if (historyData != null && historyData.ActionType == ActionType.Create)
                        {
                            string author = string.Format("{0} (id:{1})", string.IsNullOrEmpty(historyData.Author) ? "-" : historyData.Author, string.IsNullOrEmpty(historyData.AisAuthUserId) ? "-" : historyData.AisAuthUserId);
                            string date = historyData.ProtocolDateTime.ToString("d.M.yyyy HH:mm");
                            details += (string.IsNullOrEmpty(details) ? "" : "\n") + string.Format("smazal: {0}, dne: {1}", author, date);
                        }
                    }
                }
                if (string.IsNullOrEmpty(details))
                {
                    this.ToolTipPresence = $"{this.ToolTipPresence}\nSMAZANÁ OBJEDNÁVKA";
                }
                else
                {
                    this.ToolTipPresence = $"{this.ToolTipPresence}\nSMAZANÁ OBJEDNÁVKA\n{details}";
                }

                // Reads through the Note getter, so a hidden or stripped note affects whether the
                // reason is found.
                if (!string.IsNullOrEmpty(Note))
                {
                    // With Multiline, "." stops at a newline, so group R holds "Důvod zrušení:" up
                    // to the end of its line.
                    var rex = new Regex(@".*(?<R>Důvod zrušení:.*)", RegexOptions.Multiline);
                    var m = rex.Match(Note);
                    if (m.Success)
                    {
                        this.ToolTipPresence = $"{this.ToolTipPresence}\n{m.Groups["R"].Value}";
                    }
                }
            }

            // Raised after every rebuild, so bindings pick up the text both from the constructor
            // and from the dispatcher callback.
            OnPropertyChanged("ToolTipPresence");
        }

        /// <summary>
        /// Extracts the first match of each pattern into the outputs, then removes every match of
        /// each pattern in turn to leave the plain note. The mobile number is written straight to
        /// its field instead of an out parameter.
        /// </summary>
        void ExtractPatPersonalDataFromNote(string origNote, out string rcFromOrigNote, out string zpFromOrigNote, out string emailFromOrigNote, out string telFromOrigNote, out string noteFromOrigNote)
        {
            const string EMAIL = "([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\\.[a-zA-Z0-9_-]+)"; // http://msdn.microsoft.com/en-us/library/01escwtf(v=vs.110).aspx
            // The label patterns need a whitespace character before the label, and the phone and
            // mobile groups take digits, plus signs and spaces greedily, e.g. "tel: 777 123 mob:
            // 600" gives "777 123" after trimming.
            const string PATTEL = @"\s(telefon|tel):?\s?(?<TELEPHONE>[0-9+ ]*)";
            const string PATMOB = @"\s(mobil|mob):?\s?(?<MOBILE>[0-9+ ]*)";
            // Needs 9 to 13 digits or slashes; the insurance code takes exactly three digits, so
            // "zp: 1234" yields "123" and leaves "4" in the note.
            const string RC = @"\s(rc|rč):?\s?(?<RC>[0-9\/]{9,13})";
            const string ZP = @"\szp:?\s?(?<ZP>[0-9]{3})";
            rcFromOrigNote = string.Empty;
            zpFromOrigNote = string.Empty;
            emailFromOrigNote = string.Empty;
            telFromOrigNote = string.Empty;
            noteFromOrigNote = string.Empty;

            var rex = new Regex(RC, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Prefixing "\r\n" gives the leading \s something to match when the label is at the
            // very start of the note.
            var m = rex.Match("\r\n" + origNote);
            if (m.Success)
            {
                rcFromOrigNote = m.Groups["RC"].Value.Trim();
            }

            rex = new Regex(ZP, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            m = rex.Match("\r\n" + origNote);
            if (m.Success)
            {
                zpFromOrigNote = m.Groups["ZP"].Value.Trim();
            }

            rex = new Regex(EMAIL, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            m = rex.Match("\r\n" + origNote);
            if (m.Success)
            {
                // The e-mail pattern has no leading \s, so the whole match is already the address.
                emailFromOrigNote = m.Value;
            }

            rex = new Regex(PATTEL, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            m = rex.Match("\r\n" + origNote);
            if (m.Success)
            {
                telFromOrigNote = m.Groups["TELEPHONE"].Value.Trim();
            }

            this._mobFromOrigNote = string.Empty;
            rex = new Regex(PATMOB, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            m = rex.Match("\r\n" + origNote);
            if (m.Success)
            {
                this._mobFromOrigNote = m.Groups["MOBILE"].Value.Trim();
            }

            // The removal passes match without CultureInvariant; each pass strips the label
            // together with its preceding whitespace, then trims, and the next pass re-adds the
            // "\r\n" prefix for the same start-of-text reason.
            var r1 = new Regex(RC, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            string sNote1 = r1.Replace("\r\n" + origNote, "");
            sNote1 = sNote1.Trim();

            var r2 = new Regex(ZP, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            string sNote2 = r2.Replace("\r\n" + sNote1, "");
            sNote2 = sNote2.Trim();

            var r3 = new Regex(EMAIL, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            string sNote3 = r3.Replace("\r\n" + sNote2, "");
            sNote3 = sNote3.Trim();

            var r4 = new Regex(PATTEL, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            string sNote4 = r4.Replace("\r\n" + sNote3, "");
            sNote4 = sNote4.Trim();

            var r5 = new Regex(PATMOB, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            string sNote5 = r5.Replace("\r\n" + sNote4, "");
            sNote5 = sNote5.Trim();

            noteFromOrigNote = sNote5.Trim();
        }
    }
}
