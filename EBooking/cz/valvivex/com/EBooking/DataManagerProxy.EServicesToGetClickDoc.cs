/*
 * Forwards eservices, holiday, calendar, working-hours, appointment, user and ClickDoc requests to
 * the remote data manager service over the WCF channel that ClientBase supplies. Every method
 * follows the same sequence: it writes an entry trace line, sets the channel's OperationTimeout
 * for that operation, makes the blocking service call, writes an exit trace line and returns the
 * service's result unchanged. OperationTimeout is a property of the one shared channel, and a
 * value set by one method stays in force for whatever call comes next, so each method sets its own
 * timeout just before calling. Trace lines are pipe-separated, marked "+" on entry and "-" on
 * exit, and carry a round-trip ("o") timestamp.
 */
using cz.valvivex.com.EBooking;
    using System;
    using System.Collections.Generic;


    public partial class DataManagerProxy : System.ServiceModel.ClientBase<cz.valvivex.com.EBooking.IDataManagerServerAsync>,
                                             cz.valvivex.com.EBooking.IDataManagerServer,
                                             cz.valvivex.com.EBooking.IeMessageServer,
                                             cz.valvivex.com.EBooking.IDataManagerServerAsync,
                                             global::EBooking.EServices.IEservicesServer,
                                             global::EBooking.EServices.IHolidayServer
                                             {

        /// <summary>
        ///     Metoda zjisťuje, zda je služba eservices vypnuta/zapnuta
        /// </summary>
        public bool EServicesIsOff() {
            // ssIntf.Enabled decides whether the line is written. The string.Format arguments are
            // evaluated before WriteLineIf runs, so the message is built even when tracing is off.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EServicesIsOff|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
            // Channel is typed by the ClientBase type argument, IDataManagerServerAsync. Its
            // synchronous operation is used here, so the calling thread blocks until the reply
            // arrives or the timeout expires.
            bool result = base.Channel.EServicesIsOff();
            // This exit line runs only if the call returned normally. In the trace, an entry line
            // with no matching exit line marks a call that threw.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EServicesIsOff|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        ///     Metoda vypne službu eservices
        /// </summary>
        public void EServicesTurnOff() {
            // This switch operation and EServicesIsOff use the plain DEFAULT_TIMEOUT_SEC tier.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EServicesTurnOff|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
            // Nothing is returned, so a failure on the service side reaches the caller only as an
            // exception from this call.
            base.Channel.EServicesTurnOff();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EServicesTurnOff|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        ///     Metoda provede zpracování skriptu pro službu eservices
        /// </summary>
        public int ExecuteServiceScript(EbookingContract.ServiceScript script) {
            // No script details are logged; the entry line carries only the timestamp.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ExecuteServiceScript|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // Script processing gets the long timeout tier rather than the default used by the
            // on/off methods.
            int result = base.Channel.ExecuteServiceScript(script);
            // The integer result is appended as an extra field of the exit line.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ExecuteServiceScript|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     Metoda vrací seznam volných časových oken pro definovanou dobu trvání
        /// </summary>
        public cz.valvivex.com.EBooking.DateSegmentRef[] FindFreeTimeBlock(int duration, System.Guid[] calendarIDs, DateTime startDate, int direction) {
            // Only duration is logged; calendarIDs, startDate and direction do not appear in the
            // trace.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+FindFreeTimeBlock|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), duration.ToString()));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // All four arguments are passed through untouched; how the service reads direction is
            // decided on the service side.
            cz.valvivex.com.EBooking.DateSegmentRef[] result = base.Channel.FindFreeTimeBlock(duration, calendarIDs, startDate, direction);
            // result is an array placed into {2}, so the line shows the array's type name rather
            // than the found segments. The same applies wherever an array result is formatted
            // directly below.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-FindFreeTimeBlock|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     časová okna z definovaných kalendářů
        /// </summary>
        public cz.valvivex.com.EBooking.DateSegmentRef[] FindFreeTimeForActivity(System.Guid activityID, System.Guid[] calendarIDs, DateTime startDate, int direction) {
            // This sibling of FindFreeTimeBlock logs the activity id where that method logs the
            // duration.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+FindFreeTimeForActivity|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), activityID.ToString()));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // The search is keyed by activity rather than by an explicit duration; the other
            // arguments mirror FindFreeTimeBlock.
            cz.valvivex.com.EBooking.DateSegmentRef[] result = base.Channel.FindFreeTimeForActivity(activityID, calendarIDs, startDate, direction);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-FindFreeTimeForActivity|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// clientId is passed as given, null included, and appears only in the entry line.
        /// </summary>
        public void FlushChangesByClientId(string clientId) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+FlushChangesByClientId|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), clientId));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // Flushing uses the longer timeout tier, the largest of the shared DEFAULT_* tiers
            // used in this class.
            base.Channel.FlushChangesByClientId(clientId);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-FlushChangesByClientId|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        public System.Xml.XmlElement GenerateEservicesCalendarDefinition(System.Xml.XmlElement parameters) {
            // The parameters element is formatted straight into the entry line.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GenerateEservicesCalendarDefinition|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), parameters));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(GENERATEESERVICESCALENDARDEFINITION_TIMEOUT_SECONDS);
            System.Xml.XmlElement result = base.Channel.GenerateEservicesCalendarDefinition(parameters);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GenerateEservicesCalendarDefinition|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     Metoda vrací seznam svátků
        /// </summary>
        public List<EbookingContract.ESERVICES.Holiday> GenerateRemoteHolidays(string vxInstitutionId, int defPeriodYears) {
            // The trace tag is "GenerateHolidays", not the method name, so logs for this call must
            // be searched by that tag. Neither argument is logged.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GenerateHolidays|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // Unlike most operations here, this one returns a List rather than an array.
            List<EbookingContract.ESERVICES.Holiday> result = base.Channel.GenerateRemoteHolidays(vxInstitutionId, defPeriodYears);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GenerateHolidays|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        public cz.valvivex.com.EBooking.ActivityType[] GetActivityTypes(System.Guid calenId, bool noPatActivity) {
            // Both arguments appear in the entry line, which makes it easy to match the returned
            // types to a calendar.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetActivityTypes|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calenId, noPatActivity));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            cz.valvivex.com.EBooking.ActivityType[] result = base.Channel.GetActivityTypes(calenId, noPatActivity);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetActivityTypes|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     Metoda vrací seznam všech opracoavaných kalendářů
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar[] GetAllCalendars() {
            // GetAllCalendars uses the longer tier, while GetCalendars below uses the long tier;
            // they call two distinct service operations.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAllCalendars|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            cz.valvivex.com.EBooking.Calendar[] result = base.Channel.GetAllCalendars();
            // This is the only array-returning method here that checks for null before joining: it
            // writes "null result" in that case, and otherwise writes each calendar's ToString
            // text separated by "^".
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAllCalendars|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result == null ? "null result" : string.Join<object>("^", result)));
            return result;
        }

        public cz.valvivex.com.EBooking.User[] GetAllUsers() {
            // The user list carries no arguments, so the entry line has only the timestamp.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAllUsers|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(15);
            cz.valvivex.com.EBooking.User[] result = base.Channel.GetAllUsers();
            // string.Join<object> calls ToString on each user and separates the results with "^".
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAllUsers|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", result)));
            return result;
        }

        public cz.valvivex.com.EBooking.Appointment GetAppointmentById(System.Guid appointmentId, int aisUserId) {
            // Only appointmentId is logged; aisUserId is forwarded but not traced.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentById|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), appointmentId));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            cz.valvivex.com.EBooking.Appointment result = base.Channel.GetAppointmentById(appointmentId, aisUserId);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentById|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     Metoda vrací seznam aktivit, které se vyskytují v jednotlivých zadaných intervalech ve vztahu k zadánému kalendáři
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointments(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps) {
            // dateSegments must be non-null here, because it is joined for this line and its
            // Length sets the timeout.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", dateSegments)));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(dateSegments.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
            // includeDeletedApps is nullable and is forwarded as is; a null value is left for the
            // service to interpret.
            cz.valvivex.com.EBooking.Appointment[] result = base.Channel.GetAppointments(dateSegments, aisUserId, includeDeletedApps);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     Metoda navrací aktivity, které mají zadanou podřetězec v labelu
        /// </summary>
        /// <param name="labelFragment">Podřetězec hledaný v labelu aktivit.</param>
        /// <param name="calendars">Kalendáře (pole guidů kalendářů), pro které chceme hledat aktivity.</param>
        /// <param name="onlyFutureApps">Příznak zda chceme hledat aktivity pouze v budoucnosti.</param>
        /// <returns>Dynamické pole nalezených aktivit.</returns>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByLabel(string labelFragment, System.Guid[] calendars, bool onlyFutureApps) {
            // "{0:o}" gives the same round-trip timestamp as ToString("o"). A null calendars array
            // is logged as an empty string but is still sent to the service as null.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByLabel|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}", DateTime.Now), labelFragment,
                    onlyFutureApps, calendars == null ? string.Empty : string.Join(",", calendars)));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            cz.valvivex.com.EBooking.Appointment[] result = base.Channel.GetAppointmentsByLabel(labelFragment, calendars, onlyFutureApps);
            // The exit line repeats the inputs rather than the result, so the number of matches is
            // not traced.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByLabel|{1}|{2}|{3}|{4}", ssIntf.DisplayName, string.Format("{0:o}", DateTime.Now), labelFragment,
                    onlyFutureApps, calendars == null ? string.Empty : string.Join(",", calendars)));
            return result;
        }

        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsByXml(System.Xml.XmlElement xmlParam, int aisUserId) {
            // xmlParam must be non-null, because its ToString is called here before any other work
            // is done.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAppointmentsByXml|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), xmlParam.ToString()));
            // The channel is kept in a local variable because the timeout is set in one of two
            // branches.
            var channel = ((System.ServiceModel.IClientChannel)(this.Channel));
            // The timeout depends on the request type. GetElementsByTagName searches all
            // descendants, and only the first requestType element is compared, using an ordinal,
            // case-sensitive match. If no such element exists, the indexer returns null and
            // InnerText throws NullReferenceException before any service call.
            if (xmlParam.GetElementsByTagName("requestType")[0].InnerText == "calendarSummaryAppointments") {
                // Summary requests get TIMEOUT_60_SEC.
                channel.OperationTimeout = TimeSpan.FromSeconds(TIMEOUT_60_SEC);
            } else {
                // Every other value, including differently cased or padded spellings of the
                // summary type, falls back to the long tier.
                channel.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            }
            cz.valvivex.com.EBooking.Appointment[] result = base.Channel.GetAppointmentsByXml(xmlParam, aisUserId);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsByXml|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     Metoda vrací aktivity bez zadaného pacienta, které jsou v zadaném kalendáři
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsWithUnknownPatient(System.Guid[] calendars, bool includeFutureApps) {
            // A null array is replaced by an empty one, so the trace join has a sequence and the
            // service receives an empty array instead of null. Only the local parameter changes;
            // the caller's variable does not.
            if (calendars == null) {
                calendars = new Guid[0];
            }
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+GetAppointmentsWithUnknownPatient|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", calendars), includeFutureApps));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // includeFutureApps is forwarded unchanged.
            cz.valvivex.com.EBooking.Appointment[] result = base.Channel.GetAppointmentsWithUnknownPatient(calendars, includeFutureApps);
            // The exit line does not include the result.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsWithUnknownPatient|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        ///     Metoda vrací aktivity bez zadaného pacienta, které jsou v zadaném kalendáři
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointmentsWithUnknownPatientFilter(System.Guid[] calendars, DateTime fromDate, DateTime toDate) {
            // This is the same null-to-empty normalisation as in
            // GetAppointmentsWithUnknownPatient.
            if (calendars == null) {
                calendars = new Guid[0];
            }
            // fromDate and toDate are formatted with the default DateTime format, not "o", so they
            // follow the current culture, unlike the timestamp field.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+GetAppointmentsWithUnknownPatientFilter|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", calendars), fromDate, toDate));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // The dates are not compared here; a fromDate later than toDate is sent as is.
            cz.valvivex.com.EBooking.Appointment[] result = base.Channel.GetAppointmentsWithUnknownPatientFilter(calendars, fromDate, toDate);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAppointmentsWithUnknownPatientFilter|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        public cz.valvivex.com.EBooking.AuthorizedUser[] GetAuthUsers() {
            // This call has the same 15-second literal timeout and "^"-joined exit line as
            // GetAllUsers.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetAuthUsers|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(15);
            cz.valvivex.com.EBooking.AuthorizedUser[] result = base.Channel.GetAuthUsers();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetAuthUsers|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", result)));
            return result;
        }

        /// <summary>
        ///     Metoda vrací kalendář ke kterému příslušní zadaný Guid kalendáře
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar GetCalendar(System.Guid calendarId) {
            // calendarId is not logged on entry; only the returned Calendar appears in the exit
            // line.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendar|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
            // A single calendar lookup uses the plain default tier.
            cz.valvivex.com.EBooking.Calendar result = base.Channel.GetCalendar(calendarId);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendar|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        public cz.valvivex.com.EBooking.Calendar[] GetCalendars() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendars|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // The calendars are logged through their ToString text, separated by "^".
            cz.valvivex.com.EBooking.Calendar[] result = base.Channel.GetCalendars();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendars|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", result)));
            return result;
        }

        /// <summary>
        ///     Metoda vrací všechny dostupné instance Calendar skupin do kterých jsou zařazeny
        ///     příslušné kalendáře
        /// </summary>
        public cz.valvivex.com.EBooking.CalendarsGroup[] GetCalendarsGroups() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendarsGroups|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // Each group's ToString text is joined with "^" in the exit line.
            cz.valvivex.com.EBooking.CalendarsGroup[] result = base.Channel.GetCalendarsGroups();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendarsGroups|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", result)));
            return result;
        }

        /// <summary>
        ///     Metoda vraci definici pracovní doby pro zadaný kalendář
        /// </summary>
        public cz.valvivex.com.EBooking.CalendarWHDef GetCalendarWHDefinition(System.Guid calendarId) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendarWHDefinition|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // This single-calendar lookup uses the longer tier; the plural variant below scales
            // that tier by the number of calendars.
            cz.valvivex.com.EBooking.CalendarWHDef result = base.Channel.GetCalendarWHDefinition(calendarId);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendarWHDefinition|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        ///     Metoda vraci definici pracovní doby pro zadané kalendáře.
        /// </summary>
        public cz.valvivex.com.EBooking.CalendarWHDef[] GetCalendarWHDefinitions(System.Guid[] calendarIds) {
            // No ids are logged; only the timestamp appears.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendarWHDefinitions|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC*(calendarIds.Length + 1));
            cz.valvivex.com.EBooking.CalendarWHDef[] result = base.Channel.GetCalendarWHDefinitions(calendarIds);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendarWHDefinitions|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        public void PrepareCalendarsWHDefinitions() {
            // This call has no arguments or result, so both trace lines carry only the timestamp.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+PrepareCalendarsWHDefinitions|{1}|"              , ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
            base.Channel.PrepareCalendarsWHDefinitions();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-PrepareCalendarsWHDefinitions|{1}|"              , ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        ///     Metoda vraci definici pracovní doby vsech dostupných kalendářů pro daného uživatele.
        /// </summary>
        public cz.valvivex.com.EBooking.CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid) {
            // userid is not logged in either trace line.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendarWHDefinitionsByUser|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // The lookup by user uses the long tier, not the scaled timeout of
            // GetCalendarWHDefinitions.
            cz.valvivex.com.EBooking.CalendarWHDef[] result = base.Channel.GetCalendarWHDefinitionsByUser(userid);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendarWHDefinitionsByUser|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Metoda vraci vsechny casove segmenty definovane pro kalendare zadane jako parametr (pokud je parametr NULL, pak jsou vraceny casove segmenty pro vsechny kalendare)
        /// </summary>
        public EbookingContract.WorkingHours.CalendarWHTimeSegment[] GetCalendarWHTimeSegments(Guid[] calendarsId = null) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCalendarWHTimeSegments|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // When the argument is omitted, null is sent through unchanged.
            EbookingContract.WorkingHours.CalendarWHTimeSegment[] result = base.Channel.GetCalendarWHTimeSegments(calendarsId);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCalendarWHTimeSegments|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        public cz.valvivex.com.EBooking.Category[] GetCategories() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCategories|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // Categories use the longer tier, and their ToString text is joined with "^" in the
            // exit line.
            cz.valvivex.com.EBooking.Category[] result = base.Channel.GetCategories();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCategories|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>("^", result)));
            return result;
        }

        public cz.valvivex.com.EBooking.ClickDocActivityDef[] GetClickDocActivities() {
            // None of the ClickDoc methods take arguments, so their entry lines carry only the
            // timestamp.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocActivities|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
            // Activity definitions use the default tier.
            cz.valvivex.com.EBooking.ClickDocActivityDef[] result = base.Channel.GetClickDocActivities();
            // The returned definitions are not logged.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocActivities|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        public cz.valvivex.com.EBooking.ClickDocCalsWHInfoDef[] GetClickDocCalsWHInfo() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocCalsWHInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // Working-hours information for the ClickDoc calendars gets the long tier.
            cz.valvivex.com.EBooking.ClickDocCalsWHInfoDef[] result = base.Channel.GetClickDocCalsWHInfo();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocCalsWHInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        public cz.valvivex.com.EBooking.ClickDocCorrelators GetClickDocCorrelators() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocCorrelators|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            // Correlators use the long tier; the single returned object is logged through its
            // ToString.
            cz.valvivex.com.EBooking.ClickDocCorrelators result = base.Channel.GetClickDocCorrelators();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocCorrelators|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        public cz.valvivex.com.EBooking.ClickDocInfo GetClickDocInfo() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            ((System.ServiceModel.IClientChannel)(this.Channel)).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
            // The info request uses the default tier, and its result is formatted into the exit
            // line like the correlators.
            cz.valvivex.com.EBooking.ClickDocInfo result = base.Channel.GetClickDocInfo();
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

    }

