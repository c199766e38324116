/*
 * Releases the data manager's resources and forwards eServices, patient-request, free-time and
 * appointment calls to the object held in server, with a client-side cache for appointments and
 * time segments. FetchAppointments and FetchTimeSegments follow one pattern. They split the
 * requested date segments into those Cache can answer and those it cannot, and load only the
 * missing ones from the server on a pool thread. They then store the result back into Cache and
 * emit the cached items followed by the server items. FetchAppointmentsAndTimeSegments zips those
 * two streams with the day notes into one record. Dispose tears down subscriptions, config,
 * builder, wait lists and cache before the server itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

// ReSharper disable All
#pragma warning disable 1591

namespace EBooking
{
    public partial class DataManager :
        ICalendarsManagement,
        IClientPermissionManager,
        IPatientSummaryDataManager,
        IPatientSearchDataManager,
        IImplementationFormModelDataManager,
        IServerVersion,
        IClickDocDataManager,
        IEsSummaryDataManager,
        ISummaryEmbededDataManager,
        IAppointmentEmbededDataManager,
        IAppointmentEventsDataManager,
        ICategoryTypesDataManager,
        IHolidayDefinitionDataManager,
        IWorkingHoursDataManager,
        ICursorLabelControlDataManager,
        IActivePatientAppSummaryDataManager,
        IDisposable,

        EServices.IEservicesServer,
        EServices.IHolidayServer,
        EServices.IEservicesModelCoreParent,
        IPermissionManagerWrapperAisInfo,
        eMessage.IEMessageManagerParent,
        eMessage.IEMessageManagerServerParent,
        IDayNoteModelDataManager,
        IDayNoteFormModelDataManager,
        IPatientNoteModelDataManager,
        IPatientNoteFormModelDataManager,
        IServiceFunctionsDataManager,
        IPrintDataManager,
        IWHExceptionsModelDataManager,
        WorkingHours.IWHMainModelDataManager,
        WorkingHours.IWorkingHoursModelDataManager,
        WorkingHours.IActivityModelDataManager,
        WorkingHours.IEsUsersModelDatamanager,
        WorkingHours.IClickDocCalsModelDatamanager,
        G2Contract.IPrehledTerminuPacientaBuilderParent,
        IAvatarsModelDataManager,
        WorkingHours.IMigrationModelDatamanager,
        Import.IImportModelDataManager,
        ICalendarsGroupsManagement
    {
        // Each resource is checked for null before it is disposed, so a manager that was only
        // partly set up can still be disposed. The subscriptions, config and builder are set to
        // null afterwards, so a second call takes their "is null" branches. Every branch writes a
        // trace line when ssIntf is enabled, so the trace shows which resources were present at
        // teardown.
        public void Dispose()
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+Dispose|" + DateTime.Now.ToString("o"));

            // Dropping this subscription first stops its observer from running against resources
            // that are disposed further down.
            if (this.dumpServicePointSubscription != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - dumpServicePointSubscription is not null|" + DateTime.Now.ToString("o"));
                this.dumpServicePointSubscription.Dispose();
                this.dumpServicePointSubscription = null;
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - dumpServicePointSubscription is null|" + DateTime.Now.ToString("o"));
            }

            if (this.config != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - config is not null|" + DateTime.Now.ToString("o"));

                // config is only typed as something that may or may not implement IDisposable; the
                // pattern test avoids an InvalidCastException for config types that hold nothing
                // to release.
                if (this.config is IDisposable)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - config is disposable|" + DateTime.Now.ToString("o"));
                    ((IDisposable)this.config).Dispose();
                }
                else
                {
                    Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - config is not disposable|" + DateTime.Now.ToString("o"));
                }

                this.config = null;
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - config is null|" + DateTime.Now.ToString("o"));
            }

            if (this.denniRozpisDleDoktoruBuilder != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - denniRozpisDleDoktoruBuilder is not null|" + DateTime.Now.ToString("o"));
                this.denniRozpisDleDoktoruBuilder.Dispose();
                this.denniRozpisDleDoktoruBuilder = null;
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - denniRozpisDleDoktoruBuilder is null|" + DateTime.Now.ToString("o"));
            }

            // The server reference is taken here, but its Dispose runs only at the end, after the
            // wait lists, subscriptions and cache that may still call into it have been released.
            // If server does not implement IDisposable, the as-cast yields null and the server is
            // simply left alone.
            var disposableServer = this.server as IDisposable;

            // The lock keeps other threads from adding to or removing from waitLists while it is
            // being enumerated. Such a change would make the foreach throw. Each entry's value is
            // disposed before the whole collection is cleared.
            lock (this.waitLists)
            {
                foreach (var kvp in this.waitLists)
                {
                    kvp.Value.Dispose();
                }
                this.waitLists.Clear();
            }

            if (this.configLoadSubscription != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - configLoadSubscription is not null|" + DateTime.Now.ToString("o"));
                this.configLoadSubscription.Dispose();
                this.configLoadSubscription = null;
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - configLoadSubscription is null|" + DateTime.Now.ToString("o"));
            }

            if (this.configSaveSubscription != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - configSaveSubscription is not null|" + DateTime.Now.ToString("o"));
                this.configSaveSubscription.Dispose();
                this.configSaveSubscription = null;
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - configSaveSubscription is null|" + DateTime.Now.ToString("o"));
            }

            if (this.serverNodeSubscription != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - serverNodeSubscription is not null|" + DateTime.Now.ToString("o"));
                this.serverNodeSubscription.Dispose();
                this.serverNodeSubscription = null;
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - serverNodeSubscription is null|" + DateTime.Now.ToString("o"));
            }

            // Unlike the fields above, cache is not set to null here. Its Dispose is the last step
            // before the server is released.
            if (this.cache != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - disposing client cache|" + DateTime.Now.ToString("o"));
                this.cache.Dispose();
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|Dispose - client cache is null|" + DateTime.Now.ToString("o"));
            }

            if (disposableServer != null)
            {
                disposableServer.Dispose();
            }

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-Dispose|" + DateTime.Now.ToString("o"));
        }

        // These four End methods complete the Begin/End asynchronous calls by handing the
        // IAsyncResult straight to the server's matching End method. They add no tracing, so the
        // result or any exception from the server reaches the caller unchanged.
        public System.Xml.XmlElement EndGenerateEservicesCalendarDefinition(System.IAsyncResult asyncResult)
        {
            return this.server.EndGenerateEservicesCalendarDefinition(asyncResult);
        }
        public System.Xml.XmlElement EndGetEsAppointments(System.IAsyncResult asyncResult)
        {
            return this.server.EndGetEsAppointments(asyncResult);
        }
        public cz.valvivex.com.EBooking.EServicesInfo EndGetEServicesInfo(System.IAsyncResult asyncResult)
        {
            return this.server.EndGetEServicesInfo(asyncResult);
        }
        public System.Xml.XmlElement EndGetPendingAppointments(System.IAsyncResult asyncResult)
        {
            return this.server.EndGetPendingAppointments(asyncResult);
        }
        // The request string is only pushed to the subject's observers through OnNext. Whatever
        // handles patient creation is subscribed elsewhere, and the two trace lines bracket the
        // time those observers take if they run synchronously.
        public void EnqueueG2CreatePatientDataRequest(string dataParam)
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+EnqueueG2CreatePatientDataRequest|" + DateTime.Now.ToString("o") + "|" + dataParam);

            this.g2CreatePatientDataRequestSubject.OnNext(dataParam);

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-EnqueueG2CreatePatientDataRequest|" + DateTime.Now.ToString("o") + "|" + dataParam);
        }

        // Same hand-off as above, for opening a patient by G2 identifier on its own subject.
        public void EnqueueG2OpenPatientDataRequest(string g2PatientId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+EnqueueG2OpenPatientDataRequest|" + DateTime.Now.ToString("o") + "|" + g2PatientId);

            this.g2OpenPatientDataRequestSubject.OnNext(g2PatientId);

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-EnqueueG2OpenPatientDataRequest|" + DateTime.Now.ToString("o") + "|" + g2PatientId);
        }

        // Same hand-off again, on a separate subject for opening the patient's personal data, so
        // observers of the other two requests do not see these identifiers.
        public void EnqueueG2OpenPatientPersonalDataRequest(string g2PatientId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+EnqueueG2OpenPatientPersonalDataRequest|" + DateTime.Now.ToString("o") + "|" + g2PatientId);

            this.g2OpenPatientPersonalDataRequestSubject.OnNext(g2PatientId);

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-EnqueueG2OpenPatientPersonalDataRequest|" + DateTime.Now.ToString("o") + "|" + g2PatientId);
        }

        // server is cast to IDataManagerServer for this call. A server object that does not
        // implement that interface makes the cast throw InvalidCastException, before the closing
        // trace line is written.
        public bool EServicesIsOff()
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+EServicesIsOff|" + DateTime.Now.ToString("o"));

            var result = ((cz.valvivex.com.EBooking.IDataManagerServer)this.server).EServicesIsOff();

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-EServicesIsOff|" + DateTime.Now.ToString("o"));

            return result;
        }

        // Uses the same cast as EServicesIsOff. Nothing is returned, so any failure reaches the
        // caller as an exception from the cast or from the server call.
        public void EServicesTurnOff()
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+EServicesTurnOff|" + DateTime.Now.ToString("o"));

            ((cz.valvivex.com.EBooking.IDataManagerServer)this.server).EServicesTurnOff();

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-EServicesTurnOff|" + DateTime.Now.ToString("o"));
        }

        // The script is passed through unchanged and the server's integer result is returned as it
        // is. The trace lines log only entry and exit, not the script's content.
        public int ExecuteServiceScript(EbookingContract.ServiceScript script)
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+ExecuteServiceScript|" + DateTime.Now.ToString("o") + "|");

            var result = ((cz.valvivex.com.EBooking.IDataManagerServer)this.server).ExecuteServiceScript(script);

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-ExecuteServiceScript|" + DateTime.Now.ToString("o") + "|");

            return result;
        }

        // Emits exactly one array, built as follows. Each segment whose cache entry and its
        // Appointments are both non-null contributes its converted appointments. The segments
        // without one are sent to the server in a single GetAppointments call. Example: five
        // segments with three cached produce the trace fromCache=3, toLoadFromServer=2; those
        // counts are segments, not appointments.
        public IObservable<cz.valvivex.com.EBooking.AppointmentCli[]> FetchAppointments(cz.valvivex.com.EBooking.DateSegmentRef[] dsrs, EbookingContract.IConfig config)
        {
            return Observable.Return(dsrs)
                .Select(rqCalenSegmentss =>
                {
                    var fromCache = new Queue<cz.valvivex.com.EBooking.AppointmentCli>();
                    var toLoadFromServer = new Queue<cz.valvivex.com.EBooking.DateSegmentRef>();

                    foreach (var rqCalenSegments in rqCalenSegmentss)
                    {
                        // A cache result with a null Appointments list counts as a miss, so that
                        // segment is fetched from the server instead.
                        var resAppointments = this.Cache.GetDateSegmentRefAppointments(rqCalenSegments);
                        if (resAppointments != null && resAppointments.Appointments != null)
                        {
                            foreach (var result in resAppointments.Appointments)
                                fromCache.Enqueue(App2AppCli(result, (this.Config)));
                        }
                        else
                            toLoadFromServer.Enqueue(rqCalenSegments);
                    }

					// The anonymous object carries the split to the SelectMany stage. It keeps the
					// original request array only for the cached/requested counts in the traces.
					var r = new
                    {
                        NotCachedSegments = toLoadFromServer.ToArray(),
                        CachedAppointments = fromCache,
                        RqCalenSegments = rqCalenSegmentss
                    };
                    Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|FetchAppointments.cacheFilter|" + DateTime.Now.ToString("o") + "|requestedDtSegs=" +
                        rqCalenSegmentss.Length + "|fromCache=" + (rqCalenSegmentss.Length - toLoadFromServer.Count) + "|toLoadFromServer=" + toLoadFromServer.Count);
					return r;
                })
                .SelectMany(rqCalenSegments =>
                {
                    // When every segment was cached, no task is started and the cached
                    // appointments are emitted at once, in the order of the requested segments.
                    if (rqCalenSegments.NotCachedSegments.Length == 0)
                        return Observable.Return(rqCalenSegments.CachedAppointments.ToArray());


                    // Defer makes the whole block run again on each subscription. Because of that,
                    // Retry(3) starts a fresh stopwatch and a fresh server task for each attempt,
                    // up to three attempts in total, instead of replaying one finished task.
                    return Observable.Defer(() =>
                        {
                            var fs = rqCalenSegments.NotCachedSegments.Select(ds => Tuple.Create(ds.Date, ds.CalendarId));
                            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+GetAppointmentsFromServer from Server Date/Segments:" + string.Join(", ", fs) +
                                " (" + rqCalenSegments.NotCachedSegments.Length + "/" + rqCalenSegments.RqCalenSegments.Length + ")|" + DateTime.Now.ToString("o"));

                            var sw = Stopwatch.StartNew();
                            // Task.Factory.StartNew runs the blocking server call on a thread-pool
                            // thread, so the subscriber's thread is not held for the round trip.
                            return Task.Factory.StartNew(() =>
                                    {
                                        {
                                            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|~GetAppointmentsFromServer before IDataManagerServer.GetAppointments|" +
                                                DateTime.Now.ToString("o") + "|" + string.Join(", ", fs) + " (" + rqCalenSegments.NotCachedSegments.Length + "/" +
                                                rqCalenSegments.RqCalenSegments.Length + ")");

                                            try
                                            {
                                                var res = this.server.GetAppointments(rqCalenSegments.NotCachedSegments);
                                                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|~GetAppointmentsFromServer after IDataManagerServer.GetAppointments|" +
                                                    DateTime.Now.ToString("o") + "|" + seconds(sw) + "|" + string.Join(", ", fs) + " (" + rqCalenSegments.NotCachedSegments.Length +
                                                    "/" + rqCalenSegments.RqCalenSegments.Length + ")");
                                                return res;
                                            }
                                            catch (Exception e)
                                            {
                                                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|GetAppointmentsFromServer|" + DateTime.Now.ToString("o") + "|" + seconds(sw) + "|" +
                                                    rqCalenSegments.NotCachedSegments.Length + "/" + rqCalenSegments.RqCalenSegments.Length + "|Exception " + e.GetType().Name + " - " + e.Message + "|");
                                                // The exception is traced and thrown again, which
                                                // faults the task. Reading t.Result in the
                                                // continuation then throws as well, so the
                                                // observable ends with an error that Retry reacts
                                                // to.
                                                throw e;
                                            }
                                        }
                                    })
                                .ContinueWith(t =>
                                    {
                                        Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-GetAppointmentsFromServer from Server Date/Segments:" + string.Join(", ", fs) + " AppointmentSegments.Length=" + t.Result.Length + "|" + DateTime.Now.ToString("o"));
                                        // Each missing segment gets only the server appointments
                                        // with its own CalendarId and the same calendar day.
                                        // Example: for (Mon, A) and (Mon, B), an appointment on
                                        // Mon in calendar B is stored under the second segment
                                        // only. A segment with no match is stored with an empty
                                        // array.
                                        for (var i = 0; i < rqCalenSegments.NotCachedSegments.Length; i++)
                                        {
                                            // tohle by se spis melo volat v callbacku, nez se presune variabla a observable vrati
                                            this.Cache.AddAppointments(rqCalenSegments.NotCachedSegments[i], t.Result.Where(a => a.CalendarId == rqCalenSegments.NotCachedSegments[i].CalendarId && a.Date.Date == rqCalenSegments.NotCachedSegments[i].Date.Date).ToArray());
                                        }

                                        // The server appointments are converted with this.Config,
                                        // like the cached ones above, so both halves of the result
                                        // are in the same AppointmentCli form.
                                        var fromServer = new Queue<cz.valvivex.com.EBooking.AppointmentCli>();
                                        foreach (var appointment in t.Result)
                                            fromServer.Enqueue(App2AppCli(appointment, (this.Config)));

                                        // Cached appointments come first, followed by the server's
                                        // in the order the server returned them. The order does
                                        // not follow the requested segment order.
                                        return rqCalenSegments.CachedAppointments.Concat(fromServer).ToArray();
                                    })
                                .ToObservable();
                        })
                        .Retry(3)
                        .Select(appointments => appointments);
                });
        }

        // A null dsrs is replaced by an empty array before it reaches the three fetches.
        // FetchDayNotes would throw on null because it calls Select on dsrs directly.
        public IObservable<AppointmentsAndTimeSegments> FetchAppointmentsAndTimeSegments(cz.valvivex.com.EBooking.DateSegmentRef[] dsrs, MainWindowModel model)
        {
            if (dsrs == null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|FetchAppointmentsAndTimeSegments - dsrs is NULL|" + DateTime.Now.ToString("o"));
                dsrs = new cz.valvivex.com.EBooking.DateSegmentRef[0];
            }

            // Zip pairs items by position, so a combined record is emitted once each of the three
            // sources has produced its next item. Appointments and time segments each emit a
            // single array per call. The second Zip copies the first record and adds the day
            // notes.
            return this.FetchAppointments(dsrs, model.Config)
                .Zip(this.FetchTimeSegments(dsrs), (a, t) => new AppointmentsAndTimeSegments { RqCalenSegments = dsrs, Appointments = a, TimeSegments = t })
                .Zip(FetchDayNotes(dsrs), (apsg, n) => new AppointmentsAndTimeSegments
                {
                    RqCalenSegments = apsg.RqCalenSegments,
                    Appointments = apsg.Appointments,
                    TimeSegments = apsg.TimeSegments,
                    DayNotes = n
                });
        }

        // Day notes are fetched per day rather than per calendar, so equal Date values are
        // collapsed first. Example: segments (Mon, A), (Mon, B) and (Tue, A) ask for two days.
        public IObservable<EbookingContract.DayNote[]> FetchDayNotes(cz.valvivex.com.EBooking.DateSegmentRef[] dsrs)
        {
            var days = dsrs.Select(ds => ds.Date).Distinct().ToArray();
            return GetDayNoteByDatesObservable(days);
        }

        public IObservable<cz.valvivex.com.EBooking.TimeSegment[]> FetchTimeSegments(cz.valvivex.com.EBooking.DateSegmentRef[] dsrs)
        {
            // A null dsrs is traced as -1. The foreach in the Select below then throws, and the
            // Select operator delivers that exception to the subscriber as an error instead of an
            // item.
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+FetchTimeSegments|" + DateTime.Now.ToString("o") + "|" + (dsrs != null ? dsrs.Length : -1));

            return Observable.Return(dsrs)
                .Select(rqCalenSegmentss =>
                {
                    var fromCache = new Queue<cz.valvivex.com.EBooking.TimeSegment>();
                    var toLoadFromServer = new Queue<cz.valvivex.com.EBooking.DateSegmentRef>();

                    foreach (var rqCalenSegments in rqCalenSegmentss)
                    {
                        // Here any non-null cache result counts as a hit. Its TimeSegments are
                        // enqueued without a separate null check.
                        var resTimeSegments = this.Cache.GetTimeSegmentsForDateSegmentRef(rqCalenSegments);
                        if (resTimeSegments != null)
                        {
                            foreach (var result in resTimeSegments.TimeSegments)
                                fromCache.Enqueue(result);
                        }
                        else
                            toLoadFromServer.Enqueue(rqCalenSegments);
                    }

                    return new
                    {
                        NotCachedSegments = toLoadFromServer.ToArray(),
                        CachedTimeSegments = fromCache,
                        RqCalenSegments = rqCalenSegmentss
                    };
                })
                .SelectMany(rqCalenSegments =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|FetchTimeSegments.rqCalenSegments.NotCachedSegments.Length|" + DateTime.Now.ToString("o") + "|" + rqCalenSegments.NotCachedSegments.Length);

                    if (rqCalenSegments.NotCachedSegments.Length == 0)
                        return Observable.Return(rqCalenSegments.CachedTimeSegments.ToArray());

                    // As in FetchAppointments, Defer delays the server call and the stopwatch
                    // until subscription. There is no Retry on this stream, so a failure reaches
                    // the subscriber after one attempt.
                    return Observable.Defer(() =>
                    {
                        var sw = Stopwatch.StartNew();
                        var fs = rqCalenSegments.NotCachedSegments.Select(ds => Tuple.Create(ds.Date, ds.CalendarId));
                        Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+GetTimeSegmentsFromServer from Server? Date/Segments:" + string.Join(", ", fs) + "(" + rqCalenSegments.NotCachedSegments.Length + "/" + rqCalenSegments.RqCalenSegments.Length + ") " + DateTime.Now.ToString("o"));
                        return Task<cz.valvivex.com.EBooking.TimeSegment[]>.Factory
                            .StartNew(() =>
                                this.server.GetWorkingHours(rqCalenSegments.NotCachedSegments)
                            )
                            .ContinueWith(t =>
                                {
                                    Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|getTimeSegments resultPage|" + DateTime.Now.ToString("o") + "|" + seconds(sw) + "|" + t.Result.Length + "|" + string.Join(",", t.Result.Select(r => r.Date + "-" + r.BeginTime)));

                                    // Each missing segment is stored with the whole server result,
                                    // not with a per-segment subset filtered by calendar and date.
                                    for (var i = 0; i < rqCalenSegments.NotCachedSegments.Length; i++)
                                    {
                                        this.Cache.AddTimeSegments(rqCalenSegments.NotCachedSegments[i], t.Result);
                                    }

                                    // Cached time segments come first, followed by the server's,
                                    // mirroring the order used for appointments.
                                    var allFromCache = rqCalenSegments.CachedTimeSegments.Concat(t.Result).ToArray();

                                    Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-GetTimeSegmentsFromServer|" + DateTime.Now.ToString("o") + "|" + seconds(sw) + "|" + t.Result.Length + "|" + string.Join(",", t.Result.Select(r => r.Date + "-" + r.BeginTime)));

                                    return allFromCache;
                                })
                            .ToObservable();
                    })
                    .Catch((TimeoutException tx) => Observable.Return(new cz.valvivex.com.EBooking.TimeSegment[0]))
                    .Select(timeSegments => timeSegments);
                })
                .Do(resTimeSegments =>
                {
                    // Logs the count of the emitted array, or -1 when it is null. It does not
                    // change the item passed downstream.
                    Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-FetchTimeSegments|" + DateTime.Now.ToString("o") + "|" + (resTimeSegments != null ? resTimeSegments.Length : -1));
                    return;
                });
        }

        // The server searches for a free block of the given duration across the listed calendars,
        // starting at startDate. The parameters reach the server unchanged, and its date segments
        // are returned as they come back.
        public cz.valvivex.com.EBooking.DateSegmentRef[] FindFreeTimeBlock(int duration, System.Guid[] calendarIDs, System.DateTime startDate, int direction)
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+FindFreeTimeBlock|" + DateTime.Now.ToString("o") + "|");

            var result = ((cz.valvivex.com.EBooking.IDataManagerServer)this.server).FindFreeTimeBlock(duration, calendarIDs, startDate, direction);

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-FindFreeTimeBlock|" + DateTime.Now.ToString("o") + "|");

            return result;
        }

        // Same pass-through as FindFreeTimeBlock, but the search is keyed by an activity
        // identifier instead of an explicit duration.
        public cz.valvivex.com.EBooking.DateSegmentRef[] FindFreeTimeForActivity(System.Guid activityID, System.Guid[] calendarIDs, System.DateTime startDate, int direction)
        {
            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|+FindFreeTimeForActivity|" + DateTime.Now.ToString("o") + "|");

            var result = ((cz.valvivex.com.EBooking.IDataManagerServer)this.server).FindFreeTimeForActivity(activityID, calendarIDs, startDate, direction);

            Trace.WriteLineIf(ssIntf.Enabled, "[" + ssIntf.DisplayName + "]|-FindFreeTimeForActivity|" + DateTime.Now.ToString("o") + "|");

            return result;
        }

        /// <summary>
        /// Seconds elapsed on the stopwatch, for the traces of the server calls.
        /// </summary>
        private static string seconds(Stopwatch sw)
        {
            // The invariant culture keeps a dot as the decimal separator whatever the machine's
            // regional settings. Example: an elapsed time of 2.5 seconds is written as "2.500s".
            return sw.Elapsed.TotalSeconds.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + "s";
        }
    }
}
