/*
 * Implements IG2Connector mostly by passing calls through to a CachedG2ConnectorAdaptor, which the
 * constructor builds from the raw adaptor, the cache and the login info. Two methods do their own
 * work. GetAuthUsers asks the cached adaptor first and, if that fails, builds the list from
 * GetUsers. GetPatientsWithTask reads active tasks from the data manager, looks up their patients
 * through the raw, uncached adaptor, and groups and sorts the tasks per patient. Both log entry
 * and exit through a trace switch.
 */
using cz.valvivex.com.EBooking;

using EBooking.EServices;

namespace EBookingServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using valvivex.lib.service;


    using EbookingContract;

    using EBooking;
    using System.Configuration;

    public class DataManagerSuperior : IG2Connector
    {
        /// <summary>
        /// The switch is named after the lower-cased class name and defaults to "1", so tracing is
        /// on unless configuration turns it off.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(
            typeof(DataManagerSuperior).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(DataManagerSuperior).ToString(),
            "1");

        /// <summary>
        /// The raw adaptor is kept next to the cached one so that GetPatientsWithTask can pass the
        /// caller's own login info.
        /// </summary>
        private EBooking.G2ConnectorAdaptor adaptor;
        private CachedG2ConnectorAdaptor cachedAdaptor;
        private EBooking.DataManagerServerImpl dataManager;

        public DataManagerSuperior(
            EBooking.G2ConnectorAdaptor g2adaptor,
            ICachedG2ConnectorAdaptorCache cache,
            ILoginInfoServerSide2 loginInfo,
            EBooking.DataManagerServerImpl dataManager)
        {
            this.cachedAdaptor = new CachedG2ConnectorAdaptor(g2adaptor, cache, loginInfo);
            this.adaptor = g2adaptor;
            this.dataManager = dataManager;
        }

        public Guid Dbid
        {
            get
            {
                return this.dataManager.LoginInfo.AisDbId;
            }
        }

        public AuthorizedUser[] GetAuthUsers()
        {
            Trace.WriteLineIf(
                ssIntf.Enabled,
                string.Format(
                    "[{0}]|+G2ConnectorAdaptor.GetAuthUsers|{1}",
                    ssIntf.DisplayName,
                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            var result = new AuthorizedUser[0];
            // The capability check uses the Dbid of the cached adaptor, not this class's Dbid,
            // which comes from the data manager.
            bool support = cachedAdaptor.G2Capabilities.IsMethodGetAuthUsersSupported(cachedAdaptor.Dbid);
            if (support)
            {
                // A supported method can still fail here, and a false result also sends control to
                // the fallback below.
                support = this.cachedAdaptor.TryGetAuthUsers(out result);
            }
            if (!support)
            {
                // The fallback goes through this class's own GetUsers. A role of "v" or "V"
                // becomes ADMIN and any other role becomes USER; for example, Role "v" with AisId
                // 17 gives ("name", "17", "ADMIN").
                result = ((IG2Connector)this).GetUsers().Select(u => new AuthorizedUser(u.Name, u.AisId.ToString(), u.Role.ToUpper() == "V" ? "ADMIN" : "USER")).ToArray();
            }
            Trace.WriteLineIf(
                ssIntf.Enabled,
                string.Format(
                    "[{0}]|-G2ConnectorAdaptor.GetAuthUsers|{1}",
                    ssIntf.DisplayName,
                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return result;
        }

        public EServicesInfo GetEServicesInfo()
        {
            return this.cachedAdaptor.GetEServicesInfo();
        }

        public EServicesInfo GetEServicesInfoWithKey()
        {
            return this.cachedAdaptor.GetEServicesInfoWithKey();
        }

        public Patient GetPatientInfo(string patientId)
        {
            return this.cachedAdaptor.GetPatientInfo(patientId);
        }

        public Patient[] GetPatientsInfo(string[] patientIds)
        {
            return this.cachedAdaptor.GetPatientsInfo(patientIds);
        }

        public Patient[] GetPatients(string searchFragment, string lastPatientName, int number = 100, bool direction = true)
        {
            return this.cachedAdaptor.GetPatients(searchFragment, lastPatientName, number, direction);
        }

        public PatientSearchItemData[] GetPatientsWithTask(ILoginInfo loginInfo)
        {
            Trace.WriteLineIf(
                ssIntf.Enabled,
                string.Format(
                    "[{0}]|+GetPatientsWithTask|{1}",
                    ssIntf.DisplayName,
                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            ToDoTask[] toDoTasks = null;

            // Only the exact value "1" selects the older task query. A missing key or any other
            // value uses GetToDoTasksActiveWithPatient2. Either way, tasks without a PatientId are
            // dropped.
            string useOldVerPatsWithTaskInSeaPats = ConfigurationManager.AppSettings["useOldVerPatsWithTaskInSeaPats"];
            if ("1".Equals(useOldVerPatsWithTaskInSeaPats))
            {
                toDoTasks = this.dataManager
                   .GetToDoTasksActiveWithPatient()
                   .Where(x => !string.IsNullOrEmpty(x.PatientId))
                   .ToArray();

            } else
            {
                toDoTasks = this.dataManager
                    .GetToDoTasksActiveWithPatient2()
                    .Where(x => !string.IsNullOrEmpty(x.PatientId))
                    .ToArray();
            }

            PatientSearchItemData[] patientSearchItemDatas = null;
            if (toDoTasks != null && toDoTasks.Length != 0)
            {
                // One id is sent per task, so a patient with several tasks is requested more than
                // once.
                var patients = this.adaptor.GetPatientsInfo(
                    toDoTasks.Select(x => x.PatientId).ToArray(),
                    loginInfo);

                patientSearchItemDatas = toDoTasks
                   .GroupBy(task => task.PatientId)
                   .Select(taskGroup =>
                   {
                       // A group whose patient was not returned gives null and is filtered out
                       // below. Its tasks then never appear in the result.
                       var pac = patients.Where(p => p != null && p.PatientAisId == taskGroup.First().PatientId).FirstOrDefault();

                       if (pac != null)
                       {
                           // Builds an identity from name, birth number and AIS id with a fixed
                           // "pac_todo" suffix.
                           var identity = $"{pac.Name}|{pac.Rc}|{pac.PatientAisId}|pac_todo";


                           return new PatientSearchItemData
                               (
                               pac,
                               identity,
                               taskGroup.ToArray());
                       }
                       return null;
                   })
                   .Where(x => x != null)
                   .ToArray();
            }

            // Without tasks or matched patients, the caller gets an empty array instead of null.
            PatientSearchItemData[] result = new PatientSearchItemData[0];
            if (patientSearchItemDatas != null)
            {
                // The second OrderBy becomes the primary key. Because LINQ ordering is stable,
                // Name acts only as a tie-breaker among equal NearestTaskEndDate values.
                result = patientSearchItemDatas
                    .OrderBy(x => x.Name)
                    .OrderBy(x => x.NearestTaskEndDate)
                    .ToArray();
            }

            Trace.WriteLineIf(
                ssIntf.Enabled,
                string.Format(
                    "[{0}]|-GetPatientsWithTask|{1}",
                    ssIntf.DisplayName,
                    string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));

            return result;
        }

        public User[] GetUsers()
        {
            // Goes through the cache with this instance's data manager and a false flag.
            return this.cachedAdaptor.GetUsers(dataManager, false);
        }

        public void LogAppointmentChange(AppointmentChangeInfo info, string oldPhysicianAisId, string newPhysicianAisId)
        {
            this.cachedAdaptor.LogAppointmentChange(info, oldPhysicianAisId, newPhysicianAisId);
        }

        public Dictionary<string, EsAbstractPatient> MapUsrAV(IEnumerable<string> pacIds)
        {
            return this.cachedAdaptor.MapUsrAV(pacIds);
        }

        public void MapUsrE(IEservicesPatient esPatient, out string pacId)
        {
            this.cachedAdaptor.MapUsrE(esPatient, out pacId);
        }

        public void ValidApp(AppointmentRequest rq)
        {
            this.cachedAdaptor.ValidApp(rq);
        }
    }
}
