/*
 * Wraps a WCF client channel so that each call to the booking service is traced, given its own
 * timeout and forwarded. Every method with a timeout line follows the same steps. It writes a "+"
 * entry trace, sets OperationTimeout on the proxy's one shared client channel, calls the service
 * contract synchronously, writes a "-" exit trace and returns the service result unchanged. The
 * timeout must be set before the call because it applies to operations started afterwards, and it
 * stays on the channel until another method overwrites it. Some methods scale the timeout with the
 * size of the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using cz.valvivex.com.EBooking;
    
    public partial class DataManagerProxy : System.ServiceModel.ClientBase<cz.valvivex.com.EBooking.IDataManagerServerAsync>, IDataManagerServer {

        /// <summary>
        /// Fetches pending pre-appointments with no filter; the timeout budget is the longer
        /// default plus 12000 ms, so it always exceeds DEFAULT_LONGER_TIMEOUT_SEC by 12 seconds.
        /// </summary>
        public Appointment[] GetClickDocPendingPreAppointments() {
            // Trace lines have the form "[switch name]|+Method|ISO 8601 round-trip time|args". The
            // arguments to WriteLineIf, including any string.Join, are built before the call, so
            // this formatting runs even when the switch is off.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocPendingPreAppointments|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(12000));
            // The call blocks until the service answers or the timeout set above expires; an
            // exception skips the exit trace below.
            var result = base.Channel.GetClickDocPendingPreAppointments();

            // The "-" line pairs with the "+" line above, so the time between them gives the
            // round-trip duration of a successful call.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocPendingPreAppointments|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Variant of the pending pre-appointment query restricted to the given calendar ids; it
        /// uses the long default timeout rather than the longer one plus 12 seconds.
        /// </summary>
        public Appointment[] GetClickDocPendingPreAppointments2(Guid[] calendars) {
            // Null is normalised to an empty array, so the trace join below has input to work on
            // and the service receives an empty array rather than null.
            if(calendars == null) {
                calendars = new Guid[] { };
            }
            // The calendar ids are joined with commas; an empty array yields an empty field after
            // the timestamp.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocPendingPreAppointments2|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", calendars)));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetClickDocPendingPreAppointments2(calendars);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocPendingPreAppointments2|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Requests a generated link for one calendar and destination; GENERATE_CLICKDOC_WEBLINK is
        /// read as a number of seconds for this single call.
        /// </summary>
        public string GetClickDocWebCalUserLink(Guid calendarId, EbookingContract.ClickDoc.ClickDocLinkDestination linkDestination) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetClickDocWebCalUserLink|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), calendarId, linkDestination));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(GENERATE_CLICKDOC_WEBLINK);
            var result = base.Channel.GetClickDocWebCalUserLink(calendarId, linkDestination);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetClickDocWebCalUserLink|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Unlike most methods here, the exit trace also writes the returned XML element, formatted
        /// with its ToString.
        /// </summary>
        public System.Xml.XmlElement GetConfig(string userId, string computerName) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetConfig|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetConfig(userId, computerName);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetConfig|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Forwards the time segment, user id and both calendar sets as given, with the long
        /// default timeout; neither set is copied or checked here.
        /// </summary>
        public ActivityContextGroup[] GetCurrentContextActivities(TimeSegmentWHInfo timeSegmentWHInfo, int userid, IEnumerable<Guid> pinnedCalendars, IEnumerable<Guid> activeCalendars) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetCurrentContextActivities|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetCurrentContextActivities(timeSegmentWHInfo, userid, pinnedCalendars, activeCalendars);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetCurrentContextActivities|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// The timeout grows with the total number of days the requested intervals span.
        /// </summary>
        public EbookingContract.DateIntervalAppointments[] GetDateIntervalAppointments(EbookingContract.DateIntervalAppointments[] intervalAppointments) {
            // Intervals are joined with "^" using their ToString; a null array is logged as
            // "null".
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetDateIntervalAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), (intervalAppointments != null ? string.Join<EbookingContract.DateIntervalAppointments>("^", intervalAppointments) : "null")));

            // The channel is held in a local variable because its timeout is assigned only after
            // the day count below is known.
            var channel = Channel as System.ServiceModel.IClientChannel;
            // One day is the fallback when the array is null or empty.
            int totalDays = 1;
            // The length check matters because Aggregate without a seed throws on an empty
            // sequence.
            if(intervalAppointments != null && intervalAppointments.Length > 0) {
                // Math.Abs counts reversed intervals as positive spans. The sum is truncated by
                // the cast: spans of 2.5 and 3 days total 5.5 and give 5, and a single interval of
                // 0.4 days gives 0, not the fallback of 1.
                totalDays = (int)intervalAppointments.Select(interval => Math.Abs((interval.EndDate - interval.StartDate).TotalDays)).Aggregate((a, b) => a + b);
            }
            // With 5 days the budget is DEFAULT_TIMEOUT_SEC seconds plus 5 *
            // DATA_RELATED_TIMEOUT_FACTOR_MS milliseconds.
            channel.OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(totalDays * DATA_RELATED_TIMEOUT_FACTOR_MS));
            var result = base.Channel.GetDateIntervalAppointments(intervalAppointments);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetDateIntervalAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Asks for appointments of the given date segments. locallyCached and includeDeletedApps
        /// are passed through untouched, and the result reports both the returned keys and the
        /// segments that were not cached.
        /// </summary>
        public GetAppointmentsDoc GetDateSegmentRefsAppointments(DateSegmentRef[] dateSegments, DateSegmentRefAppointmentsKey[] locallyCached, bool? includeDeletedApps) {
            // A null segment array becomes empty, so the Length reads in the trace and timeout
            // below cannot fail and the service gets an empty array.
            if(dateSegments == null) {
                dateSegments = new DateSegmentRef[] { };
            }
            // Only counts and the first segment are logged. A null includeDeletedApps is logged as
            // false, but the null itself is still sent to the service.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetDateSegmentRefsAppointments|{1}|dtSegs={2}|locallyCached={3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dateSegments.Length, locallyCached == null ? "null" : locallyCached.Length.ToString(), dateSegments.Length > 0 ? dateSegments[0].ToString() : "none", includeDeletedApps.HasValue ? includeDeletedApps.Value : false));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(dateSegments.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
            // The timeout is the longer default plus one data factor per segment: 7 segments add 7
            // * DATA_RELATED_TIMEOUT_FACTOR_MS milliseconds.
            var result = base.Channel.GetDateSegmentRefsAppointments(dateSegments, locallyCached, includeDeletedApps);

            // Each part of the result is checked for null separately, so the exit trace works for
            // a null result or for null Result or NotCached arrays.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetDateSegmentRefsAppointments|{1}|resultKeys={2}|notCached={3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), (result != null && result.Result != null) ? result.Result.Length.ToString() : "null", (result != null && result.NotCached != null) ? result.NotCached.Length.ToString() : "null"));
            // A second switch controls the verbose dump of every returned key, joined with "|".
            // The check around it avoids building that string when the switch is off.
            if(ssIntfData.Enabled) {
                System.Diagnostics.Trace.WriteLine(string.Format("[{0}]|-GetDateSegmentRefsAppointments|{1}", ssIntfData.DisplayName, (result != null && result.Result != null) ? string.Join<DateSegmentRefAppointmentsKey>("|", result.Result) : "null"));
            }
            return result;
        }

        /// <summary>
        /// days must not be null, since its Length sizes the timeout: DEFAULT_TIMEOUT_SEC seconds
        /// plus one data factor per requested day.
        /// </summary>
        public EbookingContract.DayNote[] GetDaysNotes(DateTime[] days) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetDaysNotes|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", days)));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(days.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
            EbookingContract.DayNote[] dayNotes;
            // This is the only method here that traces a failure. It writes a ".EX" line with the
            // exception and then lets the exception propagate.
            try {
                dayNotes = base.Channel.GetDaysNotes(days);
            } catch(Exception ex) {
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetDaysNotes.EX|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
                // A bare throw rethrows the caught exception with its original stack trace.
                throw;
            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetDaysNotes|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dayNotes));
            return dayNotes;
        }

        /// <summary>
        /// Returns the activity definitions with the longer default timeout and no arguments.
        /// </summary>
        public EsActivityDef[] GetEsActivities() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetEsActivities|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            var result = base.Channel.GetEsActivities();

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetEsActivities|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Sends an XML element together with the user id, computer name and client id, and returns
        /// the service's XML reply; neither element is traced.
        /// </summary>
        public System.Xml.XmlElement GetEsAppointments(System.Xml.XmlElement pendingAppointments, int aisUserId, string compName, string clientId) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetEsAppointments|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetEsAppointments(pendingAppointments, aisUserId, compName, clientId);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetEsAppointments|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// The exit trace includes the returned info object through its ToString.
        /// </summary>
        public EServicesInfo GetEServicesInfo() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetEServicesInfo|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetEServicesInfo();

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetEServicesInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// The source id is traced as its string form; the returned events are not.
        /// </summary>
        public EbookingContract.EventData[] GetEventsBySource(Guid sourceId) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetEventsBySource|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), sourceId.ToString()));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            var result = base.Channel.GetEventsBySource(sourceId);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetEventsBySource|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// No timeout is assigned here, so the call runs with whatever OperationTimeout the
        /// previous method left on the shared channel.
        /// </summary>
        public G2QueueAppointment[] GetG2QueueAppointments(Guid[] appIds) {
            // The application ids are joined with commas for the entry trace.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetG2QueueAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join(",", appIds)));

            var result = base.Channel.GetG2QueueAppointments(appIds);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetG2QueueAppointments|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Fetches the global activity definitions, with the longer default timeout and no
        /// arguments.
        /// </summary>
        public GlobalActivityDef[] GetGlobalActivities() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetGlobalActivities|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            var result = base.Channel.GetGlobalActivities();

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetGlobalActivities|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// The document type is passed to the service but appears in neither trace line.
        /// </summary>
        public EbookingContract.HistoryData[] GetHistoryDataBySource(Guid sourceId, EbookingContract.DocType type) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetHistoryDataBySource|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), sourceId.ToString()));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            var result = base.Channel.GetHistoryDataBySource(sourceId, type);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetHistoryDataBySource|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Uses the short default timeout, and the returned status is written in the exit trace.
        /// </summary>
        public EbookingContract.ImportDataStatus GetImportDataFromAISStatus() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetImportDataFromAISStatus|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
            var result = base.Channel.GetImportDataFromAISStatus();

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetImportDataFromAISStatus|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Uses the fixed TIMEOUT_30_SEC budget, and dateTimeFrom is traced in round-trip format.
        /// </summary>
        public Appointment[] GetOverlappedEsAppointments(DateTime dateTimeFrom) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetOverlappedEsAppointments|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dateTimeFrom.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(TIMEOUT_30_SEC);
            var result = base.Channel.GetOverlappedEsAppointments(dateTimeFrom);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetOverlappedEsAppointments|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// This lookup takes its budget from G2_SERVER_RELATED_TIMEOUT_SEC rather than from the
        /// general defaults.
        /// </summary>
        public Patient GetPatientInfo(int aisPatId) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatientInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisPatId));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(G2_SERVER_RELATED_TIMEOUT_SEC);
            var result = base.Channel.GetPatientInfo(aisPatId);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatientInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Paged patient search. number defaults to 100 and direction to true, and both are
        /// forwarded to the service exactly as received.
        /// </summary>
        public Patient[] GetPatients(string searchFragment, string lastPatientName, int number = 100, bool direction = true) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatients|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), searchFragment, lastPatientName, number, direction));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            // With the longer default timeout set above, this call waits longer than GetPatients2,
            // which uses the long default.
            var result = base.Channel.GetPatients(searchFragment, lastPatientName, number, direction);

            // The returned patients are joined with "^" through their ToString.
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatients|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<Patient>("^", result)));
            return result;
        }

        /// <summary>
        /// Same paging parameters and defaults as GetPatients, but it returns search item data and
        /// uses the long default timeout.
        /// </summary>
        public EbookingContract.PatientSearchItemData[] GetPatients2(string searchFragment, string lastPatientName, int number = 100, bool direction = true) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatients2|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), searchFragment, lastPatientName, number, direction));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetPatients2(searchFragment, lastPatientName, number, direction);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatients2|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<EbookingContract.PatientSearchItemData>("^", result)));
            return result;
        }

        /// <summary>
        /// A fixed 15-second budget is set below. The id array is passed to Format as one object,
        /// so the trace shows the array's ToString rather than the ids.
        /// </summary>
        public Patient[] GetPatientsInfo(int[] aisPatIds) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatientsInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisPatIds));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(15);
            var result = base.Channel.GetPatientsInfo(aisPatIds);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatientsInfo|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Resolves a patient id from the given number under a fixed 15-second timeout; the entry
        /// trace writes patientRc and the exit trace omits the result.
        /// </summary>
        public string GetPatientIdByRc(string patientRc) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatientIdByRc|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), patientRc));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(15);
            var result = base.Channel.GetPatientIdByRc(patientRc);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatientIdByRc|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// The requested info names are joined with commas; like GetPatientsInfo, this uses a fixed
        /// 15-second timeout.
        /// </summary>
        public PaciCrate[] GetPatientsInfo2(int[] aisPatIds, string[] requestedInfo) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatientsInfo2|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisPatIds, string.Join(",", requestedInfo)));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(15);
            var result = base.Channel.GetPatientsInfo2(aisPatIds, requestedInfo);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatientsInfo2|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Neither the patient ids nor the returned notes are traced, only the entry and exit
        /// times.
        /// </summary>
        public EbookingContract.PatientNote[] GetPatientsNote(string[] patientAisId) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatientsNote|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            var result = base.Channel.GetPatientsNote(patientAisId);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatientsNote|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// The trace label is spelled "GetPatientsParesence", so a search of the trace output must
        /// use that spelling.
        /// </summary>
        public EbookingContract.PatientPresence[] GetPatientsPresence(string[] patientIds) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPatientsParesence|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            var result = base.Channel.GetPatientsPresence(patientIds);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPatientsParesence|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Same parameters and long timeout as GetEsAppointments, but it calls the service's
        /// pending-appointment operation instead.
        /// </summary>
        public System.Xml.XmlElement GetPendingAppointments(System.Xml.XmlElement pendingAppointments, int aisUserId, string compName, string clientId) {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPendingAppointments|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetPendingAppointments(pendingAppointments, aisUserId, compName, clientId);

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPendingAppointments|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Takes no arguments and returns the server's XML result for pending appointments, under
        /// the long default timeout.
        /// </summary>
        public System.Xml.XmlElement GetPendingAppointmentsServerResult() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPendingAppointmentsServerResult|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetPendingAppointmentsServerResult();

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPendingAppointmentsServerResult|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Returns the planning sources with the longer default timeout.
        /// </summary>
        public PlanningSource[] GetPlanningSources() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPlanningSources|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
            var result = base.Channel.GetPlanningSources();

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPlanningSources|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }

        /// <summary>
        /// Returns the print column configuration as XML under the long default timeout; the
        /// element is not traced.
        /// </summary>
        public System.Xml.XmlElement GetPrintColumns() {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetPrintColumns|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            (Channel as System.ServiceModel.IClientChannel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
            var result = base.Channel.GetPrintColumns();

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetPrintColumns|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            return result;
        }
    }

