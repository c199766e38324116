/*
 * Presents the loaded configuration as bindable properties of the main window model and turns
 * property changes into calendar redraw commands. Every value is read live through
 * `dataManager.Config`. Getters fall back to built-in defaults when no config is loaded or a
 * stored value is null. Setters write back into that same config object, and many of them raise
 * `PropertyChanged` with a second argument of true. Several of those property names feed the
 * `CalendarControlCommand` pipeline, so changing them leads to a throttled repaint command. Many
 * parent interfaces are satisfied by handing out the one shared `dataManager` under different
 * interface types.
 */
using CalendarCntl;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using valvivex.lib;
using valvivex.lib.service;
using dorvodor;
using cz.valvivex.com;
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EBooking.WorkingHours;
using EbookingContract;
using EbookingContract.WorkingHours;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.Windows;
using System.Xml;
using System.Reactive.Linq;
using System.Reactive;

namespace EBooking
{
    public partial class MainWindowModel : IDisposable, INotifyPropertyChanged,
        ICalendarsPanelModelParent,
        IActiveActivityModelParent,
        IActivityTypesSearchModelParent,
        IImplementationFormModelParent,
        IServiceFunctionMainWindowParent,
        IActivePatientModelParent,
        IPresenceConfig,
        IPatientSearchNoteConfig,
        ISelectorSwitchModelParent,
        IOrientationSwitchModelParent,
        IGroupingSwitchModelParent,
        IActiveCalendarModelParent,
        ICalendarSearch,
        ICalMatrixModelParent,
        ICalendarControlCommandParent,
        ICalendarControlSnapshot,
        IMainFormEmbededModelParent,
        IAppointmentEventModelParent,
        IPrintMainModelParent,
        ISmsTemplateSelectAndSendFormModelParent,
        IEmailTemplateSelectAndSendFormModelParent,
        IAppointmentEventsDataManager,
        ICursorLabelControlModelParent,
        IHolidayDefinitionModelParent,
        INewAppointmentBubble2ModelParent,
        ICalendarsManagementModelParent, IActiveCalendarManager,
        IActivePatientAppSummaryParent,
        IWorkingHoursModelParent, IEservicesModelParent, IDayNoteModelParent, IPatientNoteModelParent, IEbEmailBuilderParent,
        IWHExceptionsModelParent, IWorkingHoursMainModelParent, IEservicesServerModelParent, ITimeSegmentWrapperParent,
        IActivePatientContactsModelParent, ISummaryMenuModelParent, IActivePatientToDoTasksModelParent, IActivePatientInfoModelParent,
        ICalendarsGroupsManagementModelParent
    {

        // Passes the config's email templates through. It reads null while no config is loaded,
        // and the setter does nothing in that case.
        public XmlDocument[] AllEmailTemplates
        {
            get
            {
                XmlDocument[] value = null;

                if (this.Config != null)
                {
                    value = this.Config.AllEmailTemplates;
                }

                return value;

            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.AllEmailTemplates = value;
                }
            }
        }

        public System.Xml.XmlDocument[] AllSmsForChDateTemplates
        {
            get
            {
                // Starts from an empty array, so with no config loaded callers get zero templates
                // rather than null, unlike `AllEmailTemplates`.
                System.Xml.XmlDocument[] value = new System.Xml.XmlDocument[0];

                if (this.Config != null)
                {
                    value = this.Config.AllSmsForChDateTemplates;
                }

                return value;

            }
            set
            {
                // The setter has no config guard, so it expects the config to be loaded before it
                // is assigned.
                this.Config.AllSmsForChDateTemplates = value;
            }
        }

        public System.Xml.XmlDocument[] AllSmsForStornoTemplates
        {
            get
            {
                System.Xml.XmlDocument[] value = new System.Xml.XmlDocument[0];

                if (this.Config != null)
                {
                    value = this.Config.AllSmsForStornoTemplates;
                }

                return value;

            }
            set
            {
                this.Config.AllSmsForStornoTemplates = value;
            }
        }

        public System.Xml.XmlDocument[] AllSmsTemplates
        {
            get
            {
                System.Xml.XmlDocument[] value = new System.Xml.XmlDocument[0];

                if (this.Config != null)
                {
                    value = this.Config.AllSmsTemplates;
                }

                return value;

            }
            set
            {
                this.Config.AllSmsTemplates = value;
            }
        }

        // Reads 0 when no config is loaded or `IsAnimationSupported()` is false. Otherwise a new
        // `ConfigHelper` derives the drop time from the config.
        public double AnimationDropTime
        {
            get
            {
                double value = 0;

                if (this.Config != null)
                {
                    if (this.IsAnimationSupported())
                    {
                        value = new ConfigHelper().getAnimationDropTime(this.Config);
                    }
                    else
                    {
                        value = 0;
                    }
                }

                return value;
            }
        }

        // There is no config check here. `IsAnimationSupported()` alone decides, and the config is
        // handed to the helper as it is.
        public int AnimationFadeTime
        {
            get
            {
                int value = 0;

                if (this.IsAnimationSupported())
                {
                    value = new ConfigHelper().getAnimationFadeTime(this.Config);
                }
                else
                {
                    value = 0;
                }

                return value;
            }
        }

        // The setter raises "AnimationMode", which is one of the names the
        // `CalendarControlCommand` filter accepts, so a change leads to a repaint command after
        // the throttle.
        public int? AnimationMode
        {
            get
            {
                int? value = null;

                if (this.Config != null)
                {
                    value = this.Config.AnimationMode;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.AnimationMode = value;
                    this.OnPropertyChanged("AnimationMode", true);
                }
            }
        }

        // Same rule as `AnimationDropTime`: 0 unless a config exists and animation is supported.
        public double AnimationScrollTime
        {
            get
            {
                double value = 0;

                if (this.Config != null)
                {
                    if (this.IsAnimationSupported())
                    {
                        value = new ConfigHelper().getAnimationScrollTime(this.Config);
                    }
                    else
                    {
                        value = 0;
                    }
                }

                return value;
            }
        }

        // Like `AnimationFadeTime`, this is gated only by `IsAnimationSupported()` and not by the
        // presence of a config.
        public int AnimationTime
        {
            get
            {
                int value = 0;

                if (this.IsAnimationSupported())
                {
                    value = new ConfigHelper().getAnimationTime(this.Config);
                }
                else
                {
                    value = 0;
                }

                return value;
            }
        }

        // A stored null reads as true, but only when a config exists. With no config loaded the
        // result stays null.
        public bool? AppBubbleForm
        {
            get
            {
                bool? value = null;
                if (this.Config != null)
                {
                    value = this.Config.AppBubbleForm;
                    if (value == null)
                    {
                        value = true;
                    }
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.AppBubbleForm = value;
                }
            }
        }

        // Read-only view of the raw config content. It is null when no config is loaded.
        public string AppConfigContent
        {
            get
            {
                string value = null;

                if (this.Config != null)
                {
                    value = this.Config.AppConfigContent;
                }

                return value;
            }
        }

        // The getter tolerates a missing config; the setter does not check for one.
        public bool? AppEditNoCalensFiltr
        {
            get
            {
                bool? value = null;

                if (this.Config != null)
                {
                    value = this.Config.AppEditNoCalensFiltr;
                }

                return value;
            }
            set
            {
                this.Config.AppEditNoCalensFiltr = value;
            }
        }

        // The nullable comparison maps both null and false to false. Neither accessor guards
        // against a missing config.
        public bool ShowAppNotifyByClickDoc
        {
            get
            {
                return Config.ShowAppNotifyByClickDoc == true;
            }

            set
            {
                Config.ShowAppNotifyByClickDoc = value;
            }
        }

        // Forwards each config-loaded notification, but only if the config is non-null at the
        // moment it arrives. The emitted item itself is never inspected.
        public IObservable<object> ApplyMachineSetupObservable
        {
            get
            {
                return dataManager.ConfigLoadedObservable.Where(dummy => dataManager.Config != null);
            }
        }

        // Exposes the same config object under the narrower appointment-config interface.
        public IAppointmentConfig AppointmentConfig
        {
            get
            {
                return this.Config;
            }
        }

        // The shared data manager also serves as the appointment data source.
        public IAppointmentEmbededDataManager AppointmentEmbededDataManager
        {
            get
            {
                return this.dataManager;
            }
        }

        // Both accessors go straight to the config with no null guard.
        public string[] AppointmentLabel
        {
            get
            {
                return this.Config.AppointmentLabel;
            }
            set
            {
                this.Config.AppointmentLabel = value;
            }
        }

        // No config guard here either; it reads and writes the config's nullable flag directly.
        public bool? AppointmentLabelCustomizationEnabled
        {
            get
            {
                return this.Config.AppointmentLabelCustomizationEnabled;
            }
            set
            {
                this.Config.AppointmentLabelCustomizationEnabled = value;
            }
        }

        // Null when no config is loaded; writes are dropped in that case.
        public bool? AppointmentLabelForceDegreeToSuffix
        {
            get
            {
                bool? value = null;

                if (this.Config != null)
                {
                    value = this.Config.AppointmentLabelForceDegreeToSuffix;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.AppointmentLabelForceDegreeToSuffix = value;
                }
            }
        }
        public bool? AppointmentLabelForenameFirst
        {
            get
            {
                bool? value = null;

                if (this.Config != null)
                {
                    value = this.Config.AppointmentLabelForenameFirst;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.AppointmentLabelForenameFirst = value;
                }
            }
        }

        // A nullable day count passed through unchanged. Null means either no stored value or no
        // config.
        public int? AutoGenerateReminderSmsDaysBefore
        {
            get
            {
                int? value = null;

                if (this.Config != null)
                {
                    value = this.Config.AutoGenerateReminderSmsDaysBefore;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.AutoGenerateReminderSmsDaysBefore = value;
                }
            }
        }

        // Marked bindable so the view can bind to the avatars model assigned from outside.
        [Bindable(true)]
        public AvatarsModel AvatarsModel { get; set; }

        public CalendarBehaviourModel CalendarBehaviourModel { get; set; }

        // Each read builds a new pipeline, so every subscriber gets its own `PropertyChanged`
        // subscription and throttle.
        public IObservable<CalendarControlCommand> CalendarControlCommand
        {
            get
            {
                // Only these property names count as needing a calendar repaint. Any other
                // `PropertyChanged` name is ignored here.
                Func<EventPattern<PropertyChangedEventArgs>, bool> filter = x =>
                {
                    bool value = false;

                    switch (x.EventArgs.PropertyName)
                    {
                        case "DisplayRangeEx":
                        case "PinnedCalendars":
                        case "WorkingTimeOnly":
                        case "IsEsPanelOpen":
                        case "StyleTextSize":
                        case "AnimationMode":
                        case "SelCalens":
                        case "CalendarControlOrientation":
                        case "GroupByCalen":
                        case "CellsPerHour":
                        case "HoursPerView":
                        case "ViewTopTime":
                        case "ViewHourMax":
                        case "ViewHourMin":
                        case "Overlap":
                        case "HighLightingEnabled":
                            value = true;
                            break;
                        default:
                            break;
                    }

                    return value;
                };

                IObservable<EventPattern<PropertyChangedEventArgs>> calenImageNeedsRepaint =
                Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(filter)
                .Do(x =>
                {
                    // When `ssIntf` tracing is enabled, logs each accepted change before
                    // throttling as [name]|tag|ISO timestamp|property.
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|{1}|{2}|{3}", this.ssIntf.DisplayName, "Observable.calendarRepaintNeededObservable.ThrottleBefore", DateTime.Now.ToString("o"), x.EventArgs.PropertyName));
                })
                .Throttle(TimeSpan.FromMilliseconds(30))
                .Do(x =>
                {
                    // Throttle emits only the last change after 30 ms of quiet, on Rx's default
                    // scheduler. For example, `CellsPerHour` and `HoursPerView` set 10 ms apart
                    // produce one command 30 ms after the second change. This trace shows which
                    // name survived.
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|{1}|{2}|{3}", this.ssIntf.DisplayName, "Observable.calendarRepaintNeededObservable.ThrottleAfter", DateTime.Now.ToString("o"), x.EventArgs.PropertyName));
                });

                // A repaint command carries only this model as its source, with every other
                // argument null and the extension set to None.
                IObservable<CalendarControlCommand> calenImageNeedsRepaintCommand =
                    calenImageNeedsRepaint.Select(dummy => new CalendarControlCommand(this, null, null, null, null, CalendarControlCommandExtension.None));

                // Merges explicit commands from the subject, date refreshes, repaint commands and
                // reinit signals. The final filter is checked per item and drops everything while
                // no config is loaded or the login's `AisUserId` is -1.
                var result = calendarControlCommandSubject
                     .Merge(RefreshCalenControlDates)
                     .Merge(calenImageNeedsRepaintCommand)
                     .Merge(calendarControlReinitNeeded)
                     .Where(dummy => this.Config != null && this.dataManager.LoginInfo.AisUserId != -1);
                return result;
            }
        }

        // Vertical is the default. Only an explicit stored false switches to Horizontal; a null
        // stored value or a missing config both read as Vertical.
        public OrientationSwitchItemType CalendarControlOrientation
        {
            get
            {
                OrientationSwitchItemType value = OrientationSwitchItemType.Vertical;

                if (this.Config != null)
                {
                    if (this.Config.ViewDaysVertical != null)
                    {
                        if (this.Config.ViewDaysVertical.Value != true)
                        {
                            value = OrientationSwitchItemType.Horizontal;
                        }
                    }
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    // An unlisted enum value throws before anything is written, so the config and
                    // the notification stay untouched.
                    switch (value)
                    {
                        case OrientationSwitchItemType.Horizontal:
                            this.Config.ViewDaysVertical = false;
                            break;
                        case OrientationSwitchItemType.Vertical:
                            this.Config.ViewDaysVertical = true;
                            break;
                        default:
                            throw new ArgumentException("default case", "orientationSwitchItemtype");
                    }
                    // "CalendarControlOrientation" is in the repaint filter, so this notification
                    // triggers a throttled redraw.
                    this.OnPropertyChanged("CalendarControlOrientation", true);
                }
            }
        }

        public ICalendarsGroupsManagement CalendarsGroupsManagementDataManager
        {
            get
            {
                return this.dataManager;
            }
        }

        // Reads false with no config; writes and notifies only when a config exists.
        public bool CalendarsGroupsSortByName
        {
            get
            {
                bool value = false;

                if (this.Config != null)
                {
                    value = this.Config.CalendarsGroupsSortByName;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.CalendarsGroupsSortByName = value;
                    this.OnPropertyChanged("CalendarsGroupsSortByName", true);
                }
            }
        }

        public ICalendarsManagement CalendarsManagementDataManager
        {
            get
            {
                return this.dataManager;
            }
        }

        // Write-only. The field changes only when the value actually differs.
        public double CalendarsPanelCntlHeight
        {
            set
            {
                if (this.calendarsPanelCntlHeight != value)
                {
                    this.calendarsPanelCntlHeight = value;

                    // The notification raised is "ActivePatientInfoHeight", so bindings on that
                    // property re-read it after the panel height changes.
                    this.OnPropertyChanged("ActivePatientInfoHeight", true);
                }
            }
        }

        // Small, FullName and Top are the fallbacks these three panel settings use when no config
        // is loaded. Setters notify under their own names.
        public CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType
        {
            get
            {
                CalendarsPanelTextSizeTypes value = CalendarsPanelTextSizeTypes.Small;

                if (this.Config != null)
                {
                    value = this.Config.CalendarsPanelTextSizeType;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.CalendarsPanelTextSizeType = value;
                    this.OnPropertyChanged("CalendarsPanelTextSizeType", true);
                }
            }
        }

        public CalendarsPanelDisplNameTypes CalendarsPanelDisplNameType
        {
            get
            {
                CalendarsPanelDisplNameTypes value = CalendarsPanelDisplNameTypes.FullName;

                if (this.Config != null)
                {
                    value = this.Config.CalendarsPanelDisplNameType;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.CalendarsPanelDisplNameType = value;
                    this.OnPropertyChanged("CalendarsPanelDisplNameType", true);
                }
            }
        }

        public CalendarsPanelSortTypes CalendarsPanelSortType
        {
            get
            {
                CalendarsPanelSortTypes value = CalendarsPanelSortTypes.Top;

                if (this.Config != null)
                {
                    value = this.Config.CalendarsPanelSortType;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.CalendarsPanelSortType = value;
                    this.OnPropertyChanged("CalendarsPanelSortType", true);
                }
            }
        }

        // Reads the panel model's item array directly, so both the panel model and its array must
        // already exist.
        public int CalendarsPanelItemModelsCount
        {
            get
            {
                return calPanelModel.CalendarsPanelItemModels.Length;
            }
        }

        // Takes the latest date among the visible date segments via `OrderBy` then `Last`. With no
        // segments it falls back to now plus 7 days, keeping the current time of day.
        public System.DateTime CalendarViewEndDate
        {
            get
            {
                DateTime value = DateTime.Now.AddDays(7);
                if (this.visibleDateSegmentDescriptions != null &&
                    this.visibleDateSegmentDescriptions.Count > 0)
                {
                    value = this.visibleDateSegmentDescriptions
                            .OrderBy(x => x.Date)
                            .Last()
                            .Date;
                }

                return value;
            }
        }

        // The earliest visible segment date, or `DateTime.Now` with no segments. Together with the
        // end date, the fallback range is now to now+7 days.
        public System.DateTime CalendarViewStartDate
        {
            get
            {
                DateTime value = DateTime.Now;
                if (this.visibleDateSegmentDescriptions != null &&
                    this.visibleDateSegmentDescriptions.Count > 0)
                {
                    value = this.visibleDateSegmentDescriptions
                            .OrderBy(x => x.Date)
                            .First()
                            .Date;
                }
                return value;
            }
        }

        // Queries the server on every read with a null argument; nothing is cached here.
        public CalendarWHTimeSegment[] CalendarWHTimeSegments
        {
            get
            {
                return this.DataManager.Server.GetCalendarWHTimeSegments(null);
            }
        }

        // The setter raises "ActivePatientInfoHeight" rather than "CalMatrixCount", so bindings on
        // that height re-read after the matrix count changes.
        public int? CalMatrixCount
        {
            get
            {
                int? value = null;

                if (this.Config != null)
                {
                    value = this.Config.CalMatrixCount;
                }
                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.CalMatrixCount = value;

                    this.OnPropertyChanged("ActivePatientInfoHeight", true);
                }
            }
        }

        public CalMatrixModel CalMatrixModel
        {
            get
            {
                return calMatrixModel;
            }
        }

        public CalendarsPanelModel CalPanelModel
        {
            get
            {
                return calPanelModel;
            }
        }

        // "CellsPerHour" is in the repaint filter, so setting it schedules a redraw command.
        public int? CellsPerHour
        {
            get
            {
                int? value = null;

                if (this.Config != null)
                {
                    value = this.Config.CellsPerHour;
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.CellsPerHour = value;
                    this.OnPropertyChanged("CellsPerHour", true);
                }
            }
        }

        // Passes the data manager's changed-segment stream through unchanged.
        public IObservable<DateSegmentRef[]> ChangedDateSegmentRefs
        {
            get
            {
                return this.DataManager.ChangedDateSegmentRefs;
            }
        }

        // Fetches the correlators on every read and parses each code string with `Guid.Parse`. One
        // malformed entry throws `FormatException` for the whole array.
        public Guid[] ClickDocCalendars
        {
            get
            {
                var calensids = dataManager.GetClickDocCorrelators();
                return calensids.Agenda_dent_admin_code.Select(Guid.Parse).ToArray();
            }
        }

        public bool Closed
        {
            get
            {
                return this.closed;
            }
        }
        // Always reads through the data manager, so a reloaded config is seen immediately by every
        // property in this class.
        public IConfig Config
        {
            get
            {
                return this.dataManager.Config;
            }
        }

        // A null stored flag or a missing config reads as false.
        public bool CreateICSFile
        {
            get
            {
                bool value = false;

                if (this.Config != null)
                {
                    if (this.Config.CreateICSFile != null)
                    {
                        value = this.Config.CreateICSFile.Value;
                    }
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.CreateICSFile = value;
                }
            }
        }

        // The cursor reference is held locally rather than in the config.
        public IDateTimeSegmentRef CurrentCursorRef
        {
            get
            {
                return this.currentCursorRef;
            }
            set
            {
                // The '+' and '-' trace lines bracket the setter, logging the old and new values.
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{"+CurrentCursorRef.set"}|{DateTime.Now.ToString("o")}|{currentCursorRef}|{value}");
                // Updates and notifies only when exactly one side is null, or both are set and
                // `EqualsDateTimeSegmentRef` reports them different. Assigning an equal reference
                // raises no event.
                if (value == null && this.currentCursorRef != null || value != null && this.currentCursorRef == null ||
                    value != null && this.currentCursorRef != null && !this.EqualsDateTimeSegmentRef(value, this.currentCursorRef))
                {
                    this.currentCursorRef = value;
                    this.OnPropertyChanged("CurrentCursorRef", true);
                }
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{"-CurrentCursorRef.set"}|{DateTime.Now.ToString("o")}|{value}");
            }
        }

        public ICursorLabelControlDataManager CursorLabelControlDataManager
        {
            get
            {
                return this.dataManager;
            }
        }

        public CursorLabelControlModel CursorLabelControlModel
        {
            get
            {
                return this.cursorLabelControlModel;
            }
        }

        public DataManager DataManager
        {
            get
            {
                return this.dataManager;
            }
        }

        // Defaults to expanded (true) when no config is loaded or the stored value is null.
        public bool DayNoteControlExpanded
        {
            get
            {
                bool value = true;

                if (this.Config != null)
                {
                    if (this.Config.DayNoteControlExpanded != null)
                    {
                        value = this.Config.DayNoteControlExpanded.Value;
                    }
                }
                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.DayNoteControlExpanded = value;
                    this.OnPropertyChanged("DayNoteControlExpanded", true);
                }
            }
        }

        public DayNoteModel DayNoteModel
        {
            get
            {
                return this.dayNoteModel;
            }
        }

        public IDayNoteModelDataManager DayNoteModelDataManager
        {
            get
            {
                return this.dataManager;
            }
        }

        // Maps the display range to a day count: Day 1, WorkWeek 5, Week 7, TwoWeeks 14, Month 31.
        // Any other range reads as null.
        public int? DaysPerView
        {
            get
            {
                int? value = null;

                switch (this.DisplayRangeEx)
                {
                    case DisplayRangeTypeEx.Day:
                        value = 1;
                        break;
                    case DisplayRangeTypeEx.WorkWeek:
                        value = 5;
                        break;
                    case DisplayRangeTypeEx.Week:
                        value = 7;
                        break;
                    case DisplayRangeTypeEx.TwoWeeks:
                        value = 14;
                        break;
                    case DisplayRangeTypeEx.Month:
                        value = 31;
                        break;
                }

                return value;
            }
            set
            {
                // Only 1, 5, 7, 14 and 31 change `DisplayRangeEx`. Any other count, such as 3,
                // leaves the range as it was.
                switch (value)
                {
                    case 1:
                        this.DisplayRangeEx = DisplayRangeTypeEx.Day;
                        break;
                    case 5:
                        this.DisplayRangeEx = DisplayRangeTypeEx.WorkWeek;
                        break;
                    case 7:
                        this.DisplayRangeEx = DisplayRangeTypeEx.Week;
                        break;
                    case 14:
                        this.DisplayRangeEx = DisplayRangeTypeEx.TwoWeeks;
                        break;
                    case 31:
                        this.DisplayRangeEx = DisplayRangeTypeEx.Month;
                        break;
                    default:
                        break;
                }
                // Both notifications fire even when the value matched no case and nothing changed.
                this.OnPropertyChanged("DaysPerView", true);
                this.OnPropertyChanged("WorkingDaysOnly", true);
            }
        }

        public bool? DeactivateLoggedUserCalendar
        {
            get
            {
                bool? value = null;

                if (this.Config != null)
                {
                    value = this.Config.DeactivateLoggedUserCalendar;
                }

                return value;
            }
            // Setting false closes the requested calendar, but only when it is the logged-in
            // user's own calendar by Id. Any null along that chain skips the close.
            set
            {
                if (this.Config != null)
                {
                    this.Config.DeactivateLoggedUserCalendar = value;
                    if (value != null && value.Value == false)
                    {
                        if (this.RequestedCalendar != null)
                        {
                            if (this.LoggedUserCalendar != null)
                            {
                                if (this.RequestedCalendar.Id == this.LoggedUserCalendar.Id)
                                {
                                    this.CloseRequestedCalendar();
                                }
                            }
                        }
                    }
                    // "SelCalens" and "PinnedCalendars" are both repaint triggers, so the calendar
                    // redraws after this setting changes.
                    this.OnPropertyChanged("SelCalens", true);
                    this.OnPropertyChanged("PinnedCalendars", true);
                }
            }
        }

        // Constant Collapsed, so anything bound to this never shows.
        public Visibility DebugButtonVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        // Stored as an int and cast to the enum without range checks. A missing value or missing
        // config reads as NONE.
        public EmailClientType DefaultEmailClientType
        {
            get
            {
                var value = EmailClientType.NONE;

                if (this.Config != null)
                {
                    if (this.Config.DefaultEmailClientType != null)
                    {
                        value = (EmailClientType)this.Config.DefaultEmailClientType.Value;
                    }
                }
                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.DefaultEmailClientType = (int)value;
                }
            }
        }

        // When either the stored template id or the stored template is missing, a fresh built-in
        // XML document is parsed on every read. Edits made to that returned document are not kept.
        // With no config loaded it reads null.
        public XmlDocument DefaultEmailTemplate
        {
            get
            {
                var value = (XmlDocument)null;

                if (this.Config != null)
                {
                    if (this.Config.DefaultEmailTemplateId == null ||
                        this.Config.DefaultEmailTemplate == null)
                    {
                        var doc = new XmlDocument();
                        // The id attribute here equals the fallback returned by
                        // `DefaultEmailTemplateId`, so the built-in template and its id match.
                        doc.LoadXml("<template id=\"2efe88ed-792a-4476-8448-48a9f4c19d1f\" name=\"Výchozí uživatelská\"><subject>" +
                            "Návštěva u lékaře ␂LÉKAŘ␃" +
                            " dne ␂DATUM␃ v ␂ČAS␃" +
                            ".</subject><body>" +
                            "Dobrý den, připomínáme Vám návštěvu u lékaře ␂LÉKAŘ␃" +
                            " dne ␂DATUM␃ v ␂ČAS␃" +
                            ". V případě potřeby nás kontaktujte na tel: 123 456 789.</body></template>");
                        value = doc;
                    }
                    else
                    {
                        value = this.Config.DefaultEmailTemplate;
                    }
                }

                return value;
            }
            // The setter writes to the config without a null guard.
            set
            {
                this.Config.DefaultEmailTemplate = value;
            }
        }

        // Never null: a missing config or missing stored id both resolve to the built-in
        // template's fixed id.
        public Guid DefaultEmailTemplateId
        {
            get
            {
                Guid? value = null;

                if (this.Config != null)
                {
                    if (this.Config.DefaultEmailTemplateId != null)
                    {
                        value = this.Config.DefaultEmailTemplateId.Value;
                    }
                }

                if (value == null)
                {
                    value = Guid.Parse("2efe88ed-792a-4476-8448-48a9f4c19d1f");
                }
                return value.Value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.DefaultEmailTemplateId = value;
                }
            }
        }

        // The fallback is chosen when `SendSmsAfterChDate` is null or no template is stored, not
        // based on the template id. With no config loaded it reads null.
        public XmlDocument DefaultSmsForChDateTemplate
        {
            get
            {
                var value = (XmlDocument)null;

                if (this.Config != null)
                {
                    if (this.Config.SendSmsAfterChDate == null ||
                        this.Config.DefaultSmsForChDateTemplate == null)
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml("<template id=\"8717f452-aab4-4d3a-ba2a-2ea67d1f3d04\" name=\"Výchozí uživatelská\">" +
                            "Dobrý den, termín Vaší návštěvy u lékaře ␂LÉKAŘ␃" +
                            " byl změněn na ␂DATUM␃" +
                            " v ␂ČAS␃" +
                            ". V případě potřeby nás kontaktujte na tel: 123 456 789.</template>");
                        value = doc;
                    }
                    else
                    {
                        value = this.Config.DefaultSmsForChDateTemplate;
                    }
                }

                return value;
            }
            set
            {
                this.Config.DefaultSmsForChDateTemplate = value;
            }
        }

        // Uses the same test as `DefaultSmsForChDateTemplate`, so the template and its id fall
        // back together to the built-in pair.
        public Guid? DefaultSmsForChDateTemplateId
        {
            get
            {
                Guid? value = null;

                if (this.Config != null)
                {
                    if (this.Config.SendSmsAfterChDate == null ||
                        this.Config.DefaultSmsForChDateTemplate == null)
                    {
                        value = Guid.Parse("8717f452-aab4-4d3a-ba2a-2ea67d1f3d04");
                    }
                    else
                    {
                        value = this.Config.DefaultSmsForChDateTemplateId;
                    }
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.DefaultSmsForChDateTemplateId = value;
                }
            }
        }

        // Falls back to a freshly parsed built-in template when `SendSmsAfterStorno` is null or no
        // template is stored.
        public XmlDocument DefaultSmsForStornoTemplate
        {
            get
            {
                var value = (XmlDocument)null;

                if (this.Config != null)
                {
                    if (this.Config.SendSmsAfterStorno == null ||
                        this.Config.DefaultSmsForStornoTemplate == null)
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml("<template id=\"8f9e7056-bec9-4446-89c3-590fbadc7436\" name=\"Výchozí uživatelská\">" +
                            "Dobrý den, termín Vaší návštěvy u lékaře ␂LÉKAŘ␃" +
                            " dne ␂DATUM␃" +
                            " v ␂ČAS␃" +
                            " byl zrušen. V případě potřeby nás kontaktujte na tel: 123 456 789.</template>");
                        value = doc;
                    }
                    else
                    {
                        value = this.Config.DefaultSmsForStornoTemplate;
                    }
                }

                return value;
            }
            set
            {
                this.Config.DefaultSmsForStornoTemplate = value;
            }
        }

        // Shares the template getter's condition, returning the built-in id whenever the built-in
        // template would be returned.
        public Guid? DefaultSmsForStornoTemplateId
        {
            get
            {
                Guid? value = null;

                if (this.Config != null)
                {
                    if (this.Config.SendSmsAfterStorno == null ||
                        this.Config.DefaultSmsForStornoTemplate == null)
                    {
                        value = Guid.Parse("8f9e7056-bec9-4446-89c3-590fbadc7436");
                    }
                    else
                    {
                        value = this.Config.DefaultSmsForStornoTemplateId;
                    }
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.DefaultSmsForStornoTemplateId = value;
                }
            }
        }

        // The fallback is keyed on `SendSmsAfterSave` being null or no stored template, and is
        // reparsed on each read.
        public XmlDocument DefaultSmsTemplate
        {
            get
            {
                var value = (XmlDocument)null;

                if (this.Config != null)
                {
                    if (this.Config.SendSmsAfterSave == null ||
                        this.Config.DefaultSmsTemplate == null)
                    {
                        var doc = new XmlDocument();
                        doc.LoadXml("<template id=\"22071eff-ea2a-4753-bcfc-a3912700fe3f\" name=\"Výchozí uživatelská\">" +
                            "Dobrý den, připomínáme Vám návštěvu u lékaře ␂LÉKAŘ␃" +
                            " dne ␂DATUM␃ v ␂ČAS␃" +
                            ". V případě potřeby nás kontaktujte na tel: 123 456 789.</template>");
                        value = doc;
                    }
                    else
                    {
                        value = this.Config.DefaultSmsTemplate;
                    }
                }

                return value;
            }
            set
            {
                this.Config.DefaultSmsTemplate = value;
            }
        }

        // Matches `DefaultSmsTemplate`'s condition, so the id and document stay paired. With no
        // config loaded it reads null.
        public Guid? DefaultSmsTemplateId
        {
            get
            {
                Guid? value = null;

                if (this.Config != null)
                {
                    if (this.Config.SendSmsAfterSave == null ||
                        this.Config.DefaultSmsTemplate == null)
                    {
                        value = Guid.Parse("22071eff-ea2a-4753-bcfc-a3912700fe3f");
                    }
                    else
                    {
                        value = this.Config.DefaultSmsTemplateId;
                    }
                }

                return value;
            }
            set
            {
                if (this.Config != null)
                {
                    this.Config.DefaultSmsTemplateId = value;
                }
            }
        }

        // The getter tolerates a missing config; the setter writes directly and expects one.
        public bool? DeleteNoteEnabled
        {
            get
            {
                bool? value = null;

                if (this.Config != null)
                {
                    value = this.Config.DeleteNoteEnabled;
                }

                return value;
            }
            set
            {
                this.Config.DeleteNoteEnabled = value;
            }
        }
    }
}
