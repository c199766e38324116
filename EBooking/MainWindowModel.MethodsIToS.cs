/*
 * Main-window view model logic for the appointment scheduler: it turns keyboard input, open
 * requests and user actions into calendar-control commands, configuration changes and calls on the
 * shared data manager. Most navigation is not done directly; it is pushed as
 * CalendarControlCommand or G2OpenRequest values into subjects that the calendar control observes,
 * so their effect depends on who subscribes. The calendar order kept in Config.LinkedCalendars,
 * the set of requested calendar segments and the appointment cache are the shared state: refresh
 * methods revoke cache entries before telling the control to reload. SMS, email and
 * appointment-request operations go through the data manager or the server proxy and report
 * initialization problems through MessageService when it is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using CalendarCntl;
using CalendarCntl.Contract;
using dorvodor;
using CxLibrary;
using EBooking.EmbededFormsModels;
using EBooking.EServices;
using EbookingContract;
using CalendarCntlTypes;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Diagnostics.Eventing;
using EBooking.WorkingHours;
using System.Resources;
using System.Xml;
using System.IO.Compression;
using System.Drawing;
using System.Windows.Controls;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;
using Patient = cz.valvivex.com.EBooking.Patient;
using Calendar = cz.valvivex.com.EBooking.Calendar;
using ToDoTask = EbookingContract.ToDoTask;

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
        IEservicesModelParent,
        IDayNoteModelParent,
        IPatientNoteModelParent,
        IEbEmailBuilderParent,
        IWHExceptionsModelParent,
        IWorkingHoursMainModelParent,
        IEservicesServerModelParent,
        ITimeSegmentWrapperParent,
        IActivePatientContactsModelParent,
        ISummaryMenuModelParent,
        IActivePatientToDoTasksModelParent,
        IActivePatientInfoModelParent,
        ICalendarsGroupsManagementModelParent
    {
        // Moves one calendar to the position of another within the saved calendar order and
        // notifies the views that depend on that order. Example with order [A,B,C,D]: moving A
        // onto C inserts A at index 3 ([A,B,C,A,D]) and then removes index 0, giving [B,C,A,D], so
        // A lands after C; moving D onto B inserts at index 1 ([A,D,B,C,D]) and removes index 4,
        // giving [A,D,B,C], so D lands before B.
        public void InsertCalendarAt(Guid calIdToInsert, Guid calIdOnIndex)
        {
            Guid[] defaultGuids = ActiveCalendarIds.ToArray();

            // The saved linked order wins; the currently active ids are used only when no order
            // has been saved yet, so the first reorder turns the active list into the saved order.
            List<Guid> selected = Config.LinkedCalendars.Length > 0 ?
                Config.LinkedCalendars.ToList() :
                defaultGuids.ToList();

            int indexFrom = selected.IndexOf(calIdToInsert);
            int indexTo = selected.IndexOf(calIdOnIndex);

            // calendar changed place with itself - stop
            if (indexTo == indexFrom)
            {
                return;
            }

            Guid selectedCalenId = selected.ElementAt(indexFrom);
            // When moving down, insertion comes first at indexTo + 1, which leaves indexFrom
            // unchanged for the removal; when moving up, the insertion shifts the original one
            // slot right, hence the removal at indexFrom + 1.
            if (indexFrom < indexTo)
            {
                selected.Insert(indexTo + 1, selectedCalenId);
                selected.RemoveAt(indexFrom);
            }
            else
            {
                selected.Insert(indexTo, selectedCalenId);
                selected.RemoveAt(indexFrom + 1);
            }

            // The whole array is replaced rather than edited in place, and the three notifications
            // after it make the active, pinned and selected calendar lists re-read the new order.
            Config.LinkedCalendars = selected.ToArray();
            OnPropertyChanged(nameof(ActiveCalendars), true);
            OnPropertyChanged(nameof(PinnedCalendars), true);
            OnPropertyChanged(nameof(SelCalens), true);
        }

        // True only for a calendar in ActiveCalendarIds that is not the requested calendar; the
        // requested calendar is reported as inactive even when its id is in the active set, and
        // null input or a null id set gives false.
        public Boolean IsCalendarActive(Calendar calen)
        {
            Boolean value = (ActiveCalendarIds != null && calen != null) &&
                (RequestedCalendar == null || calen.Id != RequestedCalendar.Id) &&
                ActiveCalendarIds.Contains(calen.Id);
            return value;
        }

        // Builds the calendar and user dictionaries from the data manager and hands them to the
        // overload that makes the actual decision.
        public Boolean IsCalendarForDisabledUser(Guid calendarId)
        {
            var calIdToCalendar = dataManager.CalendarDictionary;
            var userIdToUser = dataManager.GetAllUsersDictionary();

            return IsCalendarForDisabledUser(calIdToCalendar, userIdToUser, calendarId);
        }

        // An auth user matching the login's AisAuthUserId decides by its role compared
        // case-insensitively with "ADMIN"; with no matching auth user, the result is true only for
        // the AisType value compared here combined with auth user id "0".
        public Boolean IsCurrentUserInRoleV()
        {
            var authUser = dataManager.GetAuthUsers().Where(u => u.AuthUserId == LoginInfo.AisAuthUserId).FirstOrDefault();
            var result = false;
            if (authUser != null)
                result = (authUser.AuthRole.ToUpper() == "ADMIN");
            else
                result = ((AisType.ToUpper() == "PCDOKTOR") && (LoginInfo.AisAuthUserId == "0"));
            return result;
        }

        // False when no logged-user calendar is known; otherwise compares calendar ids, so a null
        // cal would throw when a logged-user calendar exists.
        public Boolean IsLoggedUserCalendar(Calendar cal)
        {
            Boolean value = false;
            if (LoggedUserCalendar != null) value = LoggedUserCalendar.Id == cal.Id;
            return value;
        }

        // Same id comparison as IsLoggedUserCalendar, but against the calendar requested for
        // display.
        public Boolean IsRequestedCalendar(Calendar cal)
        {
            Boolean value = false;
            if (RequestedCalendar != null) value = cal.Id == RequestedCalendar.Id;
            return value;
        }

        // Only sets the flag; nothing else is released here.
        public void MainWindowClosed()
        {
            closed = true;
        }

        // Preview key handler for the main window; returns true when the key was consumed so the
        // window stops further routing. Checks run in a fixed order and the first matching rule
        // returns, so moving a block changes which shortcut wins.
        public Boolean MainWindowPreviewKeyDown(Key eKey, Key eSystemKey)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+MainWindowPreviewKeyDown|{1}|key: {2}",
                ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString()));

            Boolean value = false;
            // Ctrl+Alt+R resets the window to 600 by 600 at the origin in normal state, but does
            // not return, so the same key still passes through the rules below and is reported
            // unhandled.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) &&
                eKey == Key.R)
            {
                var defualtWindowSize = new System.Windows.Size(600d, 600d);
                SetNewMainWindowSize(defualtWindowSize, 0, 0, WindowState.Normal);
            }
            // F4 toggles keyboard focus of the calendar panel, except while the embedded
            // appointment form is open, where the key is left unhandled for the form.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) &&
                eKey == Key.F4)
            {
                if (EmbededFormsModel.IsFormOpened(EmbededFormType.AppointmentForm))
                {
                    return value;
                }

                calPanelModel.IsFocused = !calPanelModel.IsFocused;

                value = true;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-MainWindowPreviewKeyDown|{1}|key: {2}|handled: {3}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), value.ToString()));
                return value;
            }
            // Escape only leaves the panel when it is focused; otherwise it falls through
            // unhandled.
            if (eKey == Key.Escape && calPanelModel.IsFocused)
            {
                calPanelModel.IsFocused = false;

                value = true;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-MainWindowPreviewKeyDown|{1}|key: {2}|handled: {3}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), value.ToString()));
                return value;
            }
            // Enter pins the focused calendar with the false flag, while Space below pins with
            // true, so the two keys differ only in that argument.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                eKey == Key.Return &&
                calPanelModel.IsFocused)
            {
                calPanelModel.PinFocusedCalendar(false);

                value = true;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-MainWindowPreviewKeyDown|{1}|key: {2}|handled: {3}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), value.ToString()));
                return value;
            }
            // Up and Down move the selection inside the focused panel; without focus they fall
            // through unhandled.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                (eKey == Key.Up || eKey == Key.Down))
            {
                if (calPanelModel.IsFocused)
                {
                    calPanelModel.SelectCalPanelItem(eKey == Key.Up);

                    value = true;
                    Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-MainWindowPreviewKeyDown|{1}|key: {2}|handled: {3}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), value.ToString()));
                    return value;
                }
            }

            // While the panel is focused, Space pins the focused calendar with the true flag and
            // returns before the type-ahead block below can treat it as a search character.
            if (calPanelModel.IsFocused)
            {
                if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                    !Keyboard.Modifiers.HasFlag(ModifierKeys.Windows) &&
                    eKey != Key.Up &&
                    eKey != Key.Down &&
                    eKey != Key.Left &&
                    eKey != Key.Right)
                {
                    if (eKey == Key.Space)
                    {
                        calPanelModel.PinFocusedCalendar(true);
                        value = true;
                    }
                }
                if (value)
                {
                    return value;
                }
            }

            // Type-ahead search: while the panel is focused, Backspace removes the last search
            // character and any key that maps to a non-space character is appended, so such keys
            // are consumed and never reach F2 or F3 below.
            if (calPanelModel.IsFocused)
            {
                if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                    !Keyboard.Modifiers.HasFlag(ModifierKeys.Windows) &&
                    eKey != Key.Up &&
                    eKey != Key.Down &&
                    eKey != Key.Left &&
                    eKey != Key.Right)
                {
                    if (eKey == Key.Back)
                    {
                        CalPanelModel.RemoveLastSearchChar();
                        value = true;
                    }
                    else
                    {
                        // Keys whose mapped character is a space and which are not the Space key
                        // itself fall through, which is how function keys can still reach the
                        // handlers below while the panel has focus.
                        char ch = CxLibrary.KeyToVirtualKey.GetCharFromKey(eKey);

                        if (eKey == Key.Space || ch != ' ')
                        {
                            CalPanelModel.AddSearchChar(ch);
                            value = true;
                        }
                    }
                }
                if (value) return value;
            }

            // F2 opens patient selection regardless of panel focus, provided it was not consumed
            // above.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                eKey == Key.F2)
            {
                ActivePatientModel.PopPatientSelection();

                value = true;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-MainWindowPreviewKeyDown|{1}|key: {2}|handled: {3}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), value.ToString()));
                return value;
            }
            // F3 opens activity selection only while the calendar control is visible; otherwise
            // the key stays unhandled.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                eKey == Key.F3 &&
                CalendarBehaviourModel.IsCalendarControlVisible)
            {
                ActiveActivityModel.PopActivitySelection();

                value = true;
                Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-MainWindowPreviewKeyDown|{1}|key: {2}|handled: {3}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), value.ToString()));
                return value;
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-MainWindowPreviewKeyDown|{1}|key: {2}|handled: {3}",
                ssIntf.DisplayName, DateTime.Now.ToString("o"), eKey.ToString(), value.ToString()));
            return value;
        }

        // Asks the calendar control to move its cursor to the given calendar and date by
        // publishing a command that carries only the cursor target.
        public void MoveCursorToDateSegmentRef(DateSegmentRef dsr)
        {
            CalendarControlCommand ccc = new CalendarControlCommand(
                this,
                null,
                new CalendarCntl.Contract.DateTimeSegmentRef(dsr.CalendarId, dsr.Date),
                null,
                null,
                CalendarControlCommandExtension.None
            );

            calendarControlCommandSubject.OnNext(ccc);
        }

        // Nothing happens without a cursor; the search starts at the cursor's date plus time, and
        // an active activity takes precedence over an active free-time block, with neither set
        // meaning no move.
        public void MoveToFreeActivityTime(Boolean forward)
        {
            if (CurrentCursorRef != null)
            {
                CalendarCntl.Contract.IDateTimeSegmentRef dtsr = CurrentCursorRef;
                DateTime currentDateTime = dtsr.Date.Date + dtsr.Time;
                if (ActiveActivityID != Guid.Empty)
                {
                    MoveToFreeActivityTime_Local(currentDateTime, forward);
                }
                else if (ActiveFreeTimeBlockID != Guid.Empty)
                {
                    MoveToFreeTimeBlock_Local(currentDateTime, forward);
                }
            }
        }

        // Handles an external open request: parses the optional date, appointment and calendar
        // ids, selects or clears the patient, publishes one G2OpenRequest and asks the window to
        // activate.
        public void Open(int g2CalenId, int pacId, String datetime, string appointmentId, string calendarId)
        {
            DateTime? openDatetime = null;

            // * 'datetime' format 'YYYYMMDDHHmm'
            if (!String.IsNullOrWhiteSpace(datetime))
            {
                // A 12-digit value parses with hour and minute; the shorter 8-digit form parses to
                // midnight of that day. Any other text leaves the date null rather than failing.
                if (DateTime.TryParseExact(datetime, "yyyyMMddHHmm",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime openDateTime) ||
                    DateTime.TryParseExact(datetime, "yyyyMMdd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out openDateTime))
                {
                    openDatetime = openDateTime;
                }
            }

            // Only when no date was given and the user had closed the window is a default
            // computed, and the flag is cleared so later open requests without a date leave the
            // view where it is.
            if (openDatetime == null && this.userRequestedCloseWindow)
            {
                this.userRequestedCloseWindow = false;
                DateTime currentDateTime = DateTime.Now;
                // Unless DontViewAppInCalendarCenter is true, the default is the current time
                // truncated to the minute; otherwise it is today at the configured top of the
                // view.
                if (this.DontViewAppInCalendarCenter == null || this.DontViewAppInCalendarCenter == false)
                {
                    openDatetime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, currentDateTime.Hour, currentDateTime.Minute, 0);
                }
                else
                {
                    // Top of the view falls back to 7:00, then to Config.ViewTopTime, then to the
                    // whole hour in Config.ViewHourMin; for example ViewHourMin 8 with no
                    // ViewTopTime gives 08:00.
                    TimeSpan top_time = new TimeSpan(7, 0, 0);

                    if (this.Config != null)
                    {
                        if (this.Config.ViewTopTime != null) top_time = this.Config.ViewTopTime.Value;
                        else if (this.Config.ViewHourMin != null) top_time = new TimeSpan(this.Config.ViewHourMin.Value, 0, 0);
                    }
                    openDatetime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, top_time.Hours, top_time.Minutes, top_time.Seconds);
                }
            }

            Guid? appId = null;
            // Invalid or empty ids become null instead of throwing, so a bad appointment or
            // calendar id just drops that part of the request.
            if (!String.IsNullOrWhiteSpace(appointmentId) && Guid.TryParse(appointmentId, out Guid openAppId))
            {
                appId = openAppId;
            }

            Guid? calenId = null;
            if (!String.IsNullOrWhiteSpace(calendarId) && Guid.TryParse(calendarId, out Guid openCalenId))
            {
                calenId = openCalenId;
            }

            // A non-positive patient id clears the active patient, so an open request without a
            // patient also deselects the previous one.
            if (pacId > 0)
            {
                SelectPacient(pacId);
            }
            else
            {
                ActivePatientAbstract = null;
            }

            // The request is published before activation, so subscribers see the new target before
            // the window comes to the front.
            openRequestSubject.OnNext(new G2OpenRequest(openDatetime, g2CalenId, appId, calenId));

            if (this.ActivateNeeded != null)
            {
                this.ActivateNeeded();
            }
        }

        // Opens the appointment form inside the main window and notifies DisplayRangeEx, since the
        // embedded form changes the range the calendar shows.
        public void OpenEmbededAppointmentForm(IAppointment app, IAppEmbededCalendarCntlWrapper calenCntlStub, AppointmentUICommand cmd, IVisualAppointmentStub visualAppointmentStub)
        {
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.AppointmentForm, app, calenCntlStub, cmd, visualAppointmentStub);
            OnPropertyChanged(nameof(DisplayRangeEx), true);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|after OpenEmbededForm|{1}|{2}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), isOpened));
        }

        public void OpenEmbededEsSummary()
        {
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.EsSummary);
        }

        public void OpenEmbededPatientSummary()
        {
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.PatientSummary);
        }

        public void OpenEmbededPresenceSummary()
        {
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.PresenceSummary);
        }

        // Emits the to-do click notification before opening the summary, so subscribers can react
        // even if the form was already open.
        public void OpenEmbededToDoTaskSummary()
        {
            toDoTaskClickedObservable.OnNext(new object());
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.ToDoTaskSummary);
        }

        public void OpenEmbededUnknownPatientSummary()
        {
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.UnknownPatientSummary);
        }

        public void OpenEmbededClickDocAppForApprovalSum()
        {
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.ClickDocAppForApprovalSum);
        }

        public void OpenEmbededAppointmentsSummary()
        {
            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.AppointmentsSummary);
        }

        // Moves the calendar cursor into the task's date range when the current cursor date is
        // outside it, then opens the to-do summary focused on that task. A missing start counts as
        // the earliest date and a missing end as the latest, so a task with neither never moves
        // the cursor.
        public void OpenToDoTasksSummaryAndFocusTask(ToDoTask task)
        {
            DateTime currentDate = CurrentCursorRef.Date;
            DateTime start = task.StartDate.HasValue ? task.StartDate.Value : DateTime.MinValue;
            DateTime end = task.EndDate.HasValue ? task.EndDate.Value : DateTime.MaxValue;

            if (currentDate < start || currentDate > end)
            {
                // The start date is preferred; the end date is used only when there is no start,
                // which the range check above guarantees to exist in that case.
                DateTime toMoveDate = task.StartDate != null ? task.StartDate.Value : task.EndDate.Value;
                CalendarControlMoveCursorDate(toMoveDate);
            }

            var isOpened = EmbededFormsModel.OpenEmbededForm(EmbededFormType.ToDoTaskSummary, task.Id);
        }

        // Wraps the server's Begin/End appointment-request call as an observable; Defer means the
        // call starts only on subscription and each subscription makes its own call. The operation
        // is sent as an invariant-culture string with the raw XML element of every receipt.
        public IObservable<System.Xml.XmlElement> PerformAppointmentRequestOperationObservable(EBooking.EServices.AppointmentRequestOperation appointmentRequestOperation)
        {
            var appointmentRequestOperationString = appointmentRequestOperation.Operation.ToString(CultureInfo.InvariantCulture);
            var appointments = appointmentRequestOperation.AppointmentReceipts.Select(a => a.Element).ToArray();
            var callback = from dummy in Observable.Defer(() => Observable.FromAsyncPattern<string, System.Xml.XmlElement[], object>(Server.BeginPerformAppointmentRequestOperation, Server.EndPerformAppointmentRequestOperation)(
                appointmentRequestOperationString, appointments))
                           select dummy as System.Xml.XmlElement;

            // Any failure is traced and turned into a single null element, so subscribers must
            // handle null instead of an error notification.
            return callback.Catch((Exception ex) => {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|PerformAppointmentRequestOperationObservable - EXCEPTION|{1}|{2}",
                    ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
                return Observable.Return<System.Xml.XmlElement>(null);
            });
        }

        // Pins or unpins by id depending on the selection flag; a null calendar is only traced.
        public void PinCalendar(Calendar calendar, Boolean selection)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+PinCalendar|{1}|{2}|{3}",
                        ssIntf.DisplayName, DateTime.Now.ToString("o"), calendar, selection));
            if (calendar != null)
            {
                if (selection)
                {
                    PinCalen(calendar.Id);
                }
                else
                {
                    UnPinCalen(calendar.Id);
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-PinCalendar|{1}|{2}|{3}",
                        ssIntf.DisplayName, DateTime.Now.ToString("o"), calendar, selection));
        }

        // Revokes cached appointments for every requested segment before publishing the refresh
        // command, so the control reloads from the data manager instead of reusing stale cache
        // entries.
        public void RefreshCalendar()
        {
            foreach (DateSegmentRef dsr in RequestedCalSegments)
            {
                dataManager.Cache.RevokeAppointmentsForDateSegmentRef(dsr);
            }
            refreshCalenControlDates.OnNext(new CalendarControlCommand(
                this, RequestedCalSegments, null, null, null, CalendarControlCommandExtension.None));
        }

        // Same as RefreshCalendar but first asks the data manager to clear the server-side cache
        // for the requested segments, so both caches are dropped before reloading.
        public void RefreshCalendarWithServer()
        {
            dataManager.ClearCachedAppsOnServer(RequestedCalSegments);

            foreach (DateSegmentRef dsr in RequestedCalSegments)
            {
                dataManager.Cache.RevokeAppointmentsForDateSegmentRef(dsr);
            }
            refreshCalenControlDates.OnNext(new CalendarControlCommand(
                this, RequestedCalSegments, null, null, null, CalendarControlCommandExtension.None));
        }

        // Publishes a refresh for the given segments only, without revoking any cache, so cached
        // appointments for them may be reused.
        public void RefreshCalendarDateSegmentRef(DateSegmentRef[] refs)
        {
            refreshCalenControlDates.OnNext(new CalendarControlCommand(
                this, refs, null, null, null, CalendarControlCommandExtension.None));
        }


        // Refreshes the active patient's task list only when at least one of the given tasks
        // belongs to that patient's AIS id; null or empty input does nothing.
        public void RefreshPatientInfoTodoTasks(ToDoTask[] tasks)
        {
            if (ActivePatient != null &&
                tasks != null &&
                tasks.Any() &&
                tasks.Where(t => t.PatientId != null && t.PatientId == ActivePatient.PatientAisId).Any())
            {
                ActivePatientToDoTasksModel.Refresh();
            }
        }

        // Resolves the task against the appointment, then refreshes the patient's tasks if someone
        // is observing, notifies task data and reloads the calendar. Only FaultException is
        // caught, and its message is shown as both title and text when a message service exists.
        public void ResolveTaskAndSetAppointment(EbookingContract.ToDoTask toDoTask, cz.valvivex.com.EBooking.Appointment app)
        {
            try
            {
                dataManager.ResolveTaskAndSetAppointment(toDoTask, app);
                if (ActivePatientAbstract != null && RefreshActivePatientTasksObserver != null)
                {
                    refreshActivePatientTasks.OnNext(null);
                }
                OnPropertyChanged("toDoTaskData", true);
                RefreshCalendar();
            }
            catch (FaultException ex)
            {
                if (MessageService != null)
                {
                    MessageService.Invoke(ex.Message, ex.Message);
                }
            }
        }

        // Recomputes content hashes for the segments just loaded so later invalidation can compare
        // them; the lock keeps this computation from overlapping other users of cachedHashes.
        public void ResponseLoadCalenSegmentEntries(CalendarDataToLoadRequest calendarDataToLoad)
        {
            var requestedCalenSegments = calendarDataToLoad.RequestedCalenSegments;
            var appointments = calendarDataToLoad.Appointments;

            lock (cachedHashesLock)
            {
                var dateSegmentRefs = requestedCalenSegments.Select(r => new DateSegmentRef(r.CalendarId, r.Date)).ToArray();
                CalendarInvalidator.ComputeHashForDateSegmentRef(cachedHashes, null, dateSegmentRefs, appointments, RequestedCalSegments);
            }
        }

        // Stores the corners of the monitor working area, when one is given, into the
        // configuration and then persists it; without a data manager or configuration nothing is
        // saved.
        public void SaveConfiguration(Rect? monitorWorkingArea)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SaveConfiguration|{1}|",
                    ssIntf.DisplayName, DateTime.Now.ToString("o")));

            if (dataManager != null && dataManager.Config != null)
            {
                if (monitorWorkingArea != null)
                {
                    dataManager.Config.MonitorWorkingAreaX1 = monitorWorkingArea.Value.TopLeft.X;
                    dataManager.Config.MonitorWorkingAreaY1 = monitorWorkingArea.Value.TopLeft.Y;
                    dataManager.Config.MonitorWorkingAreaX2 = monitorWorkingArea.Value.BottomRight.X;
                    dataManager.Config.MonitorWorkingAreaY2 = monitorWorkingArea.Value.BottomRight.Y;
                }
                dataManager.SaveConfiguration();
            }

            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SaveConfiguration|{1}|",
                    ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        // Looks up the appointment by id and publishes a select command for it.
        public void SelectAppointment(Guid appId)
        {
            var app = dataManager.GetAppointmentById(appId);
            SelectAppointment(app);
        }

        public void SelectAppointment(IAppointment appointment)
        {
            CalendarControlCommand ccc = new CalendarControlCommand(
                this,
                null,
                null,
                null,
                appointment,
                CalendarControlCommandExtension.None
            );

            calendarControlCommandSubject.OnNext(ccc);
        }

        // Uses the same command shape as SelectAppointment, differing only in the DeselectApp
        // extension.
        public void DeselectAppointment(IAppointment appointment)
        {
            CalendarControlCommand ccc = new CalendarControlCommand(
                this,
                null,
                null,
                null,
                appointment,
                CalendarControlCommandExtension.DeselectApp
            );

            calendarControlCommandSubject.OnNext(ccc);

        }
        // Pushes the patient id to the selection observer; the last id waits for a late subscriber.
        public void SelectPacient(int pacId)
        {
            selectPatientObserver?.OnNext(pacId);
        }

        // Builds the message for the given patient and address with EbEmailBuilder, which gets
        // this model as its parent, and hands it to the current email sender.
        public void SendEmailByEmail(cz.valvivex.com.EBooking.Patient pat, String emailAddress)
        {
            IEmailSender emailSender = getEmailSender();
            EbEmailBuilder builder = new EbEmailBuilder(this);
            Email msg = builder.BuildEmailByEmail(pat, emailAddress);
            emailSender.SendEmail(msg);
        }

        // Dispatches on the request type to the matching send method; a type not listed here is
        // ignored.
        public void SendEmailByRequest(SendEmailRequest seRequest)
        {
            string result = null;

            switch (seRequest.Type)
            {
                case SendEmailRequestTypeEnum.SendEmailByApp:
                    result = SendEmailByApp(seRequest.App);
                    break;
                case SendEmailRequestTypeEnum.SendEmailByApps:
                    result = SendEmailByApps(seRequest.Apps, null);
                    break;
                case SendEmailRequestTypeEnum.SendEmailByDateRefs:
                    result = SendEmailByDateRefs(seRequest.DateRef);
                    break;
                case SendEmailRequestTypeEnum.SendEmailByPrintDataModels:
                    result = SendEmailByPrintDataModels(seRequest.PrintDataModels);
                    break;
            }
            if (!string.IsNullOrEmpty(result) && MessageService != null)
                MessageService("Odeslání emailu se nezdařilo", result);
        }

        // The window handle is passed as a 32-bit integer to the SMS module; returned
        // initialization problems are shown only when they produce a non-empty message and a
        // message service is set.
        public void SendSmsByNumber(cz.valvivex.com.EBooking.Patient pat, String phoneNumber)
        {
            var problems = dataManager.SendSmsByNumber(pat, phoneNumber, windowHandle.ToInt32());
            if (problems != null && problems.Length > 0)
            {
                var errorMsg = GetEMessageErrorLabelString(problems);
                if (MessageService != null && errorMsg != String.Empty)
                {
                    MessageService("Inicializace modulu SMS se nezdařila.", errorMsg);
                }
            }
        }

        // Dispatches to the send method for the request type and reports initialization problems
        // the same way as SendSmsByNumber; an unlisted type leaves problems null and reports
        // nothing.
        public void SendSmsByRequest(SendSmsRequest seRequest)
        {
            EMessageInitializationProblems[] problems = null;

            switch (seRequest.Type)
            {
                case SendSmsRequestTypeEnum.SendSmsByAppIds:
                    problems = SendSmsByAppId(seRequest.AppIds, seRequest.EventType, seRequest.SmsForAbsencesToo, seRequest.SmsTypeAction);
                    break;
                case SendSmsRequestTypeEnum.SendSmsByDate:
                    problems = SendSmsByDate(seRequest.DateRef, seRequest.SmsForAbsencesToo);
                    break;
            }
            if (problems != null && problems.Length > 0)
            {
                var errorMsg = GetEMessageErrorLabelString(problems);
                if (MessageService != null && errorMsg != String.Empty)
                {
                    MessageService("Inicializace modulu SMS se nezdařila.", errorMsg);
                }
            }
        }

        // Sends the virtual SMS through the data manager; any problems are turned into a message
        // that is only written to the trace, not shown to the user.
        public void SendVirtualSms()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SendVirtualSms|{1}",
            ssIntf.DisplayName, DateTime.Now.ToString("o")));
            EMessageInitializationProblems[] problems = null;
            problems = dataManager.SendVirtualSms(windowHandle.ToInt32());
            string errorMsg = GetEMessageErrorLabelString(problems);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SendVirtualSms|{1}|{2}",
                ssIntf.DisplayName, DateTime.Now.ToString("o"), errorMsg));
        }

        // Asks the data manager to refresh SMS delivery status; like SendVirtualSms, problems end
        // up only in the trace output.
        public void RefreshSmsDeliveryStatus()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RefreshSmsDeliveryStatus|{1}",
            ssIntf.DisplayName, DateTime.Now.ToString("o")));
            EMessageInitializationProblems[] problems = null;
            problems = dataManager.RefreshSmsDeliveryStatus();
            string errorMsg = GetEMessageErrorLabelString(problems);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RefreshSmsDeliveryStatus|{1}|{2}",
                ssIntf.DisplayName, DateTime.Now.ToString("o"), errorMsg));
        }
    }
}
