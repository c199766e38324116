/*
 * Private helpers of the main window model that move the calendar cursor to the next or previous
 * free slot, raise property-change notifications, pin calendars, and send email or SMS for
 * appointments. Free-block navigation first searches the highlight times already held by the
 * visible time segments and falls back to a server query starting on the adjacent day. Every
 * navigation path picks its target through GetNextFreeTimeByCalendarOrder and publishes a
 * CalendarControlCommand on calendarControlCommandSubject. Email sending goes through
 * SendEmailByApps, which may load contacts first and then sends each appointment through
 * sendEmailByApp; a missing email client is returned as a message string instead of being thrown.
 */
namespace EBooking
{

    using CalendarCntl;
    using CalendarCntl.Contract;

    using CalendarCntlTypes;

    using dorvodor;

    using cz.valvivex.com.EBooking;

    using EBooking.EServices;

    using EbookingContract;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Mail;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.ServiceModel;







    using EBooking.WorkingHours;

    using CalendarCntl.Contract;


    using EBooking.EServices;






    public partial class MainWindowModel : IDisposable, INotifyPropertyChanged, ICalendarsPanelModelParent,
        EBooking.IActiveActivityModelParent,
        EBooking.IActivityTypesSearchModelParent,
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
        EBooking.WorkingHours.IWorkingHoursMainModelParent,
        EBooking.EServices.IEservicesServerModelParent,
        ITimeSegmentWrapperParent,
        IActivePatientContactsModelParent,
        ISummaryMenuModelParent,
        IActivePatientToDoTasksModelParent,
        IActivePatientInfoModelParent, ICalendarsGroupsManagementModelParent
    {
        #region Methods

        // Asks the data manager for free times of the active activity across all selected
        // calendars, searching from the adjacent day rather than from dateTimeFrom itself. For
        // example, a Tuesday 14:30 start gives Wednesday 00:00 going forward and Monday 00:00
        // going backward.
        private void MoveToFreeActivityTime_Server(DateTime dateTimeFrom, bool forward)
        {
            DateTime from = dateTimeFrom;
            if (forward)
                from = dateTimeFrom.AddDays(1).Date;
            else
                from = dateTimeFrom.AddDays(-1).Date;

            // The direction is passed as the integer value of SearchDirection, not as the enum.
            var freeSegments = this.dataManager.FindFreeTimeForActivity(this.ActiveActivityID, this.SelCalens.Select(cal => cal.Id).ToArray(), from, forward ? (int)SearchDirection.Forward : (int)SearchDirection.Backward);
            if (freeSegments != null && freeSegments.Length > 0)
            {
                #region spolecne  pro FindNextFreeSegment

                // When several segments are returned, the calendar order decides which one becomes
                // the target.
                var ds = this.GetNextFreeTimeByCalendarOrder(forward, freeSegments);
                // The command keeps the cursor's current date and only takes the calendar and time
                // of day from the result; the full found date is applied afterwards by
                // MoveCursorToDateSegmentRef.
                var cmd = new CalendarControlCommand(this,
                    null, new DateTimeSegmentRef(ds.CalendarId, this.CurrentCursorRef.Date.Date + ds.Date.TimeOfDay), default(DateTime?), default(IAppointment),
                    CalendarControlCommandExtension.None); ;
                this.calendarControlCommandSubject.OnNext(cmd);

                // A work-week range leaves out Saturday and Sunday, so a weekend result switches
                // the display to the full week before the cursor is moved.
                if (this.DisplayRangeEx == DisplayRangeTypeEx.WorkWeek)
                {
                    if (ds.Date.DayOfWeek == DayOfWeek.Saturday || ds.Date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        this.DisplayRangeEx = DisplayRangeTypeEx.Week;
                    }
                }
                this.MoveCursorToDateSegmentRef(ds);

                #endregion spolecne  pro FindNextFreeSegment
            }
            else
            {
                // MessageService is optional; when it is null, a search that finds nothing gives
                // no feedback at all.
                if (this.MessageService != null)
                {
                    this.MessageService("Nebyl nalezen volný termín činnosti", string.Empty);
                }
            }
        }

        // Looks for the next or previous free block among highlight times of the visible segments,
        // excluding the block under the cursor. Ties in start time are broken by calendar order,
        // using the pinned-calendar sequence. If no segment has highlights or nothing qualifies,
        // the search is handed to MoveToFreeTimeBlock_Server.
        private void MoveToFreeTimeBlock_Local(DateTime dateTimeFrom, bool forward)
        {
            var timeSegmentsWithHighlightTimes = this.VisibleTimeSegments.Where(ts => ts.HighlightTimes.Count() > 0);
            if (timeSegmentsWithHighlightTimes != null && timeSegmentsWithHighlightTimes.Count() > 0)
            {
                // Highlight tuples are offsets from the segment's day and become absolute times
                // here. A segment on day D with (09:00, 10:30) yields D 09:00 to D 10:30, paired
                // with its segment and sorted by start.
                var highlightTimesByCalens = timeSegmentsWithHighlightTimes.SelectMany(ts => ts.HighlightTimes.Select(
                        tuple => new KeyValuePair<TimeSegmentWrapper, Tuple<DateTime, DateTime>>(ts, new Tuple<DateTime, DateTime>(ts.Date.Date + tuple.Item1, ts.Date.Date + tuple.Item2))))
                        .OrderBy(kv => kv.Value.Item1).ToArray();

                DateSegmentRef ds = null;

                // Falls back to 4 cells per hour when CellsPerHour is not set.
                int cellsPerHour = 4;
                if (this.CellsPerHour.HasValue)
                    cellsPerHour = this.CellsPerHour.Value;

                // The cursor's span in minutes is this constant divided by the cells per hour,
                // using integer division, so any remainder is dropped.
                int cursorMins = SENDVIRTUALSMS_PERIOD_FIRST / cellsPerHour;
                // True when dt is on the cursor's date and lies within the cursor span, with both
                // ends included.
                Func<DateTime, bool> funcDateTimeInCursorSelection = dt =>
                {
                    return this.CurrentCursorRef.Date == dt.Date && dt >= this.CurrentCursorRef.DateTime && dt <= this.CurrentCursorRef.DateTime + TimeSpan.FromMinutes(cursorMins);
                };

                #region spolecne  pro FindNextFreeBlock

                // Keeps blocks of the cursor's calendar that overlap the cursor span. A block is
                // rejected only if the cursor starts after it ends or the span ends before it
                // starts, so touching edges count as overlap.
                var highlightTimesByCalensUnderCursor = highlightTimesByCalens.Where(kv => kv.Key.CalendarId == this.CurrentCursorRef.CalendarId && (
                        !(this.CurrentCursorRef.DateTime > kv.Value.Item2 || (this.CurrentCursorRef.DateTime + TimeSpan.FromMinutes(cursorMins)) < kv.Value.Item1)
                    )
                );
                // Takes the latest-starting overlapping block; when there is none, the default
                // pair has a null Key, which the checks below rely on.
                var ktsUnderCursor = highlightTimesByCalensUnderCursor.OrderByDescending(ts => ts.Value.Item1).FirstOrDefault();
                if (ktsUnderCursor.Key != null)
                {
                    // Removing the block the cursor already sits on keeps the search from
                    // returning the current position.
                    highlightTimesByCalens = highlightTimesByCalens.Except(new[] { ktsUnderCursor }).ToArray();
                }

                #endregion spolecne  pro FindNextFreeBlock

                if (forward == true)
                {
                    // Example: with pinned calendars [A, B, C] and the cursor on B this yields
                    // [C]; if the cursor's calendar is not pinned, SkipWhile consumes everything
                    // and the list is empty.
                    var pinnedCalsAfterCursor = this.PinnedCalendars.SkipWhile(id => id != this.CurrentCursorRef.CalendarId).Skip(1).ToArray(); // Selected pinned calendars (id) after the active calendarId in selected calendars order
                    var highlightTimesByCalensAfterCursor = highlightTimesByCalens.Where(kv =>
                        {
                            // Candidates must start at or after dateTimeFrom. Those starting
                            // inside the cursor span are compared with the block under the cursor:
                            // the same segment (calendar, date, begin time) is dropped; a block in
                            // a later pinned calendar may start at the same time of day; any other
                            // must start strictly later.
                            var condition = kv.Value.Item1 >= dateTimeFrom;
                            if (condition && funcDateTimeInCursorSelection(kv.Value.Item1))
                            {
                                if (ktsUnderCursor.Key != null)
                                {
                                    if (kv.Key.CalendarId == ktsUnderCursor.Key.CalendarId && kv.Key.Date == ktsUnderCursor.Key.Date && kv.Key.BeginTime == ktsUnderCursor.Key.BeginTime)
                                        condition = false;
                                    else if (pinnedCalsAfterCursor.Contains(kv.Key.CalendarId))
                                        condition = ktsUnderCursor.Value.Item1.TimeOfDay <= kv.Value.Item1.TimeOfDay;
                                    else
                                        condition = ktsUnderCursor.Value.Item1.TimeOfDay < kv.Value.Item1.TimeOfDay;
                                }
                            }

                            return condition;
                        }
                    ).ToArray();
                    if (highlightTimesByCalensAfterCursor.Count() > 0)
                    {
                        // All candidates sharing the earliest start are passed on, so calendar
                        // order decides between parallel blocks.
                        var minDateTime = highlightTimesByCalensAfterCursor.Min(kv => kv.Value.Item1);
                        var freeSegments = highlightTimesByCalensAfterCursor.Where(kv => kv.Value.Item1 == minDateTime).Select(kv => new DateSegmentRef(kv.Key.CalendarId, kv.Value.Item1)).ToArray();

                        ds = this.GetNextFreeTimeByCalendarOrder(forward, freeSegments);
                    }
                }
                else
                {
                    // Example: with pinned [A, B, C] and the cursor on B this yields [A]; if the
                    // cursor's calendar is not pinned, TakeWhile returns the whole list.
                    var pinnedCalsBeforeCursor = this.PinnedCalendars.TakeWhile(id => id != this.CurrentCursorRef.CalendarId).ToArray(); // Selected pinned calendars (id) before the active calendarId in selected calendars order
                    var highlightTimesByCalensBeforeCursor = highlightTimesByCalens.Where(kv =>
                    {
                        // Mirror of the forward rule: the start must be at or before dateTimeFrom,
                        // and same-time blocks qualify only in pinned calendars before the
                        // cursor's.
                        var condition = kv.Value.Item1 <= dateTimeFrom;
                        if (condition && funcDateTimeInCursorSelection(kv.Value.Item1))
                        {
                            if (ktsUnderCursor.Key != null)
                            {
                                if (kv.Key.CalendarId == ktsUnderCursor.Key.CalendarId && kv.Key.Date == ktsUnderCursor.Key.Date && kv.Key.BeginTime == ktsUnderCursor.Key.BeginTime)
                                    condition = false;
                                else if (pinnedCalsBeforeCursor.Contains(kv.Key.CalendarId))
                                    condition = ktsUnderCursor.Value.Item1.TimeOfDay >= kv.Value.Item1.TimeOfDay;
                                else
                                    condition = ktsUnderCursor.Value.Item1.TimeOfDay > kv.Value.Item1.TimeOfDay;
                            }
                        }

                        return condition;
                    }
                    );
                    // This query is not materialized, so the filter runs again for Count, Max and
                    // the Where below.
                    if (highlightTimesByCalensBeforeCursor.Count() > 0)
                    {
                        // The latest qualifying start wins when moving backward, and every block
                        // sharing it is passed to the calendar ordering.
                        var maxDateTime = highlightTimesByCalensBeforeCursor.Max(kv => kv.Value.Item1);
                        var freeSegments = highlightTimesByCalensBeforeCursor.Where(kv => kv.Value.Item1 == maxDateTime).Select(kv => new DateSegmentRef(kv.Key.CalendarId, kv.Value.Item1)).ToArray();

                        ds = this.GetNextFreeTimeByCalendarOrder(forward, freeSegments);
                    }
                }

                if (ds != null)
                {
                    #region spolecne  pro FindNextFreeBlock

                    // The local result already carries the full date and time, so no week switch
                    // or separate cursor move follows.
                    var cmd = new CalendarControlCommand(this,
                        null, new DateTimeSegmentRef(ds.CalendarId, ds.Date), default(DateTime?), default(IAppointment),
                        CalendarControlCommandExtension.None);
                    this.calendarControlCommandSubject.OnNext(cmd);

                    #endregion spolecne  pro FindNextFreeBlock
                }
                else
                {
                    // Nothing qualified among the visible highlights, so the server is asked
                    // starting from the adjacent day.
                    this.MoveToFreeTimeBlock_Server(dateTimeFrom, forward);
                }
            }
            else
            {
                this.MoveToFreeTimeBlock_Server(dateTimeFrom, forward);
            }
        }

        // Same flow as MoveToFreeActivityTime_Server, but it searches for a gap of
        // ActiveFreeTimeBlock.Duration. When ActiveFreeTimeBlock is null, nothing happens and no
        // message is shown.
        private void MoveToFreeTimeBlock_Server(DateTime dateTimeFrom, bool forward)
        {
            DateTime from = dateTimeFrom;
            if (forward)
                from = dateTimeFrom.AddDays(1).Date;
            else
                from = dateTimeFrom.AddDays(-1).Date;

            if (this.ActiveFreeTimeBlock != null)
            {
                var freeSegments = this.dataManager.FindFreeTimeBlock(this.ActiveFreeTimeBlock.Duration, this.SelCalens.Select(cal => cal.Id).ToArray(), from, forward ? (int)SearchDirection.Forward : (int)SearchDirection.Backward);
                if (freeSegments != null && freeSegments.Length > 0)
                {
                    #region spolecne  pro FindNextFreeBlock

                    var ds = this.GetNextFreeTimeByCalendarOrder(forward, freeSegments);
                    var cmd = new CalendarControlCommand(this,
                        null, new DateTimeSegmentRef(ds.CalendarId, this.CurrentCursorRef.Date.Date + ds.Date.TimeOfDay), default(DateTime?), default(IAppointment),
                        CalendarControlCommandExtension.None);
                    this.calendarControlCommandSubject.OnNext(cmd);

                    if (this.DisplayRangeEx == DisplayRangeTypeEx.WorkWeek)
                    {
                        if (ds.Date.DayOfWeek == DayOfWeek.Saturday || ds.Date.DayOfWeek == DayOfWeek.Sunday)
                        {
                            this.DisplayRangeEx = DisplayRangeTypeEx.Week;
                        }
                    }
                    this.MoveCursorToDateSegmentRef(ds);

                    #endregion spolecne  pro FindNextFreeBlock
                }
                else
                {
                    if (this.MessageService != null)
                    {
                        this.MessageService("Nebyl nalezen volný časový blok", string.Empty);
                    }
                }
            }
        }

        // The handler is copied to a local first so that an unsubscribe after the null check
        // cannot leave a null delegate to invoke. Tracing happens only when there is a subscriber,
        // trace is true and the switch is enabled; the line reads model, timestamp, property name.
        private void OnPropertyChanged(string name, bool trace = true)
        {
            var handle = this.PropertyChanged;
            if (handle != null)
            {
                if (trace)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", name, this.ToString(), DateTime.Now.ToString("o"), ""));
                }

                handle(this, new PropertyChangedEventArgs(name));
            }
        }

        // Adds the calendar to Config.SelectedCalendars only if it is absent, and only then
        // notifies PinnedCalendars. The matrix step runs even for an already pinned id: with
        // exactly one pinned calendar, the cursor jumps to the matrix's last selected date when it
        // differs from the cursor's date or there is no cursor.
        private void PinCalen(Guid calendarId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+PinCalen|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendarId));

            if (this.Config != null && this.Config.SelectedCalendars != null && Array.IndexOf(this.Config.SelectedCalendars, calendarId) == -1)
            {
                this.Config.SelectedCalendars = this.Config.SelectedCalendars.Union(new[] { calendarId }).ToArray();

                this.OnPropertyChanged("PinnedCalendars");
            }

            if (this.PinnedCalendars.Length == 1 && this.calMatrixModel != null)
            {
                if (this.calMatrixModel.LastMatrixSelectedDate.HasValue)
                {
                    if (this.CurrentCursorRef == null || this.calMatrixModel.LastMatrixSelectedDate.Value.Date != this.CurrentCursorRef.Date.Date)
                        this.CalendarControlMoveCursorDate(this.calMatrixModel.LastMatrixSelectedDate.Value);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-PinCalen|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendarId));
        }

        // Returns an empty string on success or for a null appointment, and the exception's
        // message when no email client is found; any other exception propagates.
        private string SendEmailByApp(cz.valvivex.com.EBooking.AppointmentCli app)
        {
            string result = string.Empty;

            try
            {
                if (app != null)
                {
                    IEmailSender sender = this.getEmailSender();
                    this.sendEmailByApp(sender, app);
                }
            }
            catch (EmailClientNotFoundException ex)
            {
                result = ex.Message;
            }

            return result;
        }

        // Builds the message from the appointment and sends it through the given sender. The fixed
        // event id is recorded on the appointment only after SendEmail returns without throwing,
        // then the calendar is refreshed.
        private void sendEmailByApp(IEmailSender sender, AppointmentCli app)
        {
            var emailBuilder = new EbEmailBuilder(this);
            Email email = emailBuilder.BuildEmailByApp(app);
            sender.SendEmail(email);

            this.setEventToApp(app, "8f6c8567-2cf3-415e-929e-f6cfc13156d1");
            this.RefreshCalendar();
        }

        // With several appointments, only those with an email address are sent. If some lack one
        // and contacts were not loaded, contacts are loaded and the list is filtered again; if
        // none remain, the user is told instead. A single appointment has its contacts loaded when
        // it lacks an address and is then sent even if it still has none. A null or empty sequence
        // sends nothing and returns an empty string.
        private string SendEmailByApps(IEnumerable<AppointmentCli> apps, bool? contactsLoaded)
        {
            string result = string.Empty;

            try
            {
                var msg = string.Join("|", apps);
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SendEmailByApps|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), msg));
                
                if (apps != null && apps.Count() > 1)
                {
                    var appsWithEmail = this.getAppsWithEmail(apps).ToList();
                    
                    if(appsWithEmail.Count < apps.Count())
                    {
                        // A null contactsLoaded is treated the same as false.
                        if (!contactsLoaded.HasValue || !contactsLoaded.Value)
                        {
                            this.tryToLoadContactsForApps(apps);
                           
                            appsWithEmail = this.getAppsWithEmail(apps).ToList();
                            msg = string.Join("|", appsWithEmail);
                            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SendEmailByApps - appsWithEmail|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), msg));
                        }
                    }
                   
                    if (appsWithEmail.Count == 0)
                    {
                        if (MessageService != null)
                        {
                            MessageService(
                                "Odeslání emailu se nezdařilo",
                                "Nebyla nalezena žádná objednávka obsahující adresu příjemce.\nDoplňte prosím kontaktní údaje k pacientům, nebo odešlete email pouze nad jednou objednávkou.");
                        }
                    }
                    else
                    {
                        this.sendEmailsByAppsCore(appsWithEmail);
                    }
                }
                else if (apps != null && apps.Count() == 1)
                {
                    if (this.getAppsWithEmail(apps).ToList().Count == 0)
                    {
                        this.tryToLoadContactsForApps(apps);
                    }
                   
                    this.sendEmailsByAppsCore(apps);
                }
            }
            catch (EmailClientNotFoundException ex)
            {
                result = ex.Message;
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-SendEmailByApps|{1}|Result:{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));

            return result;
        }

        // Passes false so SendEmailByApps may load contacts for appointments that lack an address.
        private string SendEmailByDateRefs(DateSegmentRef[] dateRef)
        {
            string result = string.Empty;

            List<AppointmentCli> apps = this.dataManager.GetAppointments(dateRef, this.Config, null);

            return SendEmailByApps(apps, false);
        }

        private string SendEmailByPrintDataModels(PrintDataModel[] printdata)
        {
            // Distinct (calendar, start) pairs avoid asking for the same segment twice.
            // Appointments returned for those segments but absent from printdata are then dropped
            // by matching on AppointmentID.
            var dateSegmentRefs = printdata.Select(app => new DateSegmentRef(app.CalendarID, app.StartDate)).Distinct().ToArray();
            var apps = this.DataManager.GetAppointmentsWithContact(dateSegmentRefs, true).Where(app=>printdata.Any(pd=>pd.AppointmentID == app.Id)).ToArray();
            //with contact information
            return this.SendEmailByApps(apps, true);
        }

        // One sender is created and reused for the whole batch. An exception stops the loop, while
        // appointments already sent keep their recorded event.
        private void sendEmailsByAppsCore(IEnumerable<AppointmentCli> appsWithEmail)
        {
            IEmailSender sender = this.getEmailSender();
            foreach (AppointmentCli app in appsWithEmail)
            {
                this.sendEmailByApp(sender, app);
            }
        }

        // Delegates to the data manager, passing the window handle converted to a 32-bit integer
        // along with the event type and SMS options.
        private EMessageInitializationProblems[] SendSmsByAppId(Guid[] appsID, Guid eventType, bool smsForAbsencesToo, EbookingContract.SmsForActionTypeEnum smsForActionTypeEnum)
        {
            return this.dataManager.SendSmsByAppId(appsID, eventType, this.windowHandle.ToInt32(), smsForAbsencesToo, smsForActionTypeEnum);
        }

        #endregion Methods
    }
}
