/*
 * Wraps the data server's calls for appointments, calendars, working-hour definitions, categories,
 * ClickDoc data, day notes, G2 functions and import status, and writes a trace line before and
 * after most calls. Auth users, ClickDoc correlators, global activities and day notes are read
 * from Cache first and fetched from the server only when Cache returns null, then stored back.
 * Appointments per date segment use the same idea in finer detail: the server is told which
 * segment keys are already cached and sends back only the rest. The observable methods wrap
 * Begin/End server pairs in Observable.Defer, so nothing is sent until someone subscribes, and
 * each subscription sends a new request. Day notes and G2 queue appointments are requested only
 * when ServerVersion is at least a set version; below it they return empty results.
 */
using CalendarCntl.Contract;
using CxLibrary;
using EBooking.EServices;
using EBooking.eMessage;
using EBooking.G2Contract;
using EBooking.Import;
using EBooking.WorkingHours;
using EBooking.WorkingHours.Exceptions;
using EbookingContract;
using EbookingContract.ClickDoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using System.Xml;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public partial class DataManager :
        ICalendarsManagement,
        IClientPermissionManager,
        IAppointmentEventsDataManager,
        IPatientSummaryDataManager,
        IPatientSearchDataManager,
        IAppointmentEmbededDataManager,
        IImplementationFormModelDataManager,
        ISummaryEmbededDataManager,
        IServerVersion,
        IClickDocDataManager,
        IEsSummaryDataManager,
        IHolidayDefinitionDataManager,
        ICategoryTypesDataManager,
        IWorkingHoursDataManager,
        ICursorLabelControlDataManager,
        IActivePatientAppSummaryDataManager,
        IDisposable,
        IEservicesServer,
        IHolidayServer,
        IEservicesModelCoreParent,
        IPermissionManagerWrapperAisInfo,
        IEMessageManagerParent,
        IEMessageManagerServerParent,
        IDayNoteModelDataManager,
        IDayNoteFormModelDataManager,
        IPatientNoteModelDataManager,
        IPatientNoteFormModelDataManager,
        IServiceFunctionsDataManager,
        IPrintDataManager,
        IWHExceptionsModelDataManager,
        IWHMainModelDataManager,
        IWorkingHoursModelDataManager,
        IActivityModelDataManager,
        IEsUsersModelDatamanager,
        IClickDocCalsModelDatamanager,
        IPrehledTerminuPacientaBuilderParent,
        IAvatarsModelDataManager,
        IMigrationModelDatamanager,
        IImportModelDataManager,
        ICalendarsGroupsManagement
    {
        /// <summary>
        /// Builds one array of client appointments for the given segments. The local dictionary is
        /// filled from Cache when this method is called, not when the observable is subscribed. The
        /// dictionary is captured by the closure, so a later resubscription sends the keys it
        /// gained from earlier responses as well. Example: segments A and B, with only A cached;
        /// keys [A] are sent, the server returns NotCached [B] and Result [A, B], and the single
        /// emitted array holds A's appointments followed by B's, each converted by App2AppCli with
        /// Config.
        /// </summary>
        public IObservable<AppointmentCli[]> GetAppointmentsObservable(cz.valvivex.com.EBooking.DateSegmentRef[] dsrs)
        {
            // Entries are keyed by the cached object's own Key, which is the same kind of key the
            // server returns in doc.Result.
            Dictionary<DateSegmentRefAppointmentsKey, DateSegmentRefAppointments> locallyCachedAppointments = new Dictionary<DateSegmentRefAppointmentsKey, DateSegmentRefAppointments>();
            foreach (cz.valvivex.com.EBooking.DateSegmentRef ds in dsrs)
            {
                var appsCache = Cache.GetDateSegmentRefAppointments(ds);
                // A null from Cache means the segment is not cached, so its key is not sent and
                // the server must return its data.
                if (appsCache != null)
                {
                    locallyCachedAppointments[appsCache.Key] = appsCache;
                }
            }
            // The keys array is built inside the Defer lambda, so it reflects the dictionary at
            // subscription time. The null third argument leaves that server option unset.
            return Observable.Defer(() =>
                    Observable.FromAsyncPattern<DateSegmentRef[], DateSegmentRefAppointmentsKey[], bool?, GetAppointmentsDoc>(server.BeginGetDateSegmentRefsAppointments, server.EndGetDateSegmentRefsAppointments)
                              (dsrs, locallyCachedAppointments.Keys.ToArray(), null)
                ).SelectMany(doc =>
                {
                    // A null response yields no appointments, so ToArray still emits one empty
                    // array and does not throw.
                    if (doc == null)
                        return new cz.valvivex.com.EBooking.Appointment[] { };
                    // Segments the server sends back are written both to the local dictionary,
                    // which serves this response, and to the shared Cache, which serves later
                    // calls. An entry with the same key is overwritten.
                    foreach (DateSegmentRefAppointments fromServerMissingDsr in doc.NotCached ?? new DateSegmentRefAppointments[] { })
                    {
                        locallyCachedAppointments[fromServerMissingDsr.Key] = fromServerMissingDsr;
                        Cache.SetDateSegmentRefAppointments(fromServerMissingDsr);
                    }

                    // doc.Result sets the order of the output; the appointments of each key are
                    // concatenated in that order, and a missing Result gives an empty array.
                    return (doc.Result ?? new DateSegmentRefAppointmentsKey[] { }).SelectMany(ri =>
                    {
                        DateSegmentRefAppointments result;
                        // An entry that is present but has null Appointments is treated the same
                        // as a missing key.
                        if (locallyCachedAppointments.TryGetValue(ri, out result) && result.Appointments != null)
                            return result.Appointments; // data are from server or cache, but cache might be old
                        else
                        {
                            // A missing key is only traced and then skipped, so one absent segment
                            // never fails the whole request.
                            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(GetAppointmentsObservable)} - MISSING KEY IN CACHE|{DateTime.Now.ToString("o")}|{ri}");
                            return new Appointment[] { }; // in rare race conditions there can be outdated DSRs with calendars already gone
                        }
                    });
                }).Select(x => App2AppCli(x, Config)).ToArray();
        }

        /// <summary>
        /// Looks up each id one at a time through GetAppointmentById. The result list keeps the
        /// order of appsID, and a repeated id appears again.
        /// </summary>
        public List<cz.valvivex.com.EBooking.AppointmentCli> GetAppointmentsWithContact(List<Guid> appsID)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetAppointmentsWithContact)}(List<Guid> appsID)|{DateTime.Now.ToString("o")}|");
            List<AppointmentCli> results = new List<AppointmentCli>();
            foreach (var appID in appsID)
            {
                results.Add(GetAppointmentById(appID));
            }
            // Contacts are loaded once for the whole list, after every appointment has been
            // gathered.
            loadContactsForApps(results);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetAppointmentsWithContact)}(List<Guid> appsID)|{DateTime.Now.ToString("o")}|");
            return results;
        } 

        /// <summary>
        /// Loads appointments for the segments with Config and the includeDeleted flag, then fills
        /// in their contacts in one pass before returning.
        /// </summary>
        public List<cz.valvivex.com.EBooking.AppointmentCli> GetAppointmentsWithContact(IEnumerable<IDateSegmentRef> dateSegments, bool? includeDeleted)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetAppointmentsWithContact)}(IEnumerable<IDateSegmentRef> dateSegments)|{DateTime.Now.ToString("o")}|");
            List<AppointmentCli> newApps = GetAppointments(dateSegments, Config, includeDeleted);
            loadContactsForApps(newApps);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetAppointmentsWithContact)}(IEnumerable<IDateSegmentRef> dateSegments)|{DateTime.Now.ToString("o")}|");
            return newApps;
        }        

        /// <summary>
        /// Nothing is cached here; every subscription runs the server query again with the same
        /// calendars and flag.
        /// </summary>
        public IObservable<Appointment[]> GetAppointmentsWithUnknownPatientObservable(Guid[] calendars, bool includeFutureApps)
        {
            return Observable.Defer(() =>
                Observable.FromAsyncPattern<Guid[], bool, Appointment[]>(server.BeginGetAppointmentsWithUnknownPatient,
                            server.EndGetAppointmentsWithUnknownPatient)(calendars, includeFutureApps));
        }

        /// <summary>
        /// Same as the unfiltered variant, but the server limits the results to the fromDate to
        /// toDate range.
        /// </summary>
        public IObservable<Appointment[]> GetAppointmentsWithUnknownPatientFilterObservable(Guid[] calendars, DateTime fromDate, DateTime toDate)
        {
            return Observable.Defer(() =>
                Observable.FromAsyncPattern<Guid[], DateTime, DateTime, Appointment[]>(server.BeginGetAppointmentsWithUnknownPatientFilter,
                            server.EndGetAppointmentsWithUnknownPatientFilter)(calendars, fromDate, toDate));
        }

        /// <summary>
        /// Calls the numbered server variant, which takes a calendar filter, unlike the synchronous
        /// GetClickDocPendingPreAppointments that takes no arguments.
        /// </summary>
        public IObservable<Appointment[]> GetClickDocAppsForApprovalObservable(Guid[] calendars)
        {
            return Observable.Defer(() =>
                Observable.FromAsyncPattern<Guid[], Appointment[]>(server.BeginGetClickDocPendingPreAppointments2,
                            server.EndGetClickDocPendingPreAppointments2)(calendars));
        }

        /// <summary>
        /// On a cache miss the users are fetched from the server and stored in Cache before the
        /// copy is made.
        /// </summary>
        public List<cz.valvivex.com.EBooking.AuthorizedUser> GetAuthUsers()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetAuthUsers)}|{DateTime.Now.ToString("o")}|");
            AuthorizedUser[] users0 = Cache.GetAuthUsers();
            if (users0 == null)
            {
                users0 = Server.GetAuthUsers();
                Cache.SetAuthUsers(users0);
            }
            // kopie
            List<AuthorizedUser> users = new List<AuthorizedUser>(users0);

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetAuthUsers)}|{DateTime.Now.ToString("o")}|");
            return users;
        }

        /// <summary>
        /// Fetches the full calendar list from the server on every call, with no caching.
        /// </summary>
        public cz.valvivex.com.EBooking.Calendar GetCalendarByAisId(int aisId)
        {
            cz.valvivex.com.EBooking.Calendar[] calendars = Server.GetCalendars();

            // stahnu vsechny usery, kdyby nahodou v kalendari nebyl nejak dotazovany user
            GetUsers();

            // The AIS id is first passed through LookupRealRedirectedUserAisId, and the calendar
            // is then matched on the id that call returns.
            return GetCalendarFromCalendarsByAisId(LookupRealRedirectedUserAisId(aisId), calendars);
        }

        public cz.valvivex.com.EBooking.Calendar GetCalendarById(Guid id)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetCalendarById)}|{DateTime.Now.ToString("o")}|");
            // The lookup itself is in GetCalendarByIdLogic; this method only adds trace lines
            // around it.
            cz.valvivex.com.EBooking.Calendar calendar = GetCalendarByIdLogic(id);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetCalendarById)}|{DateTime.Now.ToString("o")}|");
            return calendar;
        }

        public CalendarWHDef GetCalendarWHDefinition(Guid calendarId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetCalendarWHDefinition)}|{DateTime.Now.ToString("o")}|");
            // Goes straight to the server on every call; working-hour definitions are not cached
            // here.
            CalendarWHDef calendarDef = Server.GetCalendarWHDefinition(calendarId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetCalendarWHDefinition)}|{DateTime.Now.ToString("o")}|");
            return calendarDef;
        }

        public CalendarWHDef[] GetCalendarWHDefinitions(Guid[] calendarIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetCalendarWHDefinitions)}|{DateTime.Now.ToString("o")}|");
            // Fetches the definitions for all the given calendar ids in one server call.
            CalendarWHDef[] calendarDefs = Server.GetCalendarWHDefinitions(calendarIds);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetCalendarWHDefinitions)}|{DateTime.Now.ToString("o")}|");
            return calendarDefs;
        }

        public void PrepareCalendarsWHDefinitions()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(PrepareCalendarsWHDefinitions)}|{DateTime.Now.ToString("o")}|");
            // Has no return value; it only tells the server to do its preparation step.
            Server.PrepareCalendarsWHDefinitions();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(PrepareCalendarsWHDefinitions)}|{DateTime.Now.ToString("o")}|");
        }


        public CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetCalendarWHDefinitionsByUser)}|{DateTime.Now.ToString("o")}|");
            // The server selects the definitions by the user id string.
            CalendarWHDef[] calendarDefs = Server.GetCalendarWHDefinitionsByUser(userid);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetCalendarWHDefinitionsByUser)}|{DateTime.Now.ToString("o")}|");
            return calendarDefs;
        }

        public List<cz.valvivex.com.EBooking.Category> GetCategories()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetCategories)}|{DateTime.Now.ToString("o")}|");
            // Categories go straight to the server on every call and are not cached.
            cz.valvivex.com.EBooking.Category[] categories = server.GetCategories();
            // The joined category text is built even when tracing is off, because arguments are
            // evaluated before WriteLineIf checks its condition.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetCategories)}|{DateTime.Now.ToString("o")}|" + string.Join<object>(",", categories));
            return categories.ToList();
        }

        public ClickDocActivityDef[] GetClickDocActivities()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetClickDocActivities)}|{DateTime.Now.ToString("o")}");
            // A plain server pass-through with tracing around it.
            ClickDocActivityDef[] activities = Server.GetClickDocActivities();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetClickDocActivities)}|{DateTime.Now.ToString("o")}");
            return activities;
        }

        public ClickDocCalsWHInfoDef[] GetClickDocCalsWHInfo()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetClickDocCalsWHInfo)}|{DateTime.Now.ToString("o")}|");
            // A plain server pass-through with tracing around it.
            ClickDocCalsWHInfoDef[] calendarsWH = server.GetClickDocCalsWHInfo();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetClickDocCalsWHInfo)}|{DateTime.Now.ToString("o")}|");
            return calendarsWH;
        }

        // Is cached
        //
        public ClickDocCorrelators GetClickDocCorrelators()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetClickDocCorrelators)}|{DateTime.Now.ToString("o")}");
            ClickDocCorrelators correlators = Cache.GetClickDocCorrelators();
            // Cache signals a miss with null; a server result is stored so that later calls skip
            // the server.
            if (correlators == null)
            {
                correlators = Server.GetClickDocCorrelators();
                Cache.SetClickDocCorrelators(correlators);
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetClickDocCorrelators)}|{DateTime.Now.ToString("o")}");
            return correlators;
        }

        public ClickDocInfo GetClickDocInfo()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetClickDocInfo)}|{DateTime.Now.ToString("o")}");
            // Fetched fresh on every call.
            ClickDocInfo res = server.GetClickDocInfo();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetClickDocInfo)}|{DateTime.Now.ToString("o")}");
            return res;
        }

        public Appointment[] GetClickDocPendingPreAppointments()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetClickDocPendingPreAppointments)}|{DateTime.Now.ToString("o")}|");
            // A synchronous call with no calendar filter; GetClickDocAppsForApprovalObservable is
            // the filtered, asynchronous form.
            Appointment[] apps = Server.GetClickDocPendingPreAppointments();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetClickDocPendingPreAppointments)}|{DateTime.Now.ToString("o")}|");
            return apps;
        }

        public string GetClickDocWebCalUserLink(Guid calendarId, ClickDocLinkDestination linkDestination)
        {
            // The entry trace records both the calendar and the link destination; the returned URL
            // is passed through unchanged.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetClickDocWebCalUserLink)}|{DateTime.Now.ToString("o")}|{calendarId}|{linkDestination}");
            string url = server.GetClickDocWebCalUserLink(calendarId, linkDestination);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetClickDocWebCalUserLink)}|{DateTime.Now.ToString("o")}|");
            return url;
        }

        public ActivityContextGroup[] GetCurrentContextActivities(TimeSegmentWHInfo timeSegmentWHInfo, int userid, IEnumerable<Guid> pinnedCalendars, IEnumerable<Guid> activeCalendars)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetCurrentContextActivities)}|{DateTime.Now.ToString("o")}|");
            // All four context arguments go to the server unchanged.
            ActivityContextGroup[] result = server.GetCurrentContextActivities(timeSegmentWHInfo, userid, pinnedCalendars, activeCalendars);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetCurrentContextActivities)}|{DateTime.Now.ToString("o")}|");
            return result;
        }

        public IObservable<DayNote[]> GetDayNoteByDatesObservable(DateTime[] days)
        {
            // Starts with a single empty array, so on servers older than the required version the
            // caller gets no notes and no request is sent.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetDayNoteByDatesObservable)}|{DateTime.Now.ToString("o")}|{string.Join(",", days)}");
            IObservable<DayNote[]> fromServer = Observable.Return(new DayNote[] { });
            if (new System.Version("1.1.695.0").CompareTo(ServerVersion) <= 0)
            {
                // Cache is checked when the method is called, not when the observable is
                // subscribed.
                DayNote[] things = Cache.GetDaysNotes(days);
                if (things == null)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(GetDayNoteByDatesObservable)}.FromServer|{DateTime.Now.ToString("o")}");
                    // Defer makes each Retry attempt send a new request; Retry(3) allows up to
                    // three attempts before the error reaches the subscriber. Only a successful
                    // result is cached, stored under the same days array.
                    fromServer = Observable.Defer(() =>
                        Observable.FromAsyncPattern<DateTime[], DayNote[]>(server.BeginGetDaysNotes, server.EndGetDaysNotes)(days)
                    ).Retry(3).Do(notes =>
                    {
                        Cache.SetDayNotes(days, notes);
                    });
                }
                else
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(GetDayNoteByDatesObservable)}.FromCache|{DateTime.Now.ToString("o")}");
                    fromServer = Observable.Return(things);
                }
            }
            // The exit trace lists the day of the month of each requested date and the notes that
            // came back, whether they came from the server, from Cache or as the empty default.
            return fromServer.Do(r => Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetDayNoteByDatesObservable)}|{DateTime.Now.ToString("o")}|PTC|{string.Join(", ", days.ToList().Select(x => x.Date.Day.ToString()).ToArray())}|{string.Join<object>(", ", r)}"));
        }

        public cz.valvivex.com.EBooking.EsActivityDef[] GetEsActivities()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetEsActivities)}|{DateTime.Now.ToString("o")}|");
            cz.valvivex.com.EBooking.EsActivityDef[] eActivities = Server.GetEsActivities();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetEsActivities)}|{DateTime.Now.ToString("o")}|");
            return eActivities;
        }

        /// <summary>
        /// Chooses a builder by function name. An unknown name throws ArgumentException right away,
        /// before any observable exists.
        /// </summary>
        public IObservable<XmlElement> GetG2FuncObserver(string func, XmlElement xmlElement)
        {
            IObservable<XmlElement> response;

            switch (func)
            {
                case "PrehledTerminuPacienta":
                    // A new builder is created on every call and given the caller's XML element.
                    PrehledTerminuPacientaBuilder builder1 = new PrehledTerminuPacientaBuilder(this);
                    response = builder1.GetObserver(xmlElement);
                    break;
                case "DenniRozpisDleDoktoru":
                    // This builder is created once, kept in a field and reused on later calls;
                    // xmlElement is not passed to it.
                    if (denniRozpisDleDoktoruBuilder == null)
                        denniRozpisDleDoktoruBuilder = new DenniRozpisDleDoktoruBuilder(this);
                    response = denniRozpisDleDoktoruBuilder.GetObserver();
                    break;
                default:
                    throw new ArgumentException($"Neznámá funkce {func}.");
            }
            // The full OuterXml of every emitted document is traced.
            return response.Do(x =>
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(GetG2FuncObserver)}.DOCUMENT|{DateTime.Now.ToString("o")}|{x.OuterXml}");
            });
        }

        public G2QueueAppointment[] GetG2QueueAppointments(Guid[] appIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetG2QueueAppointments)}|{DateTime.Now.ToString("o")}|");
            G2QueueAppointment[] qas = new G2QueueAppointment[] { };
            if (new System.Version("1.1.832.0").CompareTo(ServerVersion) <= 0)
            {
                try
                {
                    qas = server.GetG2QueueAppointments(appIds);
                }
                catch (Exception e)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(GetG2QueueAppointments)} FAILED|{DateTime.Now.ToString("o")}|{e.ToString()}");
                    // Rethrowing with throw keeps the original stack trace after the failure has
                    // been traced.
                    throw;
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetG2QueueAppointments)}|{DateTime.Now.ToString("o")}");
            return qas;
        }

        public cz.valvivex.com.EBooking.GlobalActivityDef[] GetGlobalActivities()
        {
            // Cache-aside lookup; the trace lines are written only when the server is actually
            // called.
            var activities = Cache.GetGlobalActivities();
            if (activities == null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetGlobalActivities)}|{DateTime.Now.ToString("o")}|");
                activities = Server.GetGlobalActivities();
                Cache.SetGlobalActivities(activities);
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetGlobalActivities)}|{DateTime.Now.ToString("o")}|");
            }
            return activities;
        }

        public ImportDataStatus GetImportDataFromAISStatus()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetImportDataFromAISStatus)}|{DateTime.Now.ToString("o")}");
            // Reads the AIS import status from the server on every call, with no caching.
            ImportDataStatus res = Server.GetImportDataFromAISStatus();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetImportDataFromAISStatus)}|{DateTime.Now.ToString("o")}");
            return res;
        }

    }
}
