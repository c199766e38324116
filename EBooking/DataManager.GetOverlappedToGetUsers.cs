/*
 * Client-side data access for the booking calendar, forwarding each request to the remote Server
 * object and returning its answer as an array, list or Rx observable. Synchronous methods wrap one
 * Server call between a "+name" and a "-name" trace line, written only when ssIntf is enabled.
 * Observable methods adapt Server's Begin/End method pairs with Observable.FromAsyncPattern,
 * mostly inside Observable.Defer so the request is sent per subscription, some adding retries or
 * turning errors into null. Several methods compare ServerVersion with a minimum version and fall
 * back to an older server call or an empty result. User activities are read through Cache before
 * the server is asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EbookingContract;
using System.Diagnostics;
using System.Reactive.Linq;
using valvivex.lib;
using EbookingContract.WorkingHours;
using EBooking.Import;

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
        IImportModelDataManager,
        ICalendarsGroupsManagement
    {
        // Server appointments are converted to the client type with AppToAppCli and Config; the
        // closing trace logs the count, or 0 when the result is null.
        public AppointmentCli[] GetOverlappedEsAppointments(DateTime dateTimeFrom)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetOverlappedEsAppointments|{DateTime.Now:o}|{dateTimeFrom:o}");
            var res = AppToAppCli(Server.GetOverlappedEsAppointments(dateTimeFrom), Config);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetOverlappedEsAppointments|{DateTime.Now:o}|{res?.Length ?? 0}");
            return res;
        }
        // Plain pass-through of one patient id; unlike the batch variants below, the trace lines
        // carry no arguments.
        public Patient GetPatientInfo(int aisPatId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPatientInfo|{DateTime.Now:o}|");
            var res = Server.GetPatientInfo(aisPatId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPatientInfo|{DateTime.Now:o}|");
            return res;
        }
        public Patient[] GetPatientsInfo(int[] aisPatIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPatientsInfo|{DateTime.Now:o}|");
            var res = Server.GetPatientsInfo(aisPatIds);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPatientsInfo|{DateTime.Now:o}|");
            return res;
        }
        // The incoming list is logged in full before any filtering, so the trace shows ids that
        // never reach the server.
        public Patient[] GetPatientInfoByFullIds(string[] fullPatientIds)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPatientInfoByFullIds|{DateTime.Now:o}|{string.Join(",", fullPatientIds)}");
            // Ids are cleaned before the call: nulls are skipped, text that fails int.TryParse
            // becomes 0 and is dropped along with a real "0", and duplicates are removed. Example:
            // {"12", null, "abc", "12", "0", "7"} gives {12, 7}.
            var intPatIds = fullPatientIds.Where(patid => patid != null).Select(pid =>
                    {
                        int intPatId;
                        int.TryParse(pid, out intPatId);
                        return intPatId;
                    }).Where(pid => pid != 0).Distinct().ToArray()
                ;
            var res = Server.GetPatientsInfo(intPatIds);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPatientInfoByFullIds|{DateTime.Now:o}|");
            return res;
        }

        // Defer makes the Begin/End pair run again for every subscription and not at all until
        // someone subscribes; there is no tracing, retry or error handling here.
        public IObservable<Patient> GetPatientInfoObservable(int patientId)
        {
            return Observable.Defer(() =>
                    Observable.FromAsyncPattern<int, Patient>(Server.BeginGetPatientInfo,
                        Server.EndGetPatientInfo)(patientId))
                ;
        }
        public string GetPatientIdByRc(string patientRc)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPatientIdByRc|{DateTime.Now:o}|{patientRc}");
            var res = Server.GetPatientIdByRc(patientRc);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPatientIdByRc|{DateTime.Now:o}");
            return res;
        }
        public IObservable<PatientNote[]> GetPatientNoteByUsersIdObservable(string[] usersId)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                $"[{ssIntf.DisplayName}]|+GetPatientNoteByUsersIdObservable|{DateTime.Now:o}|{string.Join(",", usersId)}");

            IObservable<PatientNote[]> rc;
            // CompareTo <= 0 means ServerVersion is at least 1.1.1227.0; older servers yield an
            // empty array at once. Retry with count 3 resubscribes the deferred call, so the
            // request is attempted at most three times before the error reaches the subscriber.
            if (new Version("1.1.1227.0").CompareTo(ServerVersion) <= 0)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|GetPatientNoteByUsersIdObservable.FromServer|{DateTime.Now:o}");
                rc = Observable.Retry(Observable.Defer(() =>
                        Observable.FromAsyncPattern<string[], PatientNote[]>(Server.BeginGetPatientsNote,
                            Server.EndGetPatientsNote)
                    (usersId)), 3);
            }
            else
            {
                rc = Observable.Return(new PatientNote[0]);
            }
            // Do logs each result, joining the notes with their ToString; the log line is written
            // per emitted value, so it appears only when a result arrives.
            return rc.Do(r => Trace.WriteLineIf(ssIntf.Enabled,
                $"[{ssIntf.DisplayName}]|-GetPatientNoteByUsersIdObservable|{DateTime.Now:o}|PTC|{string.Join(", ", usersId)}|{string.Join<object>(", ", r)}"));
        }
        // Paging is driven by lastItemAnchor, number (default 100) and direction; both branches
        // pass these through unchanged.
        public List<PatientSearchItemData> GetPatients(string searchFragment, string lastItemAnchor, int number = 100, bool direction = true)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                $"[{ssIntf.DisplayName}]|+GetPatients|{DateTime.Now:o}|");
            var list = new List<PatientSearchItemData>();
            // Servers from 1.1.1399.0 return search items directly through GetPatients2. Older
            // servers return plain patients, so each is wrapped with an anchor built by
            // GetDepricatedAnchor and null as the third argument. The empty list created above is
            // replaced in both branches.
            if (new Version("1.1.1399.0").CompareTo(ServerVersion) <= 0)
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    $"[{ssIntf.DisplayName}]|*GetPatients -> new fct|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{ServerVersion}");
                // The cast to IDataManagerServer is needed because GetPatients and GetPatients2
                // are called through that interface, not through Server's declared type.
                list = ((cz.valvivex.com.EBooking.IDataManagerServer)Server).GetPatients2(searchFragment, lastItemAnchor, number, direction).ToList();
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled,
                    $"[{ssIntf.DisplayName}]|*GetPatients -> old fct|{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}|{ServerVersion}");
                list = ((cz.valvivex.com.EBooking.IDataManagerServer)Server).GetPatients(searchFragment, lastItemAnchor, number, direction).Select(pat => new PatientSearchItemData(pat, PatientSearchItemData.GetDepricatedAnchor(pat), null)).ToList();
            }
            Trace.WriteLineIf(ssIntf.Enabled,
                $"[{ssIntf.DisplayName}]|-GetPatients|{DateTime.Now:o}|");
            return list;
        }

        public IObservable<PaciCrate[]> GetPatientsInfo2Observable(int[] patientIds, string[] dataRequest)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                $"[{ssIntf.DisplayName}]|+GetPatientsInfo2Observable|{DateTime.Now:o}|{string.Join(",", patientIds)}|{string.Join(",", dataRequest)}");
            IObservable<PaciCrate[]> rc;
            // Requires ServerVersion of at least 1.1.1423.0, otherwise an empty PaciCrate array is
            // emitted.
            if (new Version("1.1.1423.0").CompareTo(ServerVersion) <= 0)
            {
                rc = Observable.Defer(() =>
                        Observable.FromAsyncPattern<int[], string[], PaciCrate[]>(Server.BeginGetPatientsInfo2,
                            Server.EndGetPatientsInfo2)(
                    patientIds, dataRequest));
            }
            else
            {
                rc = Observable.Return(new PaciCrate[0]);
            }
            // Because the request is deferred, this closing trace is written when the observable
            // is built, before any server call has happened.
            Trace.WriteLineIf(ssIntf.Enabled,
                $"[{ssIntf.DisplayName}]|-GetPatientsInfo2Observable|{DateTime.Now:o}|");
            return rc;
        }

        // Same deferred Begin/End adaptation as the single-patient variant, with no tracing or
        // retry.
        public IObservable<Patient[]> GetPatientsInfoObservable(int[] patientIds)
        {
            return Observable.Defer(() =>
                    Observable.FromAsyncPattern<int[], Patient[]>(Server.BeginGetPatientsInfo,
                        Server.EndGetPatientsInfo)(
                patientIds));
        }
        // Synchronous counterpart of the note observable above, without its version check or
        // retries.
        public PatientNote[] GetPatientsNote(string[] patientAisId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPatientsNote|{DateTime.Now:o}|");
            var rc = Server.GetPatientsNote(patientAisId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPatientsNote|{DateTime.Now:o}|");
            return rc;
        }
        public IObservable<System.Xml.XmlElement> GetPendingAppointmentsObservable(System.Xml.XmlElement xmlElement)
        {
            // There is no Defer here, so FromAsyncPattern starts the request as soon as this
            // method runs, and later subscribers share that single result. The current user id,
            // the machine name and ClientId go with the XML. Any exception is traced and replaced
            // by a single null element, so subscribers see null rather than OnError.
            return Observable.Catch(
                Observable.FromAsyncPattern<XmlElement, int, string, string, XmlElement>(Server.BeginGetPendingAppointments,
                            Server.EndGetPendingAppointments)
                    (xmlElement, aisUserId, Environment.MachineName, ClientId),
                (Exception ex) => Observable.Return(ex)
                    .Do(x => Trace.WriteLineIf(ssIntf.Enabled,
                        $"[{ssIntf.DisplayName}]|GetPendingAppointments.Catch|{DateTime.Now:o}|{x}"))
                    .Select(x => (XmlElement)null));
        }
        public cz.valvivex.com.EBooking.PlanningSource[] GetPlanningSources()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPlanningSources|{DateTime.Now:o}|");
            var planSour = Server.GetPlanningSources();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPlanningSources|{DateTime.Now:o}|");
            return planSour;
        }
        public XmlElement GetPrintColumns()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPrintColumns|{DateTime.Now:o}|");
            var rc = Server.GetPrintColumns();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPrintColumns|{DateTime.Now:o}|");
            return rc;
        }
        // Client appointments are converted back to the server type with AppCliToApp before the
        // print request is sent.
        public PrintDataDef[] GetPrintData(PrintPlanModeEnum printPlanModeEnum, DateSegmentRef[] dateRefs, string patientid, AppointmentCli[] appointment, bool? includeDeletedApps)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPrintData|{DateTime.Now:o}|");
            var rc = Server.GetPrintData(printPlanModeEnum, dateRefs, patientid, AppCliToApp(appointment), includeDeletedApps);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPrintData|{DateTime.Now:o}|");
            return rc;
        }
        public PrintDataDef[] GetPrintDataForPatientSummary(DateTime startDate, DateTime endDate, string patientid, bool? includeDeletedApps)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPrintDataForPatientSummary|{DateTime.Now:o}|");
            var rc = Server.GetPrintDataForPatientSummary(startDate, endDate, patientid, includeDeletedApps);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPrintDataForPatientSummary|{DateTime.Now:o}|");
            return rc;
        }
        public PrintTemplate[] GetPrintTemplates(PrintPlanModeEnum printPlanModeEnum)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetPrintTemplates|{DateTime.Now:o}|");
            var rc = Server.GetPrintTemplates(printPlanModeEnum);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetPrintTemplates|{DateTime.Now:o}|");
            return rc;
        }

        // Null start or end dates are passed through to the server unchanged.
        public IObservable<ToDoTaskSatisfactionSugest[]> GetSatisfactoryToDoTasksObservable(Guid[] calendars, DateTime? startDate, DateTime? endDate)
        {
            return Observable.Defer(() =>
                    Observable.FromAsyncPattern<Guid[], DateTime?, DateTime?, ToDoTaskSatisfactionSugest[]>(
                        Server.BeginGetSatisfactoryToDoTasks, Server.EndGetSatisfactoryToDoTasks)(
                calendars, startDate, endDate));
        }

        // A null answer from the server becomes an empty list, so callers can always enumerate the
        // result.
        public List<ServiceScript> GetServiceScripts()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetServiceScripts|{DateTime.Now:o}|");
            var scripts = Server.GetServiceScripts();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetServiceScripts|{DateTime.Now:o}|");
            return scripts != null ? scripts.ToList() : new List<ServiceScript>();
        }
        // The deferred SetConfig call sends config.Element together with config.OriginalConfig,
        // the user id string and the machine name, and is retried up to three attempts in total.
        // If all fail, Catch traces the exception and emits a single null, so a failed save never
        // reaches the subscriber as an error.
        public IObservable<object> GetSetConfigWithRetryObservable(IConfig config)
        {
            return Observable.Catch(Observable.Retry(
                Observable.Defer(() =>
                        Observable.FromAsyncPattern<XmlElement, string, string, XmlElement, object>(
                            Server.BeginSetConfig, Server.EndSetConfig)(config.Element, aisUserIdString,
                        Environment.MachineName,
                        config.OriginalConfig)), 3),
                (Exception ex) =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled,
                        $"[{ssIntf.DisplayName}]|SaveConfiguration - EXCEPTION|{DateTime.Now:o}|{ex}");
                    return Observable.Return((object)null);
                });
        }

        // Errors are traced and converted into a single null array; unlike the config save there
        // is no retry.
        public IObservable<ToDoTask[]> GetToDoTasksByPatientObservable(int patId, bool includeInactive)
        {
            return
                Observable.Catch(Observable.Defer(() =>
                        Observable.FromAsyncPattern<int, bool, ToDoTask[]>(Server.BeginGetToDoTasksByPatient,
                            Server.EndGetToDoTasksByPatient)(
                    patId, includeInactive)), (Exception ex) =>
                {
                    Trace.WriteLineIf(ssIntf.Enabled,
                        $"[{ssIntf.DisplayName}]|GetToDoTasksByPatientObservable - EXCEPTION|{DateTime.Now:o}|{ex}");
                    return Observable.Return((ToDoTask[])null);
                });
        }

        // Direct server call with no tracing.
        public ToDoTask[] GetToDoTasksByApp(Guid appId)
        {
            return Server.GetToDoTasksByApp(appId);
        }
        // Deferred like the other query observables; errors propagate to the subscriber unchanged.
        public IObservable<ToDoTask[]> GetToDoTasksObservable(DateTime startDate, DateTime endDate)
        {
            return Observable.Defer(() =>
                    Observable.FromAsyncPattern<DateTime, DateTime, ToDoTask[]>(Server.BeginGetToDoTasks,
                        Server.EndGetToDoTasks)(startDate, endDate));
        }
        public UserActivityDef[] GetUserActivities(string userid)
        {
            // A null from the cache counts as a miss: only then is the server asked and its answer
            // stored under the same user id, and only this path is traced.
            UserActivityDef[] activities = Cache.GetUserActivities(userid);
            if (activities == null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetUserActivities|{DateTime.Now:o}|{userid}");
                activities = Server.GetUserActivities(userid);
                Cache.SetUserActivities(userid, activities);
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetUserActivities|{DateTime.Now:o}|");
            }
            return activities;
        }
        // Goes to the server every time; Cache is not consulted here.
        public UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetUserActivitiesByGlobalActivity|{DateTime.Now:o}|{globalActId}");
            var activities = Server.GetUserActivitiesByGlobalActivity(globalActId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetUserActivitiesByGlobalActivity|{DateTime.Now:o}|");
            return activities;
        }

        public ActivityGroup[] GetUserActivityGroups(string userid)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetUserActivityGroups|{DateTime.Now:o}|");
            var activityGroups = Server.GetUserActivityGroups(userid);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetUserActivityGroups|{DateTime.Now:o}|");
            return activityGroups;
        }


        // Uses the logged-in user's id and computer name from loginInfo.
        public List<User> GetUsers()
        {
            return GetUsers(loginInfo.AisUserId, loginInfo.CompName);
        }

        public List<User> GetUsers(int aisUserId, string compName)
        {
            // Result is GetAllUsers with disabled users removed; the two arguments are not used in
            // this body.
            return GetAllUsers().Where((u) => !u.IsDisabled).ToList();
        }

        public AvatarDef[] GetUsersAvatars(string[] userids)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetUsersAvatars|{DateTime.Now:o}");
            AvatarDef[] avatars;
            // Servers older than 1.1.1027.0 get an empty array. Otherwise the enabled users from
            // GetUsers are passed with the requested ids to the overload that builds the avatars.
            if (new Version("1.1.1027.0").CompareTo(ServerVersion) <= 0)
            {
                var userDefs = GetUsers();
                avatars = GetUsersAvatars(userDefs, userids);
            }
            else
            {
                avatars = new AvatarDef[0];
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetUsersAvatars|{DateTime.Now:o}|");
            return avatars;
        }

    };
}
