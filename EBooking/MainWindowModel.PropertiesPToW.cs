/*
 * Exposes the main window's user settings as properties that read and write a shared Config
 * object, and works out which calendars are selected or shown on top. The inputs for that are
 * Config, ActiveCalendars, dataManager.Calendars, the embedded appointment form and the
 * online-services panel. Most setting getters fall back to false, null, Guid.Empty or an empty
 * array when Config or the stored value is missing, and setters write into Config. Some setters
 * then raise a change notification so bound views refresh. The calendar-selection properties are
 * recomputed on every read, so they reflect the state at the moment of access. Setters that change
 * selection also announce the properties that depend on it; for example, writing
 * SingleSelectedCalendar also announces SelCalens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.ComponentModel;
using System.Windows;
using CalendarCntl;
using CalendarCntl.Contract;
using CalendarCntlTypes;
using valvivex.lib;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using System.Resources;
using System.Globalization;
using Calendar = cz.valvivex.com.EBooking.Calendar;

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
                                   ICalendarsManagementModelParent,
                                   IActiveCalendarManager,
                                   IActivePatientAppSummaryParent,
                                   IWorkingHoursModelParent,
                                   EBooking.EServices.IEservicesModelParent,
                                   IDayNoteModelParent,
                                   IPatientNoteModelParent,
                                   IEbEmailBuilderParent,
                                   IWHExceptionsModelParent,
                                   WorkingHours.IWorkingHoursMainModelParent, 
                                   EBooking.EServices.IEservicesServerModelParent,
                                   ITimeSegmentWrapperParent,
                                   IActivePatientContactsModelParent,
                                   ISummaryMenuModelParent,
                                   IActivePatientToDoTasksModelParent,
                                   IActivePatientInfoModelParent,
                                   ICalendarsGroupsManagementModelParent
    {
        // Passes the preferred e-mail client type straight through to Config; reads give null and
        // writes are dropped while Config is null.
        public string PrefferedEmailClientType
        {
            get 
            {
                string clientType = null;
                if (Config != null)
                {
                    clientType = Config.PrefferedEmailClientType;
                }

                return clientType;
            }

            set
            {
                if (Config != null)
                {
                    Config.PrefferedEmailClientType = value;
                }
            }
        }

        // Hands out the refreshActivePatientTasks stream itself, so every subscriber shares one
        // source.
        public IObservable<object> RefreshActivePatientTasksObserver
        {
            get
            {
                return refreshActivePatientTasks;
            }
        }

        // Builds a new stream on every read, so the online-services stream is included only if
        // eservices is already set when a subscriber reads this property; a stream taken earlier
        // never carries those refreshes.
        public IObservable<CalendarControlCommand> RefreshCalenControlDates
        {
            get
            {
                IObservable<CalendarControlCommand> observable;
                if (eservices !=null)
                {
                    // Each date from the online-services stream is wrapped in a
                    // CalendarControlCommand with this model as its source, so both merged streams
                    // emit the same type.
                    observable = refreshCalenControlDates.Merge(
                      eservices.RefreshCalenControlDates.Select(d => {
                          return new CalendarControlCommand(this, d, null, null, null);
                      }));
                }
                else
                {
                    observable = refreshCalenControlDates;
                }

                // Do runs once per emitted command and writes a timestamped trace line only when
                // the ssIntf switch is enabled; the command itself passes on unchanged.
                return observable.Do(x => { Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|Observable.RefreshCalenControlDates|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o"))); });
            }
        }

        public Calendar RequestedCalendar 
        {
            get
            {
                return _requestedCalendar;
            }

            // The setter announces PinnedCalendars and SelCalens, not RequestedCalendar itself, so
            // views bound to those lists re-read them after the request changes.
            set
            {
                _requestedCalendar = value;
                OnPropertyChanged("PinnedCalendars", true);
                OnPropertyChanged("SelCalens", true);
            }
        }

        // Each visible date-segment description becomes its calendar ID plus its date with the
        // time of day cut off, so a segment at 9:30 on a day becomes that day at 00:00; duplicates
        // are kept.
        public DateSegmentRef[] RequestedCalSegments
        {
            get
            {
                // Returns an empty array rather than null when there are no descriptions, so
                // callers can enumerate the result directly.
                if (visibleDateSegmentDescriptions == null)
                {
                    return new DateSegmentRef[] { };
                }
                else
                {
                    return visibleDateSegmentDescriptions.Select(segDes =>
                    {
                        return new DateSegmentRef(segDes.CalendarId, segDes.Date.Date);
                    }).ToArray();
                }
            }
        }

        // Write-only switch read by the WindowX1, WindowX2, WindowY1 and WindowY2 setters; while
        // it is false those setters discard their values, though their getters still return what
        // Config holds.
        public bool SavingWindowPositionIsOn
        {
            set
            {
                savingWindowPositionIsOn = value;
            }
        }

        // A missing Config and an unset value both read as false; only a stored true yields true.
        public bool SearchInCtlCategory
        {
            get
            {
                bool res = false;
                if (Config != null)
                {
                    if (Config.SearchInCtlCategory.HasValue)
                    {
                        if (Config.SearchInCtlCategory.Value)
                        {
                            res = true;
                        }
                    }
                }

                return res;
            }
            set
            {
                if (Config != null)
                {
                    Config.SearchInCtlCategory = value;
                }
            }
        }

        /// <summary>
        /// Vybrané kalendáře(v sadě: Filter kalendářů + záložka Služby zákazníkům)
        /// </summary>
        public Calendar[] SelCalens
        {
            // While an appointment is edited in the embedded form and AppEditNoCalensFiltr is not
            // true, the result is only the calendar matching that appointment's CalendarFilter.
            // Otherwise, three sets of IDs are joined without duplicates and resolved against
            // dataManager.Calendars: pinned IDs that are also active, IDs affected by the open
            // online-services panel, and IDs from the embedded form. Example: pinned A and B,
            // active A and C, panel open with C and D, no form IDs gives A, C, D, minus any ID
            // with no loaded calendar.
            get
            {
                // A missing Config or unset flag counts as false, so the embedded-form filter
                // applies by default.
                bool noCalFilter = Config?.AppEditNoCalensFiltr ?? false;

                Calendar[] selects;
                if (IsAppointmentEditedInEmbededForm && !noCalFilter)
                {
                    // The cast relies on the current embedded model being an
                    // AppointmentEmbededModel whenever IsAppointmentEditedInEmbededForm is true.
                    AppointmentEmbededModel eAppointmends = (AppointmentEmbededModel)EmbededFormsModel.CurrentModel;
                    // Only calendars whose ID equals the filter are kept; if none matches, the
                    // result is an empty array.
                    selects = dataManager.Calendars.Where(cal => cal.Id == eAppointmends.CalendarFilter).ToArray();
                }
                else
                {
                    var activCals = ActiveCalendars;

                    // In radio mode, only the single selected calendar counts as pinned, or
                    // nothing when there is none; otherwise the stored PinnedCalendars list is
                    // used.
                    var pinned = (Config?.IsCalendarsPanelRadioMode == true) ? (SingleSelectedCalendar != null ? (new [] { SingleSelectedCalendar.Value }) : new Guid[] {}) : PinnedCalendars;
                    // Drops pinned IDs whose calendar is not in ActiveCalendars; the filter is
                    // lazy and runs when ToArray is reached below.
                    var preselectedPinned = pinned.Where(pinned1 => { return activCals.Any(cal => { return cal.Id == pinned1; }); });

                    IEnumerable<Guid> resultCals;

                    // Calendars touched by the online-services panel join only while the panel is
                    // open and eservices exists; these IDs, like the embedded-form ones, are not
                    // checked against ActiveCalendars.
                    if (IsEsPanelOpen && eservices != null)
                    {
                        resultCals = eservices.AffectedEbookingCalendars;
                    }
                    else
                    {
                        resultCals = new Guid[] { };
                    }

                    // Union keeps first-seen order, so pinned calendars come first, then panel
                    // calendars, then embedded-form ones; SelectMany then looks each ID up in
                    // dataManager.Calendars, and IDs without a loaded calendar vanish silently.
                    selects = preselectedPinned.Union(resultCals).Distinct().Union(SelCalensFromEmbededForm).SelectMany(resultCalId =>
                        dataManager.Calendars.Where(activCalen => { return activCalen.Id == resultCalId; }))
                        .ToArray();

                }

                return selects;
            }
        }

        public IAppointment SelectedAppointment
        {
            get
            {
                return selectedAppointment;
            }

            // Every assignment raises the notification, even when the same appointment is assigned
            // again.
            set
            {
                selectedAppointment = value;
                OnPropertyChanged("SelectedAppointment", true);
            }
        }

        public IEnumerable<ITimeSegment> SelectedTimeSegments
        {
            get
            {
                return selectedTimesegments;
            }

            // As with SelectedAppointment, every assignment raises the notification, whatever the
            // previous value.
            set
            {
                selectedTimesegments = value;
                OnPropertyChanged("SelectedTimeSegments", true);
            }
        }

        // Gives the UserID of the first selected segment, read as a TimeSegmentWrapper, or an
        // empty string when the selection is null or empty.
        public string SelectedWHTimeSegmentUser
        {
            get
            {
                string who = String.Empty;

                if (SelectedTimeSegments != null)
                {
                    // The Count check keeps the empty-string result for an empty selection, so
                    // FirstOrDefault is reached only when at least one segment exists.
                    if (SelectedTimeSegments.Count() > 0)
                    {
                        who = SelectedTimeSegments.Select(ts => (ts as TimeSegmentWrapper).UserID).FirstOrDefault();
                    }
                }

                return who;
            }
        }
        // Returns the selectorSwitchModel field as held.
        public SelectorSwitchModel SelectorSwitchModel
        {
            get 
            {
                return selectorSwitchModel;
            }
        }

        // A missing Config and an unset value both read as false.
        public bool SendEmailAfterChDate 
        {
            get
            {
                bool sendEmailAfterChDate = false;
                if (Config != null)
                {
                    if (Config.SendEmailAfterChDate.HasValue)
                    {
                        sendEmailAfterChDate = Config.SendEmailAfterChDate.Value;
                    }
                }

                return sendEmailAfterChDate;
            }

            set
            {
                if (Config != null)
                {
                    Config.SendEmailAfterChDate = value;
                }
            }
        }

        // Reads false without Config or stored value, like SendEmailAfterChDate.
        public bool SendEmailAfterSave
        {
            get
            {
                bool sendEmailAfterSave = false;
                if (Config != null)
                {
                    if (Config.SendEmailAfterSave.HasValue)
                    {
                        sendEmailAfterSave = Config.SendEmailAfterSave.Value;
                    }
                }

                return sendEmailAfterSave;
            }

            set
            {
                if (Config != null)
                {
                    Config.SendEmailAfterSave = value;
                }
            }
        }

        // Unlike the e-mail options, this nullable getter gives null only when Config is missing;
        // an unset stored value reads as false, and a stored value is returned as is. Writing null
        // is passed through, so it reads back as false.
        public bool? SendSmsAfterChDate
        {
            get
            {
                bool? sendSmsAfterChDate = null;
                if (Config != null)
                {
                    if (!Config.SendSmsAfterChDate.HasValue)
                    {
                        sendSmsAfterChDate = false;
                    }
                    else
                    {
                        sendSmsAfterChDate = Config.SendSmsAfterChDate;
                    }
                    
                }

                return sendSmsAfterChDate;
            }

            set
            {
                if (Config != null)
                {
                    Config.SendSmsAfterChDate = value;
                }
            }
        }

        // Same rule as SendSmsAfterChDate: null only without Config, false when unset.
        public bool? SendSmsAfterSave
        {
            get
            {
                bool? sendSmsAfterSave = null;
                if (Config != null)
                {
                    if (!Config.SendSmsAfterSave.HasValue)
                    {
                        sendSmsAfterSave = false;
                    }
                    else
                    {
                        sendSmsAfterSave = Config.SendSmsAfterSave;
                    }
                }

                return sendSmsAfterSave;
            }

            set
            {
                if (Config != null)
                {
                    Config.SendSmsAfterSave = value;
                }
            }
        }

        // Same rule as SendSmsAfterChDate, for the storno SMS option.
        public bool? SendSmsAfterStorno
        {
            get
            {
                bool? sendSmsAfterStorno = null;
                if (Config != null)
                {
                    if (!Config.SendSmsAfterStorno.HasValue)
                    {
                        sendSmsAfterStorno = false;
                    }
                    else
                    {
                        sendSmsAfterStorno = Config.SendSmsAfterStorno;
                    }
                }

                return sendSmsAfterStorno;
            }

            set
            {
                if (Config != null)
                {
                    Config.SendSmsAfterStorno = value;
                }
            }
        }

        // Server, WHDataManager, WorkingHoursDataManager and the e-mail builder's DataManager all
        // reach the same dataManager instance, under different interfaces.
        public IDataManagerServerAsync Server
        {
            get
            {
                return dataManager.Server;
            }
        }

        // Passes null straight through, so callers see all three states of the stored setting.
        public bool? ShowActivityByCategory
        {
            get
            {
                bool? result = null;
                if (Config != null)
                {
                    result = Config.ShowActivityByCategory;
                }

                return result;
            }
            set
            {
                if (Config != null)
                {
                    Config.ShowActivityByCategory = value;
                }
            }
        }

        // Collapses the stored value to true or false although the property type is nullable; only
        // a stored true reads as true.
        public bool? ShowForeignDataInUserCalendar
        {
            get
            {
                bool sfd = false;
                if (Config.ShowForeignDataInUserCalendar != null)
                {
                    if (Config.ShowForeignDataInUserCalendar.Value)
                    {
                        sfd = true;
                    }
                }

                return sfd;
            }
            set
            {
                Config.ShowForeignDataInUserCalendar = value;
            }
        }

        // An unset stored value reads as false; only a stored true yields true.
        public bool ShowPatientActivityCount
        {
            get
            {
                bool res = false;
                if (Config.ShowPatientActivityCount != null)
                {
                    if (Config.ShowPatientActivityCount.Value)
                    {
                        res = true;
                    }
                }

                return res;
            }

            set
            {
                Config.ShowPatientActivityCount = value;
            }
        }

        // Gives the one calendar used in radio mode. This is the stored TopSelectedCalendar if it
        // is among ActiveCalendars, otherwise the first active calendar, otherwise null. Example:
        // stored X, active A and B, X not active, gives A.
        public Guid? SingleSelectedCalendar
        {
            get
            {
                // Entry and exit trace lines bracket the calculation when ssIntf is enabled; the
                // exit line carries the result.
                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|+SingleSelectedCalendar.get|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                Guid? singleSelectedCalendar = null;
                Guid? topSelectedCalendar = null;
                if (Config != null)
                {
                    if (Config.TopSelectedCalendar.HasValue)
                    {
                        topSelectedCalendar = Config.TopSelectedCalendar;
                    }
                }
                
                Calendar [] activeCalendars = ActiveCalendars;
                if (topSelectedCalendar.HasValue)
                {
                    // A stored calendar that is no longer active is passed over here but stays in
                    // Config.
                    Calendar selectedCal = activeCalendars.FirstOrDefault(ac => ac.Id == topSelectedCalendar.Value);
                    if (selectedCal != null)
                    {
                        singleSelectedCalendar = selectedCal.Id;
                    }
                }

                if (!singleSelectedCalendar.HasValue)
                {
                    if (activeCalendars.Length > 0)
                    {
                        singleSelectedCalendar = activeCalendars[0].Id;
                    }
                }

                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|-SingleSelectedCalendar.get|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), singleSelectedCalendar));
                return singleSelectedCalendar;
            }

            set
            {
                // Null values and a missing Config leave the stored value alone and raise nothing.
                // A real value also announces SelCalens, because SelCalens reads this property in
                // radio mode.
                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|+SingleSelectedCalendar.set|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), value));
                if (Config != null)
                {
                    if (value.HasValue)
                    {
                        Config.TopSelectedCalendar = value;
                        OnPropertyChanged("SingleSelectedCalendar", true);
                        OnPropertyChanged("SelCalens", true);
                    }
                }
                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|-SingleSelectedCalendar.set|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), value));
            }
        }

        // An unset stored value reads as false.
        public bool SmsForChDateAutoGenerate
        {
            get
            {
                if (!Config.SmsForChDateAutoGenerate.HasValue)
                {
                    return false;
                }

                return Config.SmsForChDateAutoGenerate.Value;
            }
            set
            {
                Config.SmsForChDateAutoGenerate = value;
            }
        }

        // Returns an empty array, never null, when Config or the stored list is missing, so
        // callers can enumerate it directly.
        public string[] SmsForChDateSelectedActivities
        {
            get
            {
                string[] smsForChDateSelectedActivities = new string[] { };
                if (Config != null)
                {
                    if (Config.SmsForChDateSelectedActivities != null)
                    {
                        smsForChDateSelectedActivities = Config.SmsForChDateSelectedActivities;
                    }
                }

                return smsForChDateSelectedActivities;
            }

            set
            {
                if (Config != null)
                {
                    Config.SmsForChDateSelectedActivities = value;
                }
            }
        }

        // An unset stored value reads as false.
        public bool SmsForChDateTemplateAlwaysSelect
        {
            get
            {
                if (!Config.SmsForChDateTemplateAlwaysSelect.HasValue)
                {
                    return false;
                }

                return Config.SmsForChDateTemplateAlwaysSelect.Value;
            }
            set
            {
                Config.SmsForChDateTemplateAlwaysSelect = value;
            }
        }

        // An unset stored value reads as false.
        public bool SmsForStornoAutoGenerate
        {
            get
            {
                if (!Config.SmsForStornoAutoGenerate.HasValue)
                {
                    return false;
                }

                return Config.SmsForStornoAutoGenerate.Value;
            }
            set
            {
                Config.SmsForStornoAutoGenerate = value;
            }
        }

        // Returns an empty array, never null, when Config or the stored list is missing.
        public string[] SmsForStornoSelectedActivities
        {
            get
            {
                string[] smsForStornoSelectedActivities = new string[] { };
                if (Config != null)
                {
                    if (Config.SmsForStornoSelectedActivities != null)
                    {
                        smsForStornoSelectedActivities = Config.SmsForStornoSelectedActivities;
                    }
                }

                return smsForStornoSelectedActivities;
            }

            set
            {
                if (Config != null)
                {
                    Config.SmsForStornoSelectedActivities = value;
                }
            }
        }

        // An unset stored value reads as false.
        public bool SmsForStornoTemplateAlwaysSelect
        {
            get
            {
                if (!Config.SmsForStornoTemplateAlwaysSelect.HasValue)
                {
                    return false;
                }

                return Config.SmsForStornoTemplateAlwaysSelect.Value;
            }
            set
            {
                Config.SmsForStornoTemplateAlwaysSelect = value;
            }
        }

        // Returns an empty array, never null, when Config or the stored list is missing.
        public string[] SmsSelectedActivities
        {
            get
            {
                string[] smsSelectedActivities = new string[] { };
                if (Config != null)
                {
                    if (Config.SmsSelectedActivities != null)
                    {
                        smsSelectedActivities = Config.SmsSelectedActivities;
                    }
                }

                return smsSelectedActivities;
            }

            set
            {
                if (Config != null)
                {
                    Config.SmsSelectedActivities = value;
                }
            }
        }

        // An unset stored value reads as false.
        public bool SmsTemplateAlwaysSelect
        {
            get
            {
                if (!Config.SmsTemplateAlwaysSelect.HasValue)
                {
                    return false;
                }

                return Config.SmsTemplateAlwaysSelect.Value;
            }
            set
            {
                Config.SmsTemplateAlwaysSelect = value;
            }
        }

        // The notification is raised only when the value was stored, that is, when Config exists.
        public int? StyleTextSize
        {
            get
            {
                int? t = null;
                if (Config != null)
                {
                    t = Config.StyleTextSize;
                }

                return t;
            }

            set
            {
                if (Config != null)
                {
                    Config.StyleTextSize = value;
                    OnPropertyChanged("StyleTextSize", true);
                }
            }
        }

        // Assigned only from inside the class.
        public SummaryMenuModel SummaryMenuModel
        {
            get;
            private set;
        }


        public IObservable<object> ToDoTaskClickedObservable
        {
            get
            {
                return toDoTaskClickedObservable;
            }
        }

        // Takes the first hit from an ordered chain of fallbacks. In order: the calendar of the
        // appointment in the embedded form, the stored TopSelectedCalendar, the current user's own
        // calendar, the first pinned calendar, the first active calendar, and then any calendar at
        // all. The result is null only when dataManager.Calendars is empty. Unlike
        // SingleSelectedCalendar, the stored value is looked up among all calendars, not only
        // active ones.
        public Calendar TopSelectedCalendar
        {
            get
            {
                Calendar topSelectedCal = null;
                Calendar[] calendars = dataManager.Calendars;
                if (EmbededFormsModel != null)
                {
                    if (EmbededFormsModel.IsAppointmentEditedInEmbededForm)
                    {
                        // While an appointment is edited in the embedded form, its calendar wins
                        // over every stored setting; the cast relies on the current model being an
                        // AppointmentEmbededModel.
                        AppointmentEmbededModel amodel = (AppointmentEmbededModel)EmbededFormsModel.CurrentModel;
                        topSelectedCal = calendars.Where(cal => cal.Id == amodel.CalendarFilter).FirstOrDefault();
                    }
                }

                if (topSelectedCal != null)
                {
                    return topSelectedCal;
                }

                if (Config != null)
                {
                    if (Config.TopSelectedCalendar.HasValue)
                    {
                        topSelectedCal = calendars.Where(c => c.Id == Config.TopSelectedCalendar.Value).FirstOrDefault();
                    }
                }

                if (topSelectedCal != null)
                {
                    return topSelectedCal;
                }

                // try to select calendar of current user
                var tmpLoginInfo = loginInfo;
                // The owner match runs only when AisUserId is not -1; a calendar then qualifies
                // when ExtractUIdFromComplexUId of its OwnerAisId equals that ID, and the first
                // such calendar is taken.
                if (tmpLoginInfo.AisUserId != -1)
                {
                    topSelectedCal = calendars.Where(c => DataToolbox.ExtractUIdFromComplexUId(c.OwnerAisId) == tmpLoginInfo.AisUserId).FirstOrDefault();
                }

                if (topSelectedCal != null)
                {
                    return topSelectedCal;
                }


                // Only the first pinned ID is tried; if it has no loaded calendar, the chain moves
                // on to the active calendars.
                if (PinnedCalendars.Length > 0)
                {
                    Guid calID1 = PinnedCalendars.First();
                    topSelectedCal = calendars.Where(c => c.Id == calID1).FirstOrDefault();
                }

                if (topSelectedCal != null)
                {
                    return topSelectedCal;
                }

                topSelectedCal = ActiveCalendars.FirstOrDefault();

                if (topSelectedCal != null)
                {
                    return topSelectedCal;
                }

                return calendars.FirstOrDefault();
            }
            set
            {
                // A null value leaves Config unchanged, yet the notification below is still
                // raised.
                if (value != null)
                {
                    if (Config != null)
                    {
                        Config.TopSelectedCalendar = value.Id;
                    }
                }

                OnPropertyChanged("TopSelectedCalendar", true);
            }
        }

        public string[] UserSelectedFreeTimeBlocks
        {
            get
            {
                // Gives the labels of the free-time blocks that dataManager reports as selected,
                // in its order.
                return dataManager.GetUserSelectedFreeTimeBlocks().Select(item => { return item.Label; }).ToArray();
            }

            // Maps each label to the ID of the first available block with that label and replaces
            // the stored list with the resulting IDs. Labels with no matching block are dropped:
            // with only block "a" available, setting "a" and "x" stores just a's ID.
            set
            {
                List<Guid> selectedIds = new List<Guid>();
                if (Config != null)
                {
                    FreeTimeBlock[] available = dataManager.GetAllFreeTimeBlocks();
                    foreach (string item in value)
                    {
                        FreeTimeBlock selectedFtb= available.Where(x => x.Label == item).FirstOrDefault();
                        if (selectedFtb != null)
                            selectedIds.Add(selectedFtb.ID);
                    }
                }
                Config.SelectedFreeTimeBlocks = selectedIds.ToArray();
            }
        }

        public int? ViewHourMax
        {
            get
            {
                int? h = null;
                if (Config != null)
                {
                    h = Config.ViewHourMax;
                }

                return h;
            }

            set
            {
                if (Config != null)
                {
                    Config.ViewHourMax = value;
                    OnPropertyChanged("ViewHourMax", true);
                }
            }
        }

        public int? ViewHourMin
        {
            get
            {
                int? h = null;
                if (Config != null)
                {
                    h = Config.ViewHourMin;
                }

                return h;
            }

            set
            {
                if (Config != null)
                {
                    Config.ViewHourMin = value;
                    OnPropertyChanged("ViewHourMin", true);
                }
            }
        }

        public TimeSpan? ViewTopTime
        {
            get
            {
                TimeSpan? h = null;
                if (Config != null)
                {
                    h = Config.ViewTopTime;
                }

                return h;
            }

            set
            {
                if (Config != null)
                {
                    Config.ViewTopTime = value;
                    OnPropertyChanged("ViewTopTime", true);
                }
            }
        }

        // Plain storage with no notification, so assigning a new array does not by itself raise
        // PropertyChanged.
        public AppointmentCli[] VisibleAppointments
        {
            get; 
            set;
        }

        // Plain storage with no notification, like VisibleAppointments.
        public IEnumerable<TimeSegmentWrapper> VisibleTimeSegments
        {
            get; set;
        }
        

        public WorkingHours.IWHMainModelDataManager WHDataManager
        {
            get
            {
                return dataManager;
            }
        }

        // When ssIntf is enabled, reads and writes are bracketed by trace lines with timestamps;
        // the handle is only stored and returned.
        public IntPtr WindowHandle
        {
            get
            {
                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|+WindowHandle.get|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                IntPtr f = windowHandle;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|-WindowHandle.get|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), windowHandle));
                return f;
            }

                set
            {
                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|+WindowHandle.set|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), value));
                windowHandle = value;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format(CultureInfo.InvariantCulture, "[{0}]|-WindowHandle.set|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            }
        
        }

        // Reads always return what Config holds; writes are kept only while Config exists and
        // SavingWindowPositionIsOn is true, and are otherwise discarded.
        public double? WindowX1
        {
            get
            {
                double? l = null;
                if (Config != null)
                {
                    l = Config.WindowX1;
                }

                return l;
            }

            set
            {
                if (Config != null)
                {
                    if (savingWindowPositionIsOn)
                    {
                        Config.WindowX1= value;
                    }
                }
            }
        }

        // Same gating as WindowX1: writes are kept only while saving the window position is on.
        public double? WindowX2
        {
            get
            {
                double? l = null;
                if (Config != null)
                {
                    l = Config.WindowX2;
                }

                return l;
            }

            set
            {
                if (Config != null)
                {
                    if (savingWindowPositionIsOn)
                    {
                        Config.WindowX2= value;
                    }   
                }
            }
        }
        // Same gating as WindowX1: writes are kept only while saving the window position is on.
        public double? WindowY1
        {
            get
            {
                double? l = null;
                if (Config != null)
                {
                    l = Config.WindowY1;
                }

                return l;
            }

            set
            {
                if (Config != null)
                {
                    if (savingWindowPositionIsOn)
                    {
                        Config.WindowY1= value;
                    }
                }
            }
        }

        // Same gating as WindowX1: writes are kept only while saving the window position is on.
        public double? WindowY2
        {
            get
            {
                double? l = null;
                if (Config != null)
                {
                    l = Config.WindowY2;
                }

                return l;
            }

            set
            {
                if (Config != null)
                {
                    if (savingWindowPositionIsOn)
                    {
                        Config.WindowY2=value;
                    }
                }
            }
        }

        // Derived on every read from DisplayRangeEx; there is no setter, so it changes only with
        // the display range.
        public bool WorkingDaysOnly
        {
            get
            {
                return isDisplayRangeTypeExWorkingDaysOnly(DisplayRangeEx);
            }
        }

        public IWorkingHoursDataManager WorkingHoursDataManager
        {
            get
            {
                return dataManager;
            }
        }

        // Passes null straight through, both on read without Config and for an unset stored value.
        public bool? WorkingTimeOnly
        {
            get
            {
                bool? work = null;
                if (Config != null)
                {
                    work = Config.WorkingTimeOnly;
                }

                return work;
            }

            set
            {
                if (Config != null)
                {
                    Config.WorkingTimeOnly = value;
                }
            }
        }



        // An explicit interface member, so it is reachable only through ICalendarControlSnapshot;
        // a missing Config or unset value reads as false.
        bool ICalendarControlSnapshot.EventIcons
        {
            get
            {
                bool one_line = false;
                if (Config != null)
                {
                    if (Config.EventIcons != null)
                    {
                        one_line = Config.EventIcons.Value;
                    }
                }

                return one_line;
            }
        }

        eMessage.IEMessageManagerParent IEbEmailBuilderParent.DataManager
        {
            get
            {
                return dataManager;
            }
        }

        // Reads give Guid.Empty when no default template is stored; writing Guid.Empty stores it
        // as a value, which reads back the same way.
        Guid IImplementationFormModelParent.DefaultSmsForChDateTemplateId
        {
            get
            {
                Guid templateId = Guid.Empty;
                if (Config != null)
                {
                    if (Config.DefaultSmsForChDateTemplateId != null)
                    {
                        templateId = Config.DefaultSmsForChDateTemplateId.Value;
                    }
                }

                return templateId;
            }
            set
            {
                Config.DefaultSmsForChDateTemplateId = value;
            }
        }

        // Same rule as the change-of-date template: Guid.Empty on read when nothing is stored.
        Guid IImplementationFormModelParent.DefaultSmsForStornoTemplateId
        {
            get
            {
                Guid templateId = Guid.Empty;
                if (Config != null)
                {
                    if (Config.DefaultSmsForStornoTemplateId != null)
                    {
                        templateId = Config.DefaultSmsForStornoTemplateId.Value;
                    }
                }

                return templateId;
            }
            set
            {
                Config.DefaultSmsForStornoTemplateId = value;
            }
        }

        // Same rule as the other template IDs: Guid.Empty on read when nothing is stored.
        Guid IImplementationFormModelParent.DefaultSmsTemplateId
        {
            get
            {
                Guid templateId = Guid.Empty;
                if (Config != null)
                {
                    if (Config.DefaultSmsTemplateId != null)
                    {
                        templateId = Config.DefaultSmsTemplateId.Value;
                    }
                }

                return templateId;
            }
            set
            {
                Config.DefaultSmsTemplateId = value;
            }
        }
    }
}
