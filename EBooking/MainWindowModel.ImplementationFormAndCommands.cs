/*
 * Supplies the main window model's keyboard shortcuts, view settings and new-appointment prefill,
 * reading and writing most of its state through the shared Config object. Nullable flags in Config
 * become plain booleans that default to false, and the day count and working-time flag in Config
 * become a single display range value. CalendarControlPreviewKeyDown turns key combinations into
 * cursor moves, grouping, orientation and range changes, or requests to open patient data. Cursor
 * moves go through CalendarControlMoveCursorDate, which pushes a command into
 * calendarControlCommandSubject for its subscribers. ActivePatientPlusButtonAction builds an
 * unsaved appointment from the cursor, the active patient and the active activity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;

using System.Windows.Input;
using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using IAppointment = CalendarCntl.Contract.IAppointment;
using System.ServiceModel;
using valvivex.lib.service;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using EbookingContract;
using Newtonsoft.Json;

namespace EBooking {
    /// <summary>
    /// Třída reprezentující hlavní model aplikace
    /// </summary>
    public partial class MainWindowModel :
        IDisposable,
        INotifyPropertyChanged,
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
        WorkingHours.IWorkingHoursMainModelParent,
        EServices.IEservicesModelParent,
        EServices.IEservicesServerModelParent,
        IDayNoteModelParent,
        IPatientNoteModelParent,
        IEbEmailBuilderParent,
       IWHExceptionsModelParent,
       ITimeSegmentWrapperParent,
        IActivePatientContactsModelParent,
        ISummaryMenuModelParent,
        IActivePatientToDoTasksModelParent,
        IActivePatientInfoModelParent,
        ICalendarsGroupsManagementModelParent
    {
        #region Předávání aktivace okna do modelů- public void Activate()

        // Forwards window activation to whichever models subscribed to ActivateNeeded; with no
        // subscribers the call does nothing.
        public void Activate() {
            if (ActivateNeeded != null) {
                ActivateNeeded();
            }
        }

        #endregion

        #region Implementace IImplemetnationFormModel

        // Config stores this flag as a nullable bool, so the getter maps both a missing Config and
        // an unset value to false. The setter stores the value, after which the getter returns it.
        // The SMS flags below follow the same pattern.
        bool IImplementationFormModelParent.SendSmsAfterChDate {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.SendSmsAfterChDate != null) {
                        result = (bool)this.Config.SendSmsAfterChDate;
                    }
                }
                return result;
            }
            set {
                this.Config.SendSmsAfterChDate = value;
            }
        }

        bool IImplementationFormModelParent.SendSmsAfterSave {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.SendSmsAfterSave != null) {
                        result = (bool)this.Config.SendSmsAfterSave;
                    }
                }
                return result;
            }
            set {
                this.Config.SendSmsAfterSave = value;
            }
        }

        bool IImplementationFormModelParent.SendSmsAfterStorno {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.SendSmsAfterStorno != null) {
                        result = (bool)this.Config.SendSmsAfterStorno;
                    }
                }
                return result;
            }
            set {
                this.Config.SendSmsAfterStorno = value;
            }
        }

        bool IImplementationFormModelParent.SmsInAutoMode {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.SmsInAutoMode != null) {
                        result = (bool)this.Config.SmsInAutoMode;
                    }
                }
                return result;
            }
            set {
                this.Config.SmsInAutoMode = value;
            }
        }

        bool IImplementationFormModelParent.SmsInAutoModeAfterChDate {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.SmsInAutoModeAfterChDate != null) {
                        result = (bool)this.Config.SmsInAutoModeAfterChDate;
                    }
                }
                return result;
            }
            set {
                this.Config.SmsInAutoModeAfterChDate = value;
            }
        }

        bool IImplementationFormModelParent.SmsInAutoModeAfterStorno {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.SmsInAutoModeAfterStorno != null) {
                        result = (bool)this.Config.SmsInAutoModeAfterStorno;
                    }
                }
                return result;
            }
            set {
                this.Config.SmsInAutoModeAfterStorno = value;
            }
        }

        // Unlike the flags above, this setter does nothing when Config is null, so a value set
        // before Config exists is dropped and the getter keeps returning false.
        bool IImplementationFormModelParent.SmsInAutoModeForReminder {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.SmsInAutoModeForReminder != null) {
                        result = (bool)this.Config.SmsInAutoModeForReminder;
                    }
                }
                return result;
            }
            set {
                if (this.Config != null) {
                    this.Config.SmsInAutoModeForReminder = value;
                }
            }
        }

        // Returns an empty array instead of null, so callers can enumerate the result without
        // checks. Otherwise it returns the array held by Config itself, and changes to its
        // elements are visible through Config.
        Guid[] IImplementationFormModelParent.SmsSelectedCalendarsForReminder {
            get {
                Guid[] result = new Guid[0];

                if (this.Config != null && this.Config.SmsSelectedCalendarsForReminder != null) {
                    result = this.Config.SmsSelectedCalendarsForReminder;
                }
                return result;
            }
            set {
                if (this.Config != null) {
                    this.Config.SmsSelectedCalendarsForReminder = value;
                }
            }
        }

        #endregion implementace IImplemetnationFormModel

        #region private DisplayRangeType DisplayRangeClosedEmbedForm {get;set}
        /// <summary>
        /// Pokud máme nutný posun v obsahu zasunutého okna, tak vyvoláme
        /// jeho reinicializaci tím, že mu změníme rozsah, který se bude 
        /// zobrazovat
        /// </summary>
        private DisplayRangeTypeEx displayRangeClosedEmbedForm {
            // Derives the view range from Config.DaysPerView and, for 7 days only, from
            // WorkingTimeOnly. For example DaysPerView 7 with WorkingTimeOnly true gives WorkWeek,
            // and with false or null gives Week. Any unlisted day count, such as 5, and a null
            // Config both fall back to Week.
            get {
                if (Config != null) {
                    if (Config.DaysPerView == 1) {
                        return DisplayRangeTypeEx.Day;
                    } else if (Config.DaysPerView == 7) {
                        if (Config.WorkingTimeOnly == true) {
                            return DisplayRangeTypeEx.WorkWeek;
                        } else {
                            return DisplayRangeTypeEx.Week;
                        }
                    } else if (Config.DaysPerView == 14) {
                        return DisplayRangeTypeEx.TwoWeeks;
                    } else if (Config.DaysPerView == 31) {
                        return DisplayRangeTypeEx.Month;
                    } else if (Config.DaysPerView == 999) {
                        return DisplayRangeTypeEx.Selection;
                    }
                }
                return DisplayRangeTypeEx.Week;
            }
            // Writes the reverse mapping, setting WorkingTimeOnly to true only for WorkWeek, so
            // reading after writing returns the same range. A value outside the listed cases, or a
            // null Config, leaves the settings unchanged.
            set {
                if (Config != null) {
                    if (value == DisplayRangeTypeEx.Day) {
                        Config.DaysPerView = 1;
                        Config.WorkingTimeOnly = false;

                    } else if (value == DisplayRangeTypeEx.Week) {
                        Config.DaysPerView = 7;
                        Config.WorkingTimeOnly = false;
                    } else if (value == DisplayRangeTypeEx.WorkWeek) {
                        Config.DaysPerView = 7;
                        Config.WorkingTimeOnly = true;
                    } else if (value == DisplayRangeTypeEx.TwoWeeks) {
                        Config.DaysPerView = 14;
                        Config.WorkingTimeOnly = false;
                    } else if (value == DisplayRangeTypeEx.Month) {
                        Config.DaysPerView = 31;
                        Config.WorkingTimeOnly = false;
                    } else if (value == DisplayRangeTypeEx.Selection) {
                        Config.DaysPerView = 999;
                        Config.WorkingTimeOnly = false;

                    }
                }
            }
        }
        #endregion private DisplayRangeType DisplayRangeClosedEmbedForm {get;set}

        #region private bool groupByCalen {get;set;}

        // Stored inverted in Config.ViewByDate: grouping by calendar means not viewing by date. A
        // null Config or unset ViewByDate reads as false, which is grouping by date. Setting true
        // writes ViewByDate = false.
        private bool groupByCalen {
            get {
                bool result = false;

                if (this.Config != null) {
                    if (this.Config.ViewByDate != null) {
                        result = !(bool)this.Config.ViewByDate;
                    }
                }
                return result;
            }
            set {
                if (this.Config != null) {
                    this.Config.ViewByDate = !value;
                }
            }
        }
        #endregion private bool groupByCalen {get;set;}

        #region private ILoginInfoClientSide loginInfo {get;set;}

        private ILoginInfoClientSide loginInfo {
            get {
                // Reads the login info from dataManager on every access; nothing is cached here.
                return this.dataManager.LoginInfo;
            }
        }
        #endregion private ILoginInfoClientSide loginInfo {get;set;}

        /// <summary>
        /// Vrací pole GUIDů kalendářů z embeded formy. Pokud je embeded forma closed, vrací prázdné pole
        /// </summary>
        private IEnumerable<Guid> SelCalensFromEmbededForm {
            // Yields calendar ids only while the embedded form shows the EsSummary view, and an
            // empty array in every other state. The Select is deferred, so the ids come from
            // CalendarsWithEsAppointments as it stands when the caller enumerates them.
            get {
                if (this.EmbededFormsModel != null && this.EmbededFormsModel.CurrentEmbededFormType == EmbededFormType.EsSummary) {
                    return this.EmbededFormsModel.CalendarsWithEsAppointments.Select(c => c.Id);
                }
                return new Guid[0];
            }
        }

        // Resolves the user behind the cursor, preferring the UserID of the current time segment.
        string UserIdUnderCursor {
            get {
                string result = null;
                TimeSegmentWHInfo info = FindCurrentTimeSegment();
                // With no time segment, the owner id of the cursor's calendar is split on
                // underscores and the second part is used. For example "A_42" yields "42". The
                // result stays null with no cursor, an unknown calendar, a blank owner id, or an
                // owner id without an underscore.
                if (info == null) {
                    if (CurrentCursorRef != null) {
                        Calendar cal = dataManager.Calendars.FirstOrDefault(c => c.Id.Equals(CurrentCursorRef.CalendarId));
                        if (cal != null && !string.IsNullOrWhiteSpace(cal.OwnerAisId)) {
                            string[] OwnerAisIdParts = cal.OwnerAisId.Split('_');
                            if (OwnerAisIdParts.Length > 1) {
                                result = OwnerAisIdParts[1];
                            }
                        }
                    }
                } else {
                    result = info.UserID;
                }
                return result;
            }
        }

        // Returns false when the calendar is not in the dictionary, when no user id can be
        // extracted from its owner id, or when that user is missing from userDic. Only a matched
        // user's IsDisabled flag can make it true.
        public static bool IsCalendarForDisabledUser(IDictionary<Guid, Calendar> calendarDictionary, IDictionary<int, User> userDic, Guid calendarId) {
            bool result = false;
            Calendar calendar;
            User user;
            if (calendarDictionary.TryGetValue(calendarId, out calendar)) {
                int? userId = DataToolbox.ExtractUIdFromComplexUId(calendar.OwnerAisId);
                if (userId != null && userDic.TryGetValue(userId.Value, out user)) {
                    result = user.IsDisabled;
                }
            }
            return result;
        }

        #region CalendarControlCommand
        /// <summary>
        /// This method posts CalendarControlCommand with updated cursor date
        /// </summary>
        public void CalendarControlMoveCursorDate(DateTime date) {
            // Builds a command that carries only the new cursor date, with every other argument
            // null and no extension. Publishing it through the subject leaves the actual cursor
            // move to the command's subscribers.
            CalendarControlCommand command = new CalendarControlCommand(
                this, null, null, date, null, CalendarControlCommandExtension.None);
            calendarControlCommandSubject.OnNext(command);
        }

        #endregion CalendarControlCommand

        #region public bool CalendarControlPreviewKeyDown(Key eKey, Key eSystemKey) {
        /// <summary>
        /// Funkce zpracovávající klávesovou zkratku
        /// </summary>
        public bool CalendarControlPreviewKeyDown(Key eKey, Key eSystemKey) {
            // Each trace line is written only when ssIntf.Enabled is set. The "+" and "-" prefixes
            // mark entry to and exit from this handler.
            if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|+CalendarControlPreviewKeyDown|{1}|key: {2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString()));

            // Potřebuji znát datum CurrentCursorRef (kde je uživatelův kurzor), od kterého se posouvá.
            DateTime currentCursorRefDateTime;
            // Every navigation shortcut shifts relative to the cursor date, so a cursor on 10
            // March moved by one week lands on 17 March.
            if (CurrentCursorRef != null) {
                currentCursorRefDateTime = CurrentCursorRef.Date; // kam ukazuje můj kurzor
            }
            else {
                currentCursorRefDateTime = DateTime.Now; // v nějakém pathologickém případě je kurzor na null, pak bereme aktualní stav 
            }

            // Stays false for keys not matched below, so unmatched keys are passed on to the
            // caller's normal handling.
            bool handled = false;
            // Modifiers are read from the live keyboard state, not from the event. Ctrl+Alt is
            // tested before Ctrl alone, and the Ctrl-only branch excludes Alt, so the two digit
            // shortcuts never overlap. Digit 0 is not listed, and Ctrl+Alt+0 falls through to the
            // later checks.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) { // Ctrl+Alt+0..9
                if ((eKey == Key.NumPad1) || (eKey == Key.NumPad2) || (eKey == Key.NumPad3) || (eKey == Key.NumPad4) || (eKey == Key.NumPad5) ||
                    (eKey == Key.NumPad6) || (eKey == Key.NumPad7) || (eKey == Key.NumPad8) || (eKey == Key.NumPad9) ||

                    (eKey == Key.D1) || (eKey == Key.D2) || (eKey == Key.D3) || (eKey == Key.D4) || (eKey == Key.D5) ||
                    (eKey == Key.D6) || (eKey == Key.D7) || (eKey == Key.D8) || (eKey == Key.D9)) {
                    int months = getKeyInt(eKey);
                    // Moves by whole months using DateTime.AddMonths, which clamps to the end of a
                    // shorter month. For example, 31 January plus one month gives 28 or 29
                    // February.
                    DateTime moveToDateTime = currentCursorRefDateTime.AddMonths(months);
                    if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|calendarControlMoveCursorDate Ctrl+Alt+NUM|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), months));
                    this.CalendarControlMoveCursorDate(moveToDateTime);
                    handled = true;
                    if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                    return handled;
                }
            }
            // With Ctrl alone, the digit counts weeks instead of months.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) { // Ctrl+0..9

                if ((eKey == Key.NumPad1) || (eKey == Key.NumPad2) || (eKey == Key.NumPad3) || (eKey == Key.NumPad4) || (eKey == Key.NumPad5) ||
                    (eKey == Key.NumPad6) || (eKey == Key.NumPad7) || (eKey == Key.NumPad8) || (eKey == Key.NumPad9) ||

                    (eKey == Key.D1) || (eKey == Key.D2) || (eKey == Key.D3) || (eKey == Key.D4) || (eKey == Key.D5) ||
                    (eKey == Key.D6) || (eKey == Key.D7) || (eKey == Key.D8) || (eKey == Key.D9)) {
                    int weeks = getKeyInt(eKey);
                    // The digit is multiplied by 7 days, so Ctrl+3 from 1 March moves to 22 March.
                    DateTime moveToDateTime = currentCursorRefDateTime.AddDays(weeks * 7);
                    if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|calendarControlMoveCursorDate klavesnice-posun_o_tyden|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), moveToDateTime));
                    this.CalendarControlMoveCursorDate(moveToDateTime);
                    handled = true;
                    if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                    return handled;

                }

            }
            // With Alt held, WPF reports the pressed key through the system key, so the Alt
            // shortcuts test eSystemKey and not eKey. Down and Up move seven days forward or back;
            // Right and Left move one day.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.Down) {
                DateTime moveToDateTime = currentCursorRefDateTime.AddDays(7);
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|calendarControlMoveCursorDate klavesnice-posun_o_mesic|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), moveToDateTime));
                this.CalendarControlMoveCursorDate(moveToDateTime);
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.Up) {
                DateTime moveToDateTime = currentCursorRefDateTime.AddDays(-7);
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|calendarControlMoveCursorDate klavesnice-posun_o_tyden|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), moveToDateTime));
                this.CalendarControlMoveCursorDate(moveToDateTime);
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.Right) {
                DateTime moveToDateTime = currentCursorRefDateTime.AddDays(1);
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|calendarControlMoveCursorDate klavesnice-posun_o_den|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), moveToDateTime));
                this.CalendarControlMoveCursorDate(moveToDateTime);
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.Left) {
                DateTime moveToDateTime = currentCursorRefDateTime.AddDays(-1);
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|calendarControlMoveCursorDate klavesnice-posun_o_den|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), moveToDateTime));
                this.CalendarControlMoveCursorDate(moveToDateTime);
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.D) {
                // With no calendars selected, grouping is left alone and the key is reported as
                // not handled, so it keeps its normal processing.
                if (SelCalens.Length == 0) {
                    if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                    return handled;
                }
                SetGroupByCalen(false); // true - řazení podle kalendáře, false - řazení podle data
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            // Alt+W is always reported as handled, even when no patient is active or patient notes
            // are off in Config and nothing happens. This branch writes no exit trace line.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.W) {
                if (this.ActivePatient != null) {
                    if (this.Config.PatientNote == true) {
                        this.EditPatientNote();
                    }
                }
                handled = true;
                return handled;
            }
            // Mirrors Alt+D but switches grouping to by calendar, again only when at least one
            // calendar is selected.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.C) {
                if (SelCalens.Length == 0) {
                    if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                    return handled;
                }
                SetGroupByCalen(true); // true - řazení podle kalendáře, false - řazení podle data
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            // Alt+H and Alt+V set the calendar orientation directly, with no precondition.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.H) {
                CalendarControlOrientation = OrientationSwitchItemType.Horizontal;
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && eSystemKey == Key.V) {
                CalendarControlOrientation = OrientationSwitchItemType.Vertical;
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            #region Klávesové zkratky
            // F9 without Ctrl requests the patient's records. It uses the first patient of the
            // selected appointment, and falls back to the active patient from the panel only when
            // no appointment is selected.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && eKey == Key.F9) {
                IAppointment cc = SelectedAppointment;
                // Every link in the chain is checked, so an appointment with a null, empty or
                // null-first patient list goes to the else branch.
                if (cc != null && cc.Patients != null && cc.Patients.Count > 0 && cc.Patients[0] != null) {
                    EnqueueG2OpenPatientDataRequest(cc.Patients[0].PatientAisId);
                }
                else {
                    // vybraná schůzka nemá pacienta, uživatel dostane hlášku
                    if (cc != null) {
                        // A selected appointment without a patient gets only this notification,
                        // and the active patient is deliberately not used as a substitute in that
                        // case.
                        OnPropertyChanged("DecursusForAppWithNoPatientRequest", true);
                    }
                    // Nemám výběr schůzky, ale můžu mít vybraného pacienta v ActivePatient, tedy na panelu.
                    if ((ActivePatient != null) && (cc == null)) {
                        EnqueueG2OpenPatientDataRequest(this.ActivePatient.PatientAisId);
                    }
                }
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            // Mirrors F9 but requests personal data instead. F10 is tested on eSystemKey because
            // WPF delivers F10 as a system key.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && eSystemKey == Key.F10) {
                IAppointment cc = SelectedAppointment;
                if (cc != null && cc.Patients != null && cc.Patients.Count > 0 && cc.Patients[0] != null) {
                    EnqueueG2OpenPatientPersonalDataRequest(cc.Patients[0].PatientAisId);
                }
                else {
                    // vybraná schůzka nemá pacienta, uživatel dostane hlášku
                    if (cc != null) {
                        OnPropertyChanged("PersonalDataForAppWithNoPatientRequest", true);
                    }
                    // Nemám výběr schůzky, ale můžu mít vybraného pacienta v ActivePatient, tedy na panelu.
                    if ((ActivePatient != null) && (cc == null)) {
                        EnqueueG2OpenPatientPersonalDataRequest(this.ActivePatient.PatientAisId);
                    }
                }
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            // Ctrl+F1 to Ctrl+F5 pick Day, WorkWeek, Week, TwoWeeks and Month in turn. Selection
            // has no shortcut. Going through DisplayRangeEx lets the property's own setter apply
            // the change.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && eKey == Key.F1) {
                this.DisplayRangeEx = DisplayRangeTypeEx.Day;
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && eKey == Key.F2) {
                this.DisplayRangeEx = DisplayRangeTypeEx.WorkWeek;
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && eKey == Key.F3) {
                this.DisplayRangeEx = DisplayRangeTypeEx.Week;
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && eKey == Key.F4) {
                this.DisplayRangeEx = DisplayRangeTypeEx.TwoWeeks;
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && eKey == Key.F5) {
                this.DisplayRangeEx = DisplayRangeTypeEx.Month;
                handled = true;
                if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
                return handled;
            }
            #endregion Klávesové zkratky
            // Reached only when no shortcut matched, so handled is still false here.
            if (ssIntf.Enabled) Trace.WriteLine(string.Format("[{0}]|-CalendarControlPreviewKeyDown|{1}|key: {2}|handled: {3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), handled.ToString()));
            return handled;

        }
        #endregion public bool CalendarControlPreviewKeyDown(Key eKey) {
        /// <summary>
        /// Metoda připravující novou schůzku pro aktivního pacienta a aktivní typ aktivity
        /// </summary>
        public cz.valvivex.com.EBooking.AppointmentCli ActivePatientPlusButtonAction() {
            // Returns null when the appointment form is already open, so only one new appointment
            // is prepared at a time. Callers must expect a null result.
            cz.valvivex.com.EBooking.AppointmentCli app = null;
            if (!this.EmbededFormsModel.IsFormOpened(EmbededFormType.AppointmentForm)) {
                app = new AppointmentCli(this.Config);
                app.Id = Guid.NewGuid();
                // Takes the calendar from the cursor, so CurrentCursorRef must be set before this
                // is called.
                app.CalendarId = CurrentCursorRef.CalendarId;
                Patient patient = this.ActivePatient;
                // When Config asks for full patient info, the active patient is replaced by the
                // record fetched by its id. If the fetch returns nothing, the active patient
                // object is used as it is.
                if (patient != null && this.Config.FullPatientInfo == true) {
                    Patient[] patients = this.dataManager.GetPatientInfoByFullIds(new string[] { patient.PatientAisId });
                    if (patients != null && patients.Length > 0) {
                        patient = patients[0];
                    }
                }
                if (patient != null) {
                    app.Patients.Add(patient);
                }
                // pokud je aktivní virtuální pacient, pak je přenášen jako popisek schůzky
                else if (this.ActivePatientAbstract != null &&
                        this.ActivePatientAbstract.PatientType == AbstractPatient.AbstractPatientType.Virtual) {
                    app.Label = this.ActivePatientAbstract.PatientVirtual.Name;
                }
                if (this.ActiveActivity != null) {
                    // EndTime holds the activity duration as minutes from zero. A duration of 30
                    // gives 00:30:00, and with no active activity the duration is zero and the
                    // activity text is empty.
                    app.EndTime = new TimeSpan(0, this.ActiveActivity.GetDuration(), 0);
                    app.Activity = this.ActiveActivityLabel;
                } else {
                    app.EndTime = new TimeSpan(0, 0, 0);
                    app.Activity = String.Empty;
                }
            }
            return app;
        }

        #region public void AddGlobalActivityToRuleDaysegment(Guid calendarid, Guid ruleid ....)
        /// <summary>
        /// přidá globální aktivitu do konkrétního dayselementu který je definovaný parametry calendarid, 
        /// ruleid, userid, datetime, begintime 
        /// </summary>
        public void AddGlobalActivityToRuleDaysegment(Guid calendarid, Guid ruleid,
                        string userid, DateTime dateTime, TimeSpan begintime,
                        GlobalActivityDef globalact) {
            // Hands every argument straight to dataManager, which identifies the day segment from
            // the calendar, rule, user, date and begin time.
            this.dataManager.AddGlobalActivityToRuleDaySegment(calendarid, ruleid, userid, dateTime, begintime, globalact);
        }

        #endregion public void AddGlobalActivityToRuleDaysegment(Guid calendarid, Guid ruleid ....)
    }
}
