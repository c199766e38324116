/*
 * Synchronizes appointments, holidays, activity labels and patients between the local booking data
 * (through IClickDocDataManager) and the ClickDoc web service (through ClickDocWebCom). Inbound
 * methods pull appointments from ClickDoc, either by row version or by agenda and date range, and
 * map them onto local appointments. They then send one confirmation back with the local and remote
 * id pairs. Outbound methods push or delete locally dirty records and record the confirmations the
 * server returns. Several entry points first call GetCorrelators to learn which local calendars
 * are linked to ClickDoc, and stop when that list is empty. Correlators are cached and may be
 * refreshed by a background task that Dispose cancels and waits for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using valvivex.lib.service;
using EbookingContract;
using EbookingContract.ClickDoc;
using EBooking;
using EBooking.ClickDoc;
using cz.valvivex.com.EBooking;

namespace EBookingServer.ClickDoc
{
    internal class ClickDocManager : IDisposable
    {
        /// <summary>
        /// Trace switch named after the lower-cased class name. Its default value "1" turns on the
        /// entry, exit and error lines that the methods write, unless configuration sets the switch
        /// otherwise.
        /// </summary>
        static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ClickDocManager).Name.ToLowerInvariant(), string.Format("Protokoluje rozhranni {0}", typeof(ClickDocManager)), "1");
        /// <summary>
        /// Separate debug switch, off by default ("0"). It gates only the dumps of whole response
        /// XML in the two segment readers.
        /// </summary>
        static System.Diagnostics.BooleanSwitch ssIntfDebug = new System.Diagnostics.BooleanSwitch(string.Format("{0}Debug", typeof(ClickDocManager).Name.ToLowerInvariant()), string.Format("Protokoluje Debug rozhranni {0}", typeof(ClickDocManager)), "0");

        /// <summary>
        /// Supplies AisDbId, the key for the correlator cache and for every patient lookup through
        /// the G2 loader.
        /// </summary>
        private readonly ILoginInfoServerSide2 loginInfo;

        /// <summary>
        /// Static, so one public-address lookup is shared by all instances. After a failed lookup
        /// it stays null, so the next confirmation tries again.
        /// </summary>
        private static string? publicIP_LastValue;
        /// <summary>
        /// Background correlator refresh started by GetCorrelators. While it is still running no
        /// second refresh is started. Dispose cancels it and waits for it.
        /// </summary>
        private Task? task_GetCorrelators;
        /// <summary>
        /// Replaced each time a refresh task is started. Its token is passed only to
        /// Task.Factory.StartNew.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private IClickDocDataManager clickDocDataManager = null;
        private IClickDocG2PatientsLoader clickDocG2PatientsLoader = null;
        /// <summary>
        /// Configuration and sync state read by the checks: feature flags, the stored appointment
        /// row version, the correlator backup string with its stamp, and consistency-check
        /// progress.
        /// </summary>
        private ClickDocInfo clickDocInfo;
        private ClickDocWebCom clickDocWebCom = null;

        /// <summary>
        /// Stores the collaborators. The single ClickDocWebCom used for every request in this class
        /// is built here from the same clickDocInfo.
        /// </summary>
        public ClickDocManager(IClickDocDataManager dataManagerServer, ClickDocInfo clickDocInfo, IClickDocG2PatientsLoader clickDocG2PatientsLoader, ILoginInfoServerSide2 loginInfo)
        {
            this.clickDocDataManager = dataManagerServer;
            this.clickDocInfo = clickDocInfo;
            this.clickDocG2PatientsLoader = clickDocG2PatientsLoader;
            this.loginInfo = loginInfo;

            clickDocWebCom = new ClickDocWebCom(clickDocInfo);
        }

        /// <summary>
        /// Re-reads appointments from ClickDoc, agenda by agenda, over date windows that grow from
        /// run to run, and applies them through AgendaAppointmentsProcessing. It runs only when
        /// AppConsist_on is set and an AIS start signal has been recorded today. The window comes
        /// from AppConsist_start and AppConsist_checkedto. After processing, the reached end is
        /// stored with ClickDocSetAppConsistStatus. Any exception is logged and ends the run
        /// without storing progress.
        /// </summary>
        public void CheckAppConsistency()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+CheckAppConsistency|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            try
            {
                if (!clickDocInfo.AppConsist_on)
                    return;

                DateTime dtNow = DateTime.Now;
                DateTime? dateTimeStart = null;
                DateTime? dtFrom = null;
                DateTime? dtTo = null;

                // Without an AIS start signal dated today the check waits. A signal from an
                // earlier day counts as no signal.
                var last_AisStartSignal = EBooking.DataManagerServer.GetLastAisStartSignal();
                if (!last_AisStartSignal.HasValue ||
                    last_AisStartSignal.Value.Date != dtNow.Date)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|CheckAppConsistency - Stop, no AIS today|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                    return;
                }

                // A start stamped today while checked-to is still empty is treated as done for
                // today, and the method returns.
                if (clickDocInfo.AppConsist_start.HasValue &&
                    clickDocInfo.AppConsist_start.Value.Date == dtNow.Date &&
                    !clickDocInfo.AppConsist_checkedto.HasValue)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|CheckAppConsistency - Stop, today done|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                    return;
                }

                // First run, with no checked-to yet: the window is today only and the current time
                // becomes the start. Example: at 14:20 the range is today 00:00:00 to 23:59:59,
                // because 24*60*60-1 = 86399 seconds past midnight.
                if (!clickDocInfo.AppConsist_checkedto.HasValue)
                {
                    dateTimeStart = dtNow;
                    dtFrom = dtNow.Date;
                    dtTo = dtFrom.Value.Date.AddSeconds(24 * 60 * 60 - 1);
                }
                else
                {
                    // Continuing run: the window starts the day after checked-to. It ends at the
                    // first of 30, 90 or 360 days after the start date that lies beyond
                    // checked-to. With start day S: checked-to S gives S+1 to S+30. Checked-to
                    // S+30 skips 30, because it is not greater, and gives S+31 to S+90. Checked-to
                    // S+90 gives S+91 to S+360. After that, FirstOrDefault returns 0, dtTo becomes
                    // null and no end_time is sent.
                    dateTimeStart = clickDocInfo.AppConsist_start!;
                    dtFrom = clickDocInfo.AppConsist_checkedto.Value.AddDays(1).Date;
                    var intervals = new List<int> { 30, 90, 360 };
                    int? next_interval = intervals.FirstOrDefault(x => dateTimeStart.Value.Date.AddDays(x) > clickDocInfo.AppConsist_checkedto.Value.Date);
                    if (next_interval != 0)
                        dtTo = dateTimeStart.Value.Date.AddDays((int)next_interval).AddSeconds(24 * 60 * 60 - 1);
                    else
                        dtTo = null;
                }

                // Correlators list the local agenda ids linked to ClickDoc. With none there is
                // nothing to query.
                var correlators = GetCorrelators();
                if (correlators.Agenda_dent_admin_code.Count() == 0)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-CheckAppConsistency - Stop, no ClickDoc calendars found|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                    return;
                }

                var agendaLocalIDs = correlators.Agenda_dent_admin_code;
                // Each agenda's result is appended by allocating a new array and copying both
                // parts, so entries keep agenda order. A failing agenda request is rethrown by
                // GetAgendaAppointmentsSegment and abandons the run before any processing.
                var responseAppSegment = new ClickDocAgendaAppointment[] { };

                foreach (var id in agendaLocalIDs)
                {
                    var segment = GetAgendaAppointmentsSegment(id, dtFrom.Value, dtTo);

                    var responseApps = new ClickDocAgendaAppointment[responseAppSegment.Length + segment.Length];
                    responseAppSegment.CopyTo(responseApps, 0);
                    segment.CopyTo(responseApps, responseAppSegment.Length);
                    responseAppSegment = responseApps;
                }

                // All agendas are handed over together, so ids are resolved in a single batch
                // lookup per kind.
                AgendaAppointmentsProcessing(responseAppSegment);

                // Progress is stored only after processing returns. On continuing runs
                // dateTimeStart keeps the original start. Once the 360-day step is passed, dtTo is
                // null.
                clickDocDataManager.ClickDocSetAppConsistStatus(dateTimeStart, dtTo);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xCheckAppConsistency|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-CheckAppConsistency|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Tells ClickDoc which local id belongs to each remote appointment, in one
        /// AppointmentsConfirmation request for the whole list. Each pair becomes three indexed
        /// form fields. For example, two pairs produce appointments[0][local_id],
        /// appointments[0][remote_id] and appointments[0][extra_info], then the same three with
        /// index 1. When the response reports success, SetConfirmationcheck is called for each
        /// returned pair. Failures are logged and swallowed, so the caller continues either way.
        /// </summary>
        public void ConfirmAppointments(List<AppLocalRemoteIdPair> listAppLocalRemoteIdPair)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+ConfirmAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            try
            {
                // Built once per call and attached to every pair. It holds the machine name, OS,
                // local and public addresses, the Windows user and the local time.
                var extraInfo = this.GetExtraInfoForAppConfirmation();

                var paramsRequest = new List<Tuple<string, string>>();
                int i = 0;
                foreach (var item in listAppLocalRemoteIdPair)
                {
                    paramsRequest.Add(new Tuple<string, string>($"appointments[{i}][local_id]", item.local_appointment_id));
                    paramsRequest.Add(new Tuple<string, string>($"appointments[{i}][remote_id]", item.remote_appointment_id));
                    paramsRequest.Add(new Tuple<string, string>($"appointments[{i}][extra_info]", extraInfo));
                    i++;
                }

                // A null response, or one without success, records nothing locally.
                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.AppointmentsConfirmation, paramsRequest);

                if (responseJobject != null)
                {
                    var respAppGetConfirmation = new ResponseJsonAppGetConfirmation(responseJobject);
                    if (respAppGetConfirmation.Success)
                    {
                        foreach (var item in respAppGetConfirmation.DataItems)
                        {
                            clickDocDataManager.SetConfirmationcheck(item.AppLocalRemoteIdPair);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xConfirmAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+ConfirmAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Pages through ClickDoc appointments in the row-version range between the two bounds,
        /// number_of_items_per_page at a time. After each non-empty page, the lower bound moves to
        /// the highest RowVersion on that page, so the next request starts after it. Example with
        /// bound 100: a page with versions 101 to 150 moves the bound to 150. Pages are
        /// concatenated in request order. The loop ends when a page comes back null or empty. Any
        /// exception discards everything gathered and returns an empty array.
        /// </summary>
        public ClickDocAppointmentRequest[] GetAppointments(int app_previous_row_version, int app_current_row_version, int number_of_items_per_page)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var moreItems = false;
            var result = new ClickDocAppointmentRequest[] { };
            try
            {
                do
                {
                    var appsSegment = GetAppointmentsSegment(app_previous_row_version, app_current_row_version, number_of_items_per_page);

                    if (appsSegment == null ||
                        appsSegment.Count() == 0)
                    {
                        // Setting moreItems to true is what ends the do-while loop.
                        moreItems = true;
                    }
                    else
                    {
                        app_previous_row_version = appsSegment.Max(x => x.RowVersion);

                        var responseApps = new ClickDocAppointmentRequest[result.Length + appsSegment.Length];
                        result.CopyTo(responseApps, 0);
                        appsSegment.CopyTo(responseApps, result.Length);
                        result = responseApps;
                    }
                } while (!moreItems);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                result = result.Take(0).ToArray();
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            return result;
        }

        /// <summary>
        /// Returns the agenda and resource ids linked to ClickDoc. It tries three sources in order:
        /// the cache keyed by AisDbId, the backup string kept in clickDocInfo, and a live request.
        /// A backup is returned at once. When the backup is stale, a background refresh is started
        /// rather than waited for. Without a backup the request is made synchronously. The result
        /// is never null: a failed live request yields an empty ClickDocCorrelators.
        /// </summary>
        public ClickDocCorrelators GetCorrelators()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetCorrelators|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var result = clickDocDataManager.Cache.GetClickDocCorrelators(loginInfo.AisDbId);
            if (result == null)
            {
                var dtSync = DateTime.Now;
                DateTime? dtStamp = clickDocInfo.Correlators_agenda_dtstamp;
                string? correlators = clickDocInfo.Correlators_agenda_backup;

                // Both the stamp and the string must exist for the backup to be used. An empty
                // string is a valid backup and gives an empty agenda list.
                if (dtStamp.HasValue && correlators != null)
                {
                    result = new ClickDocCorrelators(string.IsNullOrEmpty(correlators) ? new List<string>() : correlators.Split(',').ToList());
                    // Staleness limits are 1440*3 minutes (three days) for a non-empty list and
                    // 720 minutes (twelve hours) for an empty one. Example: an empty backup
                    // stamped 13 hours ago is stale and starts a refresh, yet this call still
                    // returns it.
                    if ((correlators.Length > 0 && dtStamp.Value.AddMinutes(1440 * 3) < dtSync) ||
                        (correlators.Length == 0 && dtStamp.Value.AddMinutes(720) < dtSync))
                    {
                        // Perform the correlator sync on background
                        if (task_GetCorrelators == null ||
                            task_GetCorrelators.IsCompleted)
                        {
                            // At most one refresh runs at a time: a new task starts only when none
                            // exists or the previous one has completed. The stale result is not
                            // cached here. Until the task stores its result, each call reads the
                            // backup again and finds the task running.
                            try
                            {
                                cancellationTokenSource = new CancellationTokenSource();
                                // dtSync is captured before the task starts, so the stored stamp
                                // is the request time. The backup string is written first, then
                                // the cache. If GetCorrelatorsInternal fails, neither is written
                                // and the stale backup keeps triggering refresh attempts.
                                task_GetCorrelators = Task.Factory.StartNew(() =>
                                {
                                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetCorrelators-task|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

                                    try
                                    {
                                        var corrs = GetCorrelatorsInternal();
                                        this.clickDocDataManager.SetClickDocCorrelatorsAgenda(string.Join(",", corrs.Agenda_dent_admin_code), dtSync);
                                        clickDocDataManager.Cache.SetClickDocCorrelators(corrs, loginInfo.AisDbId, corrs.Agenda_dent_admin_code.Count() == 0);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetCorrelators-task-GetCorrelatorsInternal|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                                    }

                                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetCorrelators-task|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                                }, cancellationTokenSource.Token);
                            }
                            catch (System.Exception ex)
                            {
                                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetCorrelators-task|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                            }
                        }
                    }
                    else
                    {
                        // A fresh backup is put into the cache, so later calls no longer read
                        // clickDocInfo. The third argument tells whether the agenda list is empty.
                        clickDocDataManager.Cache.SetClickDocCorrelators(result, loginInfo.AisDbId, result.Agenda_dent_admin_code.Count() == 0);
                    }
                }
                else
                {
                    // Perform the correlator sync online synchronously
                    try
                    {
                        // No usable backup: fetch now, then store the list as the backup with the
                        // current stamp, and in the cache. On failure result stays null. It is
                        // replaced below by an empty set that is neither cached nor backed up, so
                        // the next call tries again.
                        result = GetCorrelatorsInternal();
                        this.clickDocDataManager.SetClickDocCorrelatorsAgenda(string.Join(",", result.Agenda_dent_admin_code), dtSync);
                        clickDocDataManager.Cache.SetClickDocCorrelators(result, loginInfo.AisDbId, result.Agenda_dent_admin_code.Count() == 0);
                    }
                    catch (System.Exception ex)
                    {
                        Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetCorrelators-GetCorrelatorsInternal|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                    }
                }

                result ??= new ClickDocCorrelators();
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetCorrelators|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{result.ToString()}");

            return result;
        }

        /// <summary>
        /// Performs the Correlators request and builds the agenda and resource lists from the
        /// response. A null response yields an empty set. Exceptions are logged and rethrown, so
        /// GetCorrelators can tell a failure from an empty answer.
        /// </summary>
        private ClickDocCorrelators GetCorrelatorsInternal()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetCorrelatorsInternal|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var result = new ClickDocCorrelators();
            try
            {
                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.Correlators);

                if (responseJobject != null)
                {
                    var respCorrelators = new ResponseJsonCorrelators(responseJobject);
                    result = new ClickDocCorrelators(respCorrelators.Agenda_dent_admin_code, respCorrelators.Resource_dent_admin_code);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetCorrelatorsInternal|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                throw;
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetCorrelatorsInternal|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            return result;
        }

        /// <summary>
        /// Asks ClickDoc for its current row versions. Returns null both when the response is null
        /// and when the request throws. PerformCheckExternalChanges treats null as a reason to
        /// stop.
        /// </summary>
        private ResponseJsonCurrentRowVersion GetCurrentRowVersion()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetCurrentRowVersion|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            ResponseJsonCurrentRowVersion result = null;
            try
            {
                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.Currentrowversion);

                if (responseJobject != null)
                {
                    result = new ResponseJsonCurrentRowVersion(responseJobject);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetCurrentRowVersion|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetCurrentRowVersion|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            return result;
        }

        /// <summary>
        /// Pulls appointments changed on ClickDoc since the stored App_row_version and applies them
        /// locally. It needs the G2 procedure to be available, at least one linked agenda and a
        /// server version ahead of the stored one. Changes are fetched in pages of 50 and entries
        /// for unlinked calendars are dropped. Each remaining entry is handled as a holiday, a new
        /// appointment or an update. Then the highest row version is stored and new or updated
        /// appointments are confirmed in one request. Data-manager exceptions are not caught here.
        /// </summary>
        public void PerformCheckExternalChanges()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+PerformCheckExternalChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            if (!clickDocG2PatientsLoader.G2procIsAvailable(loginInfo.AisDbId))
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckExternalChanges - Stop, G2 proc. is unavailable|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                return;
            }

            var correlators = GetCorrelators();
            if (correlators.Agenda_dent_admin_code.Count() == 0)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckExternalChanges - Stop, no ClickDoc calendars found|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                return;
            }

            // The stored version is the lower bound and the server's current version the upper
            // bound for every page request.
            var app_previous_row_version = clickDocInfo.App_row_version;
            var responseRowVersion = GetCurrentRowVersion();
            if (responseRowVersion == null)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckExternalChanges - Stop, CurrentRowVersion is null|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                return;
            }

            int app_current_row_version = responseRowVersion.Appointment_current_row_version;
            var numberOfApps = 50;

            // Nothing is fetched when the server is not ahead. For example, stored 120 and current
            // 120 ends the check here.
            if (app_current_row_version > app_previous_row_version)
            {
                ClickDocActivityDef[] clickDocActivities = null;

                var clickDocAppsResponse = GetAppointments(app_previous_row_version, app_current_row_version, numberOfApps);
                var agendaLocalIds = correlators.Agenda_dent_admin_code;
                var appsQueue = new Queue<ClickDocAppointmentRequest>();

                // Entries whose CalendarIdAisFromClickDoc is not an exact string match of a linked
                // agenda code are only traced and dropped.
                foreach (var app in clickDocAppsResponse)
                {
                    if (agendaLocalIds.Contains(app.CalendarIdAisFromClickDoc))
                        appsQueue.Enqueue(app);
                    else
                        Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|PerformCheckExternalChanges - fake appointment found!|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{app.ToString()}");
                }
                // From here on only the kept entries are used, including for the row version
                // stored at the end. A batch made only of dropped entries leaves the stored row
                // version unchanged.
                clickDocAppsResponse = appsQueue.ToArray();

                var appsConfToPush = new List<AppLocalRemoteIdPair>();

                // Entries without an AIS id are resolved to local ids in one batch query by their
                // ClickDoc id. The resulting dictionary is consulted per entry below.
                string[] appIdsClickDocArr = clickDocAppsResponse.Where(rq => String.IsNullOrWhiteSpace(rq.AppointmentIdAis)).Select(rq => rq.AppointmentIdClickDoc).ToArray();
                var appsByClickDoc = this.clickDocDataManager.GetAppointmentsByClickDoc(appIdsClickDocArr);
                foreach (var clDocHoliday in clickDocAppsResponse)
                {
                    // Clickdoc holiday processing
                    var clDocHolidayEQ = clDocHoliday.ToClickDocHoliday();
                    // Entries that convert to a ClickDocHoliday are not treated as appointments.
                    // When the stored holiday with that id differs, it is marked unsynchronized.
                    // An unknown or identical holiday is left alone. Either way the entry is
                    // skipped for appointment handling.
                    if (clDocHolidayEQ != null)
                    {
                        ClickDocHoliday? dbClHoliday = this.clickDocDataManager.GetClickDocHolidayById(clDocHolidayEQ.Id);

                        if (dbClHoliday != null &&
                            !clDocHolidayEQ.Equals(dbClHoliday))
                        {
                            this.clickDocDataManager.MarkClickDocHolidayAsUnsynchronized(clDocHolidayEQ.Id);
                        }

                        continue;
                    }

                    // Activity definitions are loaded lazily, at most once per call, and only when
                    // a non-holiday entry is present.
                    if (clickDocActivities == null)
                        clickDocActivities = clickDocDataManager.GetClickDocActivities();

                    Appointment app = null;
                    var guidApp = System.Guid.Empty;
                    // Local id lookup: first the AIS id parsed as a Guid, otherwise the
                    // ClickDoc-id dictionary. A failed TryGetValue leaves guidApp as Guid.Empty.
                    // app stays null when no id is found or GetAppointmentById returns nothing.
                    if ((!string.IsNullOrWhiteSpace(clDocHoliday.AppointmentIdAis) &&
                                Guid.TryParse(clDocHoliday.AppointmentIdAis, out guidApp))
                                || appsByClickDoc.TryGetValue(clDocHoliday.AppointmentIdClickDoc, out guidApp))
                        app = clickDocDataManager.GetAppointmentById(guidApp);

                    // A new appointment is created only when the calendar id parses as a Guid. Its
                    // id goes into guidApp, so the deletion check below can cancel it in the same
                    // pass. An entry with an unparsable calendar id creates nothing.
                    if (app == null)
                    {
                        Guid guidAgendaAdminCode;
                        if (Guid.TryParse(clDocHoliday.CalendarIdAisFromClickDoc, out guidAgendaAdminCode))
                        {
                            Appointment newApp = clDocHoliday.ToAppointment(clickDocActivities, AppointmentSource.ClickDoc);
                            guidApp = newApp.Id;
                            clickDocDataManager.SetAppointment(newApp, null);
                            clickDocDataManager.MarkAppointmentAsClickDocSynchronized(newApp.Id);
                            appsConfToPush.Add(new AppLocalRemoteIdPair(newApp.Id.ToString(), clDocHoliday.AppointmentIdClickDoc));
                        }
                    }
                    else
                    {
                        // Existing appointment: it is rebuilt from ClickDoc data but keeps the
                        // stored source, except that EBooking becomes ClickDoc. Presence,
                        // participation, cancellation and notification flags are copied from the
                        // stored version. The previous version is passed to SetAppointment
                        // alongside the new one. New and updated appointments alike are marked
                        // synchronized and queued for confirmation.
                        clDocHoliday.AppointmentIdAis = guidApp.ToString();
                        Appointment clHolidayApp = clDocHoliday.ToAppointment(clickDocActivities, app.Source);
                        if (clHolidayApp.Source == AppointmentSource.EBooking)
                            clHolidayApp.Source = AppointmentSource.ClickDoc;

                        // It prevents update AIS appointment data after receive ClickDoc confirm
                        clHolidayApp.PresenceState = app.PresenceState;
                        clHolidayApp.PresenceStateDate = app.PresenceStateDate;
                        clHolidayApp.ParticipationConfirmed = app.ParticipationConfirmed;
                        clHolidayApp.Canceled = app.Canceled;
                        clHolidayApp.ClickDocNotifyOff = app.ClickDocNotifyOff;

                        clickDocDataManager.SetAppointment(clHolidayApp, app);
                        clickDocDataManager.MarkAppointmentAsClickDocSynchronized(clHolidayApp.Id);
                        appsConfToPush.Add(new AppLocalRemoteIdPair(clHolidayApp.Id.ToString(), clDocHoliday.AppointmentIdClickDoc));
                    }

                    // An entry that is Deleted, or has ApprovalStatus Zamitnuto or Zruseno,
                    // cancels the local appointment, including one created moments ago in this
                    // loop. An appointment already canceled locally is not canceled or re-marked.
                    // With app null, cancellation always happens once an id is known.
                    if (guidApp != Guid.Empty &&
                        (clDocHoliday.Deleted ||
                        clDocHoliday.ApprovalStatus == ApprovalStatus.Zamitnuto ||
                        clDocHoliday.ApprovalStatus == ApprovalStatus.Zruseno))
                    {
                        if (app == null || (app != null && !app.Canceled))
                        {
                            clickDocDataManager.CancelAppointment(guidApp, "Objednávka smazána/zamítnuta na straně CLICKDOC.");
                            clickDocDataManager.MarkAppointmentAsClickDocSynchronized(guidApp);
                        }
                    }
                }

                // The highest RowVersion among the kept entries becomes the stored appointment row
                // version. The other two values are passed as null.
                if (clickDocAppsResponse.Count() > 0)
                {
                    int maxRowVer = clickDocAppsResponse.Max(i => i.RowVersion);
                    clickDocDataManager.SetClickDocRowVersions(maxRowVer, null, null);
                }

                // One confirmation request covers all new and updated appointments. Cancellations
                // alone add nothing to it.
                if (appsConfToPush.Count > 0)
                    this.ConfirmAppointments(appsConfToPush);
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckExternalChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Approves a ClickDoc appointment awaiting approval. The ClickDoc id comes from the stored
        /// request of the local appointment. When ClickDoc reports Cekajici or Zamitnuto and
        /// accepts Schvaleno, the local appointment is saved with PreAppointment cleared and marked
        /// synchronized. A status of None leaves everything unchanged; GetAppointmentPendingStatus
        /// returns None on any failure.
        /// </summary>
        public void AcceptClickDocAppForApproval(Guid appId)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+AcceptClickDocAppForApproval|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{appId}");

            var app = new ClickDocAppointmentRequest(clickDocDataManager.GetAppointmentById(appId).ClickDocAppointmentRequest);

            if (!string.IsNullOrEmpty(app.AppointmentIdClickDoc))
            {
                var appStatus = this.GetAppointmentPendingStatus(app.AppointmentIdClickDoc);
                if (appStatus == ApprovalStatus.Cekajici ||
                    appStatus == ApprovalStatus.Zamitnuto)
                {
                    if (this.SetPendingAppointmentStatus(app.AppointmentIdClickDoc, ApprovalStatus.Schvaleno, string.Empty))
                    {
                        // The appointment is read again after the remote change. A copy with the
                        // one flag changed is saved against it, so SetAppointment gets both the
                        // new and the previous state.
                        var appDB = clickDocDataManager.GetAppointmentById(appId);
                        var appEQ = new Appointment(appDB);
                        appEQ.PreAppointment = false;
                        clickDocDataManager.SetAppointment(appEQ, appDB);
                        clickDocDataManager.MarkAppointmentAsClickDocSynchronized(appId);
                    }
                }
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-AcceptClickDocAppForApproval|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Rejects a ClickDoc appointment awaiting approval. Only a remote status of Cekajici
        /// qualifies. After ClickDoc accepts Zamitnuto with the reason, the local appointment is
        /// canceled with a note that includes the reason and marked synchronized. Any other status,
        /// or a failed request, leaves it untouched.
        /// </summary>
        public void RejectClickDocAppForApproval(Guid appId, string reason)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+RejectClickDocAppForApproval|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{appId}|{reason}");

            var app = new ClickDocAppointmentRequest(clickDocDataManager.GetAppointmentById(appId).ClickDocAppointmentRequest);

            if (!string.IsNullOrEmpty(app.AppointmentIdClickDoc))
            {
                var appStatus = this.GetAppointmentPendingStatus(app.AppointmentIdClickDoc);
                if (appStatus == ApprovalStatus.Cekajici)
                {
                    if (this.SetPendingAppointmentStatus(app.AppointmentIdClickDoc, ApprovalStatus.Zamitnuto, reason))
                    {
                        clickDocDataManager.CancelAppointment(appId, "Objednávka zamítnuta na straně EB. " + reason);
                        clickDocDataManager.MarkAppointmentAsClickDocSynchronized(appId);
                    }
                }
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-RejectClickDocAppForApproval|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Pushes local changes for linked calendars: dirty appointments first, then dirty
        /// holidays. Calendars are matched by comparing each calendar Guid's ToString()
        /// (lower-case, hyphenated) with the correlator codes as exact strings.
        /// ProcessDirtyAppointments rethrows its last error after trying every appointment. Nothing
        /// here catches it, so the holiday step is skipped for that run.
        /// </summary>
        public void PerformCheckLocalChanges()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+PerformCheckLocalChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var dbCalendars = clickDocDataManager.GetCalendars();
            var correlators = GetCorrelators();
            if (correlators.Agenda_dent_admin_code.Count() == 0)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckLocalChanges - Stop, no ClickDoc calendars found|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                return;
            }

            var clickDocAgendaAdminCode = correlators.Agenda_dent_admin_code;

            var clDocCalendars = dbCalendars.Where(itm => clickDocAgendaAdminCode.Contains(itm.Id.ToString())).ToArray();
            var dbAgendaGuids = clDocCalendars.Select(x => x.Id).ToArray();

            var dirtyAppointments = GetClickDocDirtyAppointments(dbAgendaGuids);
            ProcessDirtyAppointments(dirtyAppointments);

            var dirtyClickDocHolidays = clickDocDataManager.GetClickDocDirtyHolidays(dbAgendaGuids);
            ProcessDirtyClickDocHolidays(dirtyClickDocHolidays);

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckLocalChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Aligns ClickDoc labels with the local activity definitions that are not yet
        /// synchronized, one request per activity. Without a global activity: an entry with no
        /// ClickDocID is deleted locally; otherwise it is disabled, saved and deleted remotely.
        /// With a global activity: enabled ones are pushed with name and colors, and disabled ones
        /// are deleted locally or remotely depending on ClickDocID. Confirmed pairs are recorded
        /// with SetClickDocConfirmationLabelsCheck. A failed request is logged and the loop goes
        /// on.
        /// </summary>
        public void PerformCheckLocalLabelsChanges()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+PerformCheckLocalLabelsChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var clickDocActivities = clickDocDataManager.GetClickDocActivities();
            AppointmentTypeFaceConverter appTypFacCnv = null;
            foreach (var act in clickDocActivities)
            {
                if (act.IsSync)
                    continue;

                if (act.GlobalActivityID == null)
                {
                    if (String.IsNullOrEmpty(act.ClickDocID))
                    {
                        clickDocDataManager.DeleteClickDocActivity(act.ID);
                        continue;
                    }
                    else
                    {
                        // The activity is disabled and saved before the remote delete, so it stays
                        // disabled even when the request fails.
                        act.IsEnabled = false;
                        clickDocDataManager.SetClickDocActivity(act);

                        var requestParams = new List<Tuple<string, string>>();
                        requestParams.Add(new Tuple<string, string>($"local_label_id[0]", act.ID.ToString()));

                        try
                        {
                            var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.LabelsDelete, requestParams);
                            if (responseJobject != null)
                            {
                                var respConfirmation = new ResponseJsonLabelConfirmation(responseJobject);
                                foreach (var itm in respConfirmation.LabelLocalRemoteIdPair)
                                {
                                    clickDocDataManager.SetClickDocConfirmationLabelsCheck(itm);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xPerformCheckLocalLabelsChanges-LabelsDelete|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                            System.Diagnostics.Trace.WriteLine(ex.ToString());
                        }
                    }
                }
                else
                {
                    // The converter is created when the first activity with a global activity is
                    // reached, and reused after that.
                    if (appTypFacCnv == null)
                        appTypFacCnv = new EBooking.ClickDoc.AppointmentTypeFaceConverter();

                    if (act.IsEnabled)
                    {
                        var requestParams = new List<Tuple<string, string>>();
                        // The remote id is sent empty and the local id identifies the label. The
                        // name is trimmed, and both colors are derived from the one global
                        // activity color.
                        requestParams.Add(new Tuple<string, string>($"labels[0][remote_label_id]", ""));
                        requestParams.Add(new Tuple<string, string>($"labels[0][local_label_id]", act.ID.ToString()));
                        requestParams.Add(new Tuple<string, string>($"labels[0][name]", act.GlobalActivity.Label.Trim()));
                        requestParams.Add(new Tuple<string, string>($"labels[0][background_color]", appTypFacCnv.GetClickDocColorByEBAppColor(act.GlobalActivity.Color)));
                        requestParams.Add(new Tuple<string, string>($"labels[0][text_color]", appTypFacCnv.GetClickDocColorByEBAppTextColor(act.GlobalActivity.Color)));
                        requestParams.Add(new Tuple<string, string>($"labels[0][deleted]", "0"));

                        try
                        {
                            var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.LabelsPush, requestParams);
                            if (responseJobject != null)
                            {
                                var respConfirmation = new ResponseJsonLabelConfirmation(responseJobject);
                                foreach (var itm in respConfirmation.LabelLocalRemoteIdPair)
                                {
                                    clickDocDataManager.SetClickDocConfirmationLabelsCheck(itm);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xPerformCheckLocalLabelsChanges-LabelsPush|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                            System.Diagnostics.Trace.WriteLine(ex.ToString());
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(act.ClickDocID))
                        {
                            clickDocDataManager.DeleteClickDocActivity(act.ID);
                        }
                        else
                        {
                            var requestParams = new List<Tuple<string, string>>();
                            requestParams.Add(new Tuple<string, string>($"local_label_id[0]", act.ID.ToString()));

                            try
                            {
                                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.LabelsDelete, requestParams);
                                if (responseJobject != null)
                                {
                                    var respConfirmation = new ResponseJsonLabelConfirmation(responseJobject);
                                    foreach (var itm in respConfirmation.LabelLocalRemoteIdPair)
                                    {
                                        clickDocDataManager.SetClickDocConfirmationLabelsCheck(itm);
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xPerformCheckLocalLabelsChanges-LabelsDelete|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                            }
                        }
                    }
                }
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckLocalLabelsChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Sends unsynchronized patients to ClickDoc in three groups. Active ones are pushed.
        /// Inactive ones with a ClickDoc id are deleted remotely. Inactive ones without one are
        /// marked confirmed locally without any request. Push and delete go in batches of at most
        /// 50, and every confirmed pair in a response is recorded with
        /// SetClickDocConfirmationPatientsCheck. A failed batch is logged and the next one still
        /// goes. An exception while loading patients ends the method.
        /// </summary>
        public void PerformCheckLocalPatientsChanges()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+PerformCheckLocalPatientsChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            List<Tuple<string, string>> requestParams = new List<Tuple<string, string>>();
            var paramsCount = 0;
            try
            {
                var patients = clickDocDataManager.GetClickDocUnSyncPatients();
                var setForSync = patients.Where(itm => itm.Active).ToArray();
                var setForSyncProcessed = patients.Where(itm => !itm.Active && !string.IsNullOrEmpty(itm.ClickDocId)).ToArray();
                var setForSyncNotExist = patients.Where(itm => !itm.Active && string.IsNullOrEmpty(itm.ClickDocId)).ToArray();

                // paramsCount is both the index within the batch and the batch size. Example with
                // 120 active patients: requests go after patients 50, 100 and 120, indexed 0 to
                // 49, 0 to 49 and 0 to 19. The last patient always triggers a send, so the shared
                // list is empty when the delete loop starts.
                for (int i = 0; i < setForSync.Length; i++)
                {
                    requestParams.AddRange(setForSync[i].GenerateClickDocParamsRequest(paramsCount));
                    paramsCount++;
                    if (paramsCount >= 50 ||
                        i == setForSync.Length - 1)
                    {
                        // Send for sync
                        try
                        {
                            var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.PersonsPush, requestParams);
                            if (responseJobject != null)
                            {
                                var respConfirmation = new ResponseJsonPatientConfirmation(responseJobject);
                                foreach (var itm in respConfirmation.PatientLocalRemoteIdPair)
                                {
                                    clickDocDataManager.SetClickDocConfirmationPatientsCheck(itm);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xPerformCheckLocalPatientsChanges-PersonsPush|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                            System.Diagnostics.Trace.WriteLine(ex.ToString());
                        }
                        finally
                        {
                            // Reset in finally, so a failed batch is dropped rather than resent
                            // with the next one, and indexing starts again at 0.
                            paramsCount = 0;
                            requestParams.Clear();
                        }
                    }
                }

                // Deletion sends only the local person id, with the same batching rules as the
                // push.
                for (int i = 0; i < setForSyncProcessed.Length; i++)
                {
                    requestParams.Add(new Tuple<string, string>($"local_person_id[{paramsCount}]", setForSyncProcessed[i].AisId));
                    paramsCount++;
                    if (paramsCount >= 50 ||
                        i == setForSyncProcessed.Length - 1)
                    {
                        // Send for delete
                        try
                        {
                            var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.PersonsDelete, requestParams);
                            if (responseJobject != null)
                            {
                                var respConfirmation = new ResponseJsonPatientConfirmation(responseJobject);
                                foreach (var itm in respConfirmation.PatientLocalRemoteIdPair)
                                {
                                    clickDocDataManager.SetClickDocConfirmationPatientsCheck(itm);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xPerformCheckLocalPatientsChanges-PersonsDelete|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                            System.Diagnostics.Trace.WriteLine(ex.ToString());
                        }
                        finally
                        {
                            paramsCount = 0;
                            requestParams.Clear();
                        }
                    }
                }

                for (int i = 0; i < setForSyncNotExist.Length; i++)
                {
                    // The patient doesn't exist on ClickDoc server => set it as sync
                    var paLR = new PatientLocalRemoteIdPair(setForSyncNotExist[i].AisId, setForSyncNotExist[i].ClickDocId);
                    clickDocDataManager.SetClickDocConfirmationPatientsCheck(paLR);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xPerformCheckLocalPatientsChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-PerformCheckLocalPatientsChanges|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Links appointments that have no known patient to a patient found by the Rc value in
        /// their ClickDoc request. Runs only when AppPat_automatch_on is set, the G2 procedure is
        /// available and linked agendas exist. For each match it records an event, then saves a
        /// copy with that patient, the patient name as label and WebSynchronized cleared.
        /// Appointments without a request or Rc, or whose Rc finds no patient, are left alone. Any
        /// exception ends the whole run.
        /// </summary>
        public void AppPatientAutoMatch()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+AppPatientAutoMatch|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            try
            {
                if (!clickDocInfo.AppPat_automatch_on)
                    return;

                if (!clickDocG2PatientsLoader.G2procIsAvailable(loginInfo.AisDbId))
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-AppPatientAutoMatch - Stop, G2 proc. is unavailable|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                    return;
                }

                var correlators = GetCorrelators();
                if (correlators.Agenda_dent_admin_code.Count() == 0)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-AppPatientAutoMatch - Stop, no ClickDoc calendars found|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                    return;
                }

                // Correlator codes must parse as Guids here. One that does not throws
                // FormatException, and the outer catch ends the run.
                var clinicIds = correlators.Agenda_dent_admin_code.Select(item => new Guid(item)).ToArray();
                // The window runs from 14 days back to 180 months (15 years) ahead.
                var dtFrom = DateTime.Now.AddDays(-14);
                var dtTo = DateTime.Now.AddMonths(180);

                var appWOPatientId = clickDocDataManager.GetAppointmentsWithUnknownPatientFilter(clinicIds, dtFrom, dtTo);
                // Canceled appointments, and those whose Source is neither EBooking nor ClickDoc,
                // are excluded.
                appWOPatientId = appWOPatientId
                    .Where(app => !app.Canceled &&
                                   (app.Source == AppointmentSource.EBooking ||
                                    app.Source == AppointmentSource.ClickDoc)).ToArray();
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|AppPatientAutoMatch - apps count|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{appWOPatientId.Count().ToString()}");
                foreach (var app in appWOPatientId)
                {
                    var clickDocApp = app.ClickDocAppointmentRequest;
                    if (clickDocApp != null)
                    {
                        var clickDocAppRequest = new ClickDocAppointmentRequest(clickDocApp);
                        var patientRC = clickDocAppRequest.Rc;
                        if (!string.IsNullOrEmpty(patientRC))
                        {
                            var patientId = this.clickDocG2PatientsLoader.GetPatientIdByRc(this.loginInfo.AisDbId, patientRC);
                            if (!string.IsNullOrEmpty(patientId))
                            {
                                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|AppPatientAutoMatch - patient found|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{app.Id}|rc:{patientRC}|aisId:{patientId}");
                                // appDB keeps the unchanged state and is passed to SetAppointment
                                // as the previous version. appEQ receives the patient.
                                var appDB = new Appointment(app);
                                var appEQ = new Appointment(app);
                                var patientsEQ = this.clickDocG2PatientsLoader.GetPatientsInfoVector(this.loginInfo.AisDbId, new[] { patientId });
                                if (patientsEQ.Length != 0)
                                {
                                    appEQ.WebSynchronized = false;
                                    appEQ.Patients = new List<Patient> { patientsEQ.First() };
                                    appEQ.Label = patientsEQ.First().Name;
                                    // The event is written before the appointment is saved. If
                                    // SetAppointment then throws, the event stays and the loop
                                    // ends.
                                    var evNew = new EventData
                                    {
                                        Id = System.Guid.NewGuid(),
                                        EventTypeId = System.Guid.Parse("477060cf-f5e8-4935-9e14-c435387f1e13"),
                                        SourceType = "appointment",
                                        SourceId = appDB.Id,
                                        Time = System.DateTime.Now.ToString(),
                                    };
                                    clickDocDataManager.SetEvents(new[] { evNew });

                                    this.clickDocDataManager.SetAppointment(appEQ, appDB);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xAppPatientAutoMatch|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-AppPatientAutoMatch|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Applies appointments listed by agenda to local data. Local patient and appointment ids
        /// are resolved in two batch lookups, holiday entries are skipped and labels are mapped to
        /// local activities. Each entry then creates a new appointment, updates an existing one
        /// when ClickDoc holds a newer and different version, or cancels it when deleted or marked
        /// Zamitnuto or Zruseno. New and updated appointments are confirmed in one request at the
        /// end.
        /// </summary>
        private void AgendaAppointmentsProcessing(ClickDocAgendaAppointment[] agendaApps)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+AgendaAppointmentsProcessing|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            ClickDocActivityDef[] clickDocActivities = null;
            var appsConfToPush = new List<AppLocalRemoteIdPair>();

            string[] appIdsClickDocArr = agendaApps.Where(rq => String.IsNullOrWhiteSpace(rq.AppointmentIdAis)).Select(rq => rq.AppointmentIdClickDoc).ToArray();
            var appsByClickDoc = this.clickDocDataManager.GetAppointmentsByClickDoc(appIdsClickDocArr);

            string[] patIdsClickDocArr = agendaApps.Where(rq => String.IsNullOrWhiteSpace(rq.PatientIdAis)).Select(rq => rq.PatientIdClickDoc).ToArray();
            var patsByClickDoc = this.clickDocDataManager.GetClickDocPatientsByClDoc(patIdsClickDocArr);

            foreach (var app in agendaApps)
            {
                // PatientIdAis is filled from the batch result when a local patient has the same
                // ClickDoc id. The match is a linear search per entry and runs before the holiday
                // check.
                var pat = patsByClickDoc.Where(x => x.ClickDocId == app.PatientIdClickDoc).FirstOrDefault();
                if (pat != null)
                {
                    app.PatientIdAis = pat.AisId;
                }

                // Skip holidays from AgendaList
                if (app.NoteClickDoc.StartsWith(ClickDocHoliday.ClickDocHoliday_NotePrefix()))
                    continue;

                if (clickDocActivities == null)
                    clickDocActivities = clickDocDataManager.GetClickDocActivities();

                // LabelIdAis is set only when a local activity carries the entry's ClickDoc label
                // id; otherwise the entry keeps its own value.
                var label = clickDocActivities.Where(x => x.ClickDocID == app.LabelIdClickDoc).FirstOrDefault();
                if (label != null)
                    app.LabelIdAis = label.ID.ToString();

                Appointment appEb = null;
                var guidApp = System.Guid.Empty;
                // Same two-step id resolution as in PerformCheckExternalChanges: the parsed AIS
                // id, then the ClickDoc-id dictionary, with Guid.Empty when neither matches.
                if ((!string.IsNullOrWhiteSpace(app.AppointmentIdAis) &&
                            Guid.TryParse(app.AppointmentIdAis, out guidApp))
                            || appsByClickDoc.TryGetValue(app.AppointmentIdClickDoc, out guidApp))
                    appEb = clickDocDataManager.GetAppointmentById(guidApp);

                if (appEb == null)
                {
                    // New appointments are created only for entries with a calendar id. No Guid
                    // parse of that id happens here.
                    if (app.CalendarIdAis != null)
                    {
                        Appointment newApp = app.ToAppointment(clickDocActivities, AppointmentSource.ClickDoc);
                        guidApp = newApp.Id;
                        clickDocDataManager.SetAppointment(newApp, null);
                        clickDocDataManager.MarkAppointmentAsClickDocSynchronized(newApp.Id);
                        appsConfToPush.Add(new AppLocalRemoteIdPair(newApp.Id.ToString(), app.AppointmentIdClickDoc));
                    }
                }
                else
                {
                    app.AppointmentIdAis = guidApp.ToString();
                    Appointment clHolidayApp = app.ToAppointment(clickDocActivities, appEb.Source);

                    // Update only when AppsEqual finds a difference and the incoming RowVersion is
                    // strictly greater than the stored one; both versions are read from the
                    // ClickDoc requests. Example: stored 40 and incoming 40 is skipped even when
                    // fields differ, while incoming 41 with a changed note is applied. Skipped
                    // entries are not confirmed.
                    if (!this.AppsEqual(clHolidayApp, appEb) &&
                        new ClickDocAppointmentRequest(appEb.ClickDocAppointmentRequest).RowVersion < new ClickDocAppointmentRequest(clHolidayApp.ClickDocAppointmentRequest).RowVersion)
                    {
                        // It prevents update AIS appointment data after receive ClickDoc confirm
                        // It prevents update appointment from agenda listing by the same appointment from appointment listing
                        if (clHolidayApp.Source == AppointmentSource.EBooking)
                            clHolidayApp.Source = AppointmentSource.ClickDoc;
                        clHolidayApp.PresenceState = appEb.PresenceState;
                        clHolidayApp.PresenceStateDate = appEb.PresenceStateDate;
                        clHolidayApp.ParticipationConfirmed = appEb.ParticipationConfirmed;
                        clHolidayApp.Canceled = appEb.Canceled;
                        clHolidayApp.ClickDocNotifyOff = appEb.ClickDocNotifyOff;

                        clickDocDataManager.SetAppointment(clHolidayApp, appEb);
                        clickDocDataManager.MarkAppointmentAsClickDocSynchronized(clHolidayApp.Id);
                        appsConfToPush.Add(new AppLocalRemoteIdPair(clHolidayApp.Id.ToString(), app.AppointmentIdClickDoc));
                    }
                }

                // The cancellation check runs whether or not the entry was applied above, with the
                // same rule as in PerformCheckExternalChanges.
                if (guidApp != Guid.Empty &&
                    (app.Deleted ||
                    app.ApprovalStatus == ApprovalStatus.Zamitnuto ||
                    app.ApprovalStatus == ApprovalStatus.Zruseno))
                {
                    if (appEb == null || (appEb != null && !appEb.Canceled))
                    {
                        this.clickDocDataManager.CancelAppointment(guidApp, "Objednávka smazána/zamítnuta na straně CLICKDOC.");
                        this.clickDocDataManager.MarkAppointmentAsClickDocSynchronized(guidApp);
                    }
                }
            }

            if (appsConfToPush.Count > 0)
                this.ConfirmAppointments(appsConfToPush);

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-AgendaAppointmentsProcessing|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Field-by-field comparison used to detect real changes. Activity is compared trimmed and
        /// Color by its string form. Patients, Source, Canceled, PresenceState and any field not
        /// listed are ignored. A null argument gives false, so a missing appointment counts as
        /// different.
        /// </summary>
        private bool AppsEqual(Appointment app1, Appointment app2)
        {
            if (app1 == null || app2 == null)
                return false;

            if (app1.Activity.Trim() == app2.Activity.Trim() &&
                app1.BeginTime.Equals(app2.BeginTime) &&
                app1.CalendarId == app2.CalendarId)
            {
                if (app1.Color.ToString() == app2.Color.ToString() &&
                    app1.Date == app2.Date &&
                    app1.Duration == app2.Duration &&
                    app1.EndTime == app2.EndTime &&
                    app1.Id == app2.Id &&
                    app1.Label == app2.Label &&
                    app1.MaxPatientNum == app2.MaxPatientNum &&
                    app1.Note == app2.Note &&
                    app1.PreAppointment == app2.PreAppointment)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requests all appointments of one agenda from dtFrom, and up to dtTo when given, in the
        /// format yyyy-MM-dd HH:mm:ss. The JSON reply becomes XML under a responseParamJson root.
        /// Each data element becomes a ClickDocAgendaAppointment tagged with the agenda id as a
        /// Guid, or with null when the id is not a Guid. Unparsable JSON gives an empty result.
        /// Other failures, including a null response, are rethrown to CheckAppConsistency.
        /// </summary>
        private ClickDocAgendaAppointment[] GetAgendaAppointmentsSegment(string agenda_local_id, DateTime dtFrom, DateTime? dtTo)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetAgendaAppointmentsSegment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{agenda_local_id}|{dtFrom}|{(dtTo.HasValue ? dtTo.ToString() : "")}");

            var response = new Queue<ClickDocAgendaAppointment>();

            var data = new List<Tuple<string, string>>();
            data.Add(new Tuple<string, string>("agenda_local_id", agenda_local_id));
            data.Add(new Tuple<string, string>("start_time", dtFrom.ToString("yyyy-MM-dd HH:mm:ss")));
            if (dtTo.HasValue)
            {
                data.Add(new Tuple<string, string>("end_time", dtTo.Value.ToString("yyyy-MM-dd HH:mm:ss")));
            }
            try
            {
                var responseJObject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.ListByAgenda, data);

                System.Xml.XmlDocument responsecontent;
                try
                {
                    responsecontent = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(responseJObject.ToString(), "responseParamJson");
                }
                catch (Newtonsoft.Json.JsonReaderException ex)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetAgendaAppointmentsSegment.DeserializeXmlNode|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{ex}");
                    // An empty document with only the root makes SelectNodes find nothing, so an
                    // empty array is returned instead of failing. With XmlResolver null the
                    // document resolves no external resources.
                    responsecontent = new System.Xml.XmlDocument { XmlResolver = null };
                    responsecontent.AppendChild(responsecontent.CreateElement("responseParamJson"));
                }

                Trace.WriteLineIf(ClickDocManager.ssIntfDebug.Enabled, responsecontent.OuterXml);

                // Json.NET turns a JSON array named data into repeated data elements, so n
                // appointments yield n records, and a single object yields one.
                var records = responsecontent.SelectNodes("responseParamJson/data");
                foreach (System.Xml.XmlElement item in records)
                {
                    Guid? guidAgenda = null;
                    Guid tmpGuid;
                    if (Guid.TryParse(agenda_local_id, out tmpGuid))
                        guidAgenda = tmpGuid;
                    var appForEnqueue = new ClickDocAgendaAppointment(guidAgenda, item);
                    response.Enqueue(appForEnqueue);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetAgendaAppointmentsSegment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                throw;
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetAgendaAppointmentsSegment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{response.Count()}");

            return response.ToArray();
        }

        /// <summary>
        /// Reads the remote approval status of one appointment by its ClickDoc id. Returns
        /// ApprovalStatus.None when the response is null, reports no success, or the request
        /// throws. Errors go only to the trace.
        /// </summary>
        private ApprovalStatus GetAppointmentPendingStatus(string appClickDocId)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetAppointmentPendingStatus|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{appClickDocId}");

            var pendingStatus = ApprovalStatus.None;
            var data = new List<Tuple<string, string>>();
            data.Add(new Tuple<string, string>("AppClickDocId", appClickDocId));

            try
            {
                var responseJObject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.GetAppointmentPendingStatus, data);
                if (responseJObject != null)
                {
                    var respConfirmation = new ResponseJsonAppGetPendingStatus(responseJObject);
                    if (respConfirmation.Success)
                    {
                        pendingStatus = respConfirmation.ApprovalStatus;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetAppointmentPendingStatus|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{ex}");
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetAppointmentPendingStatus|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{pendingStatus}");

            return pendingStatus;
        }

        /// <summary>
        /// Sends a new approval status for one ClickDoc appointment as the enum's integer value.
        /// The reason is added only for Zamitnuto. Returns true only when the response reports
        /// success; exceptions are logged and give false.
        /// </summary>
        private bool SetPendingAppointmentStatus(string appClickDocId, ApprovalStatus approvalStatus, string reason)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+SetPendingAppointmentStatus|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{appClickDocId}|{reason}");

            var res = false;
            var data = new List<Tuple<string, string>>();
            data.Add(new Tuple<string, string>("AppClickDocId", appClickDocId));
            data.Add(new Tuple<string, string>("approval", ((int)approvalStatus).ToString()));
            if (approvalStatus == ApprovalStatus.Zamitnuto)
                data.Add(new Tuple<string, string>("reason", reason));

            try
            {
                var responseJObject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.SetAppointmentPendingStatus, data);
                if (responseJObject != null)
                {
                    var respConfirmation = new ResponseJsonAppSetPendingStatus(responseJObject);
                    if (respConfirmation.Success)
                    {
                        res = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xSetPendingAppointmentStatus|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{ex}");
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-SetPendingAppointmentStatus|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{res}");

            return res;
        }

        /// <summary>
        /// Requests one page of appointments by row-version range, sent as a JSON body instead of
        /// form fields. Parsing follows the same JSON-to-XML path as GetAgendaAppointmentsSegment,
        /// with each data element becoming a ClickDocAppointmentRequest. A null response or any
        /// other failure is rethrown to GetAppointments.
        /// </summary>
        private ClickDocAppointmentRequest[] GetAppointmentsSegment(int app_previous_row_version, int app_current_row_version, int number_of_items_per_page)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var appsQueue = new Queue<ClickDocAppointmentRequest>();

            try
            {
                var jData = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    app_previous_row_version = app_previous_row_version,
                    app_current_row_version = app_current_row_version,
                    number_of_items_per_page = number_of_items_per_page
                });

                var responseJObject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.AppointmentsGet, null, jData);
                System.Xml.XmlDocument responsecontent;
                try
                {
                    responsecontent = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(responseJObject.ToString(), "responseParamJson");
                }
                catch (Newtonsoft.Json.JsonReaderException ex)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|GetAppointments.DeserializeXmlNode|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{ex}");
                    responsecontent = new System.Xml.XmlDocument { XmlResolver = null };
                    responsecontent.AppendChild(responsecontent.CreateElement("responseParamJson"));
                }

                Trace.WriteLineIf(ClickDocManager.ssIntfDebug.Enabled, responsecontent.OuterXml);

                var records = responsecontent.SelectNodes("responseParamJson/data");
                foreach (System.Xml.XmlElement item in records)
                {
                    var appForEnqueue = new ClickDocAppointmentRequest(item);
                    appsQueue.Enqueue(appForEnqueue);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                throw;
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            return appsQueue.ToArray();
        }

        /// <summary>
        /// Loads the dirty appointments of the given calendars and wraps each in
        /// AppointmentToClickDoc, keeping the data manager's order.
        /// </summary>
        private AppointmentToClickDoc[] GetClickDocDirtyAppointments(Guid[] clickDocCalendars)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetClickDocDirtyAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var appointmentsToClickDoc = new Queue<AppointmentToClickDoc>();
            var dirtyAppointments = clickDocDataManager.GetClickDocDirtyAppointments(clickDocCalendars);
            foreach (var itm in dirtyAppointments.ToArray())
            {
                var dirtyAppointment = new AppointmentToClickDoc(itm);
                appointmentsToClickDoc.Enqueue(dirtyAppointment);
            }
         
            var result = appointmentsToClickDoc.ToArray();
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetClickDocDirtyAppointments|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
            return result;
        }

        /// <summary>
        /// Deletes one canceled appointment on ClickDoc by its local id. Items confirmed as deleted
        /// are marked synchronized and confirmed with their id pair. A "not found" message, matched
        /// case-insensitively, on an item or on the whole response also marks the appointment
        /// synchronized. Any other outcome leaves it dirty. Exceptions are logged and swallowed.
        /// </summary>
        private void ProcessDeleteDirtyAppointment(AppointmentToClickDoc dirtyAppointment)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+ProcessDeleteDirtyAppointment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            try
            {
                var paramsRequest = new List<Tuple<string, string>>();
                paramsRequest.Add(new Tuple<string, string>($"local_appointment_id[0]", dirtyAppointment.Id.ToString()));

                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.DeleteAppointments, paramsRequest);
                if (responseJobject != null)
                {
                    var respConfirmation = new ResponseJsonAppDeleteConfirmation(responseJobject);
                    if (respConfirmation.Success)
                    {
                        foreach (var item in respConfirmation.DataItems)
                        {
                            if (item.Deleted_state)
                            {
                                clickDocDataManager.MarkAppointmentAsClickDocSynchronized(new Guid(item.Local_appointment_id));
                                ConfirmAppointments(new List<AppLocalRemoteIdPair> { item.AppLocalRemoteIdPair });
                            }
                            else if (item.Message != null && item.Message.ToUpper().Contains("NOT FOUND"))
                            {
                                clickDocDataManager.MarkAppointmentAsClickDocSynchronized(dirtyAppointment.Id);
                            }
                        }
                    }
                    else
                    {
                        if (respConfirmation.Message != null && respConfirmation.Message.ToUpper().Contains("NOT FOUND"))
                        {
                            clickDocDataManager.MarkAppointmentAsClickDocSynchronized(dirtyAppointment.Id);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xProcessDeleteDirtyAppointment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-ProcessDeleteDirtyAppointment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Same delete flow as ProcessDeleteDirtyAppointment, for a holiday. Confirmations go
        /// through SetClickDocHolidaysConfirmationCheck. A "not found" answer records a pair with
        /// an empty remote id. No confirmation request is sent back.
        /// </summary>
        private void ProcessDeleteDirtyClickDocHoliday(ClickDocHoliday dirtyClickDocHoliday)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+ProcessDeleteDirtyClickDocHoliday|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            try
            {
                var paramsRequest = new List<Tuple<string, string>>();
                paramsRequest.Add(new Tuple<string, string>($"local_appointment_id[0]", dirtyClickDocHoliday.Id.ToString()));

                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.DeleteAppointments, paramsRequest);
                if (responseJobject != null)
                {
                    var respConfirmation = new ResponseJsonHolidayDeleteConfirmation(responseJobject);
                    if (respConfirmation.Success)
                    {
                        foreach (var item in respConfirmation.DataItems)
                        {
                            if (item.Deleted_state)
                            {
                                clickDocDataManager.SetClickDocHolidaysConfirmationCheck(item.HolidayLocalRemoteIdPair);
                            }
                            else if (item.Message != null && item.Message.ToUpper().Contains("NOT FOUND"))
                            {
                                clickDocDataManager.SetClickDocHolidaysConfirmationCheck(new HolidayLocalRemoteIdPair(dirtyClickDocHoliday.Id.ToString(), string.Empty));
                            }
                        }
                    }
                    else
                    {
                        if (respConfirmation.Message != null && respConfirmation.Message.ToUpper().Contains("NOT FOUND"))
                        {
                            clickDocDataManager.SetClickDocHolidaysConfirmationCheck(new HolidayLocalRemoteIdPair(dirtyClickDocHoliday.Id.ToString(), string.Empty));
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xProcessDeleteDirtyClickDocHoliday|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-ProcessDeleteDirtyClickDocHoliday|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Canceled dirty appointments are deleted remotely and the rest are pushed. One failure
        /// does not stop the loop: the last exception is rethrown only after every item was tried.
        /// </summary>
        private void ProcessDirtyAppointments(AppointmentToClickDoc[] dirtyAppointments)
        {
            ClickDocActivityDef[] clickDocActivities = null;
            Exception exLastError = null;
            foreach (var dirtyAppointment in dirtyAppointments)
            {
                if (dirtyAppointment.Canceled)
                {
                    ProcessDeleteDirtyAppointment(dirtyAppointment);
                    continue;
                }

                try
                {
                    if (clickDocActivities == null)
                        clickDocActivities = clickDocDataManager.GetClickDocActivities();

                    // markAppAsDeleted is false here, since canceled appointments already took the
                    // delete path.
                    ProcessExistingDirtyAppointment(dirtyAppointment, clickDocActivities, false);
                    // During ProcessExistingDirtyAppointment the Appointment dirty appointment is changed (eg.: patient autofilling, ClickDoc appointment IDs from push changed, etc.).
                    var currAppItem = clickDocDataManager.GetAppointmentById(dirtyAppointment.Id);
                    // dirtyAppointment.Appointment is the snapshot loaded with the dirty list. Any
                    // difference from the stored appointment, or a missing stored appointment,
                    // puts it back to unsynchronized. The next PerformCheckLocalChanges then
                    // pushes it again.
                    if (!this.AppsEqual(currAppItem, dirtyAppointment.Appointment))
                    {
                        clickDocDataManager.MarkAppointmentAsClickDocUnSynchronized(dirtyAppointment.Id);
                    }
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"Failure during ProcessDirtyAppointment {dirtyAppointment}");
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                    exLastError = ex;
                }
            }

            if (exLastError != null)
                throw exLastError;
        }

        /// <summary>
        /// Holidays follow the same split as appointments, but errors are only logged, never
        /// rethrown.
        /// </summary>
        private void ProcessDirtyClickDocHolidays(ClickDocHoliday[] clickDocHolidays)
        {
            foreach (var clickDocHoliday in clickDocHolidays)
            {
                if (clickDocHoliday.Canceled)
                {
                    ProcessDeleteDirtyClickDocHoliday(clickDocHoliday);
                    continue;
                }

                try
                {
                    ProcessUpdateDirtyClickDocHoliday(clickDocHoliday);
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"Failure during ProcessDirtyClickDocHolidays {clickDocHoliday}");
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Pushes one appointment to ClickDoc. UpdateDirtyAppPatient fills in the first patient
        /// before the parameters are built. That call is outside the try, so its exceptions reach
        /// ProcessDirtyAppointments. Each item reported as synced is marked synchronized and
        /// confirmed in its own request. A failed or unsuccessful push leaves the appointment
        /// dirty, and request errors are swallowed.
        /// </summary>
        private void ProcessExistingDirtyAppointment(AppointmentToClickDoc dirtyAppointment, ClickDocActivityDef[] clickDocActivities, bool markAppAsDeleted)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+ProcessExistingDirtyAppointment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            UpdateDirtyAppPatient(ref dirtyAppointment);

            try
            {
                var paramsRequest = dirtyAppointment.GenerateClickDocParamsRequest(clickDocActivities, markAppAsDeleted);

                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.PushAppointments, paramsRequest);
                if (responseJobject != null)
                {
                    var respConfirmation = new ResponseJsonAppPushConfirmation(responseJobject);
                    if (respConfirmation.Success)
                    {
                        foreach (var item in respConfirmation.DataItems)
                        {
                            if (item.Sync_state)
                            {
                                clickDocDataManager.MarkAppointmentAsClickDocSynchronized(new Guid(item.Local_appointment_id));
                                ConfirmAppointments(new List<AppLocalRemoteIdPair> { item.AppLocalRemoteIdPair });
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xProcessExistingDirtyAppointment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-ProcessExistingDirtyAppointment|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Pushes one holiday through the same PushAppointments request as appointments. Items
        /// reported as synced are recorded with SetClickDocHolidaysConfirmationCheck, and no
        /// confirmation is sent.
        /// </summary>
        private void ProcessUpdateDirtyClickDocHoliday(ClickDocHoliday dirtyClickDocHoliday)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+ProcessUpdateDirtyClickDocHoliday|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            try
            {
                var paramsRequest = dirtyClickDocHoliday.GenerateClickDocParamsRequest();

                var responseJobject = clickDocWebCom.SendRequest(ClickDocWebCom.WebReqType.PushAppointments, paramsRequest);
                if (responseJobject != null)
                {
                    var respConfirmation = new ResponseJsonHolidayPushConfirmation(responseJobject);
                    if (respConfirmation.Success)
                    {
                        foreach (var item in respConfirmation.DataItems)
                        {
                            if (item.Sync_state)
                            {
                                clickDocDataManager.SetClickDocHolidaysConfirmationCheck(item.HolidayLocalRemoteIdPair);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xProcessUpdateDirtyClickDocHoliday|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-ProcessUpdateDirtyClickDocHoliday|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Fills in name, birth date and contacts of the appointment's first patient before the
        /// push. Nothing happens without a first patient that has a PatientAisId. Data comes from
        /// the local ClickDoc patient table unless Pats_sync_mode is NONE. The G2 loader is asked
        /// when that yields nothing or an empty last name. Changes are made on the patient object
        /// itself, which the caller's appointment also holds.
        /// </summary>
        private void UpdateDirtyAppPatient(ref AppointmentToClickDoc dirtyAppointment)
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+UpdateDirtyAppPatient|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            if (dirtyAppointment == null ||
                dirtyAppointment.Appointment.Patients == null ||
                dirtyAppointment.Appointment.Patients.Count() == 0 ||
                dirtyAppointment.Appointment.Patients[0] == null ||
                string.IsNullOrWhiteSpace(dirtyAppointment.Appointment.Patients[0].PatientAisId))
            {
                Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-UpdateDirtyAppPatient|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                return;
            }

            var patsRes = new ClickDocPatient[] { };
            if (clickDocInfo.Pats_sync_mode != ClickDocPatsSyncMode.NONE)
            {
                patsRes = clickDocDataManager.GetClickDocPatients(new string[] { dirtyAppointment.Appointment.Patients[0].PatientAisId });
            }

            // Fallback example: a local row with an empty LastName triggers the G2 lookup. If G2
            // returns nothing as well, that local row is still used below.
            if (patsRes.Length == 0 ||
                string.IsNullOrEmpty(patsRes[0].LastName))
            {
                var patientsEQ = this.clickDocG2PatientsLoader.GetPatientsInfoVector(this.loginInfo.AisDbId, new[] { dirtyAppointment.Appointment.Patients[0].PatientAisId });
                if (patientsEQ.Length != 0)
                {
                    patsRes = new[] { new ClickDocPatient(patientsEQ[0]) };
                }
            }

            if (patsRes.Length != 0)
            {
                // First and last name are always overwritten, even with empty values. The birth
                // date is replaced only when the source has one.
                var pat = dirtyAppointment.Appointment.Patients[0];
                pat.ForeName = patsRes[0].FirstName;
                pat.SureName = patsRes[0].LastName;
                if (patsRes[0].BirthDate.HasValue)
                    pat.Birthday = patsRes[0].BirthDate;

                // Contacts are merged: a value is added only when no contact of the same type
                // already holds it, and other contacts stay. The list is assigned back only when
                // it holds at least one contact, so a null Contacts stays null when the source has
                // no contact data.
                var patContacts = pat.Contacts == null ? new List<Contact>() : pat.Contacts;
                if (!string.IsNullOrEmpty(patsRes[0].EmailAddress))
                {
                    if (!patContacts.Where(cont => cont.Type == ContactType.PersonalEmail).Select(x => x.ContactValue).ToArray().Contains(patsRes[0].EmailAddress))
                        patContacts.Add(new Contact(ContactType.PersonalEmail, patsRes[0].EmailAddress));
                }

                if (!string.IsNullOrEmpty(patsRes[0].MobileNumber))
                {
                    if (!patContacts.Where(cont => cont.Type == ContactType.PersonalMobile).Select(x => x.ContactValue).ToArray().Contains(patsRes[0].MobileNumber))
                        patContacts.Add(new Contact(ContactType.PersonalMobile, patsRes[0].MobileNumber));
                }

                if (!string.IsNullOrEmpty(patsRes[0].PhoneNumber))
                {
                    if (!patContacts.Where(cont => cont.Type == ContactType.HomePhone).Select(x => x.ContactValue).ToArray().Contains(patsRes[0].PhoneNumber))
                        patContacts.Add(new Contact(ContactType.HomePhone, patsRes[0].PhoneNumber));
                }

                if (patContacts.Count() > 0)
                    pat.Contacts = patContacts;
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-UpdateDirtyAppPatient|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }

        /// <summary>
        /// Builds the descriptive string attached to confirmations: machine name, OS version, this
        /// host's IPv4 addresses, public address, Windows user name and local time. A missing local
        /// or public address appears as "-".
        /// </summary>
        private string GetExtraInfoForAppConfirmation()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+GetExtraInfoForAppConfirmation|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            var result = string.Empty;

            var ipAddresses = new Queue<string>();
            foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    ipAddresses.Enqueue(ip.ToString());
            }
            var localIP = ipAddresses.Count() == 0 ? "-" : string.Join(",", ipAddresses.ToArray());

            // After a success the public address is fetched at most once per process. Task.Run
            // with .Result blocks this thread for up to the 10-second HttpClient timeout. A
            // failure leaves the static field null, so the next call retries.
            if (publicIP_LastValue == null)
            {
                try
                {
                    publicIP_LastValue = Task.Run(() => this.GetPublicIPAddressAsync()).Result;
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xGetExtraInfoForAppConfirmation|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
            }
            var publicIP = string.IsNullOrEmpty(publicIP_LastValue) ? "-" : publicIP_LastValue.ToString();
            var clientName = WindowsIdentity.GetCurrent().Name;

            result = string.Format("machine: {0}, OS version: {1}, local IP: {2}, public IP: {3}, user name: {4}, local time: {5}",
                Environment.MachineName,
                Environment.OSVersion,
                localIP,
                publicIP,
                clientName,
                DateTime.Now);

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-GetExtraInfoForAppConfirmation|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}|{result}");

            return result;
        }
   
        /// <summary>
        /// Asks the address service named by the publicipurl app setting, or a built-in default,
        /// for this host's public address. It returns the trimmed body; a non-success status
        /// throws.
        /// </summary>
        private async Task<string> GetPublicIPAddressAsync()
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(10);
            var response = await client.GetAsync(System.Configuration.ConfigurationManager.AppSettings["publicipurl"] ?? "https://api.ipify.org");
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadAsStringAsync()).Trim();
        }

        /// <summary>
        /// Stops the background correlator refresh if one was started. The task body does not read
        /// the token, so Cancel only prevents a task that has not begun. Wait(2000) gives a running
        /// refresh up to two seconds. Errors are logged, including the one Task.Dispose raises for
        /// a task still running. Both fields are cleared in every case.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|+Dispose|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");

            if (task_GetCorrelators != null)
            {
                try
                {
                    cancellationTokenSource.Cancel();
                    task_GetCorrelators.Wait(2000);
                    cancellationTokenSource.Dispose();
                    task_GetCorrelators.Dispose();
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|xDispose-task_GetCorrelators|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
                finally
                {
                    cancellationTokenSource = null;
                    task_GetCorrelators = null;
                }
            }

            Trace.WriteLineIf(ClickDocManager.ssIntf.Enabled, $"[{ClickDocManager.ssIntf.DisplayName}]|-Dispose|{string.Format("{0:o}|R{1}", System.DateTime.Now, Thread.CurrentThread.ManagedThreadId)}");
        }
    }
}
