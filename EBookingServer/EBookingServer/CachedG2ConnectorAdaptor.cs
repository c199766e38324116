/*
 * Wraps a G2ConnectorAdaptor for one logged-in client, forwarding each call with the login info
 * held by the instance and serving the institution e-services info and the user list from an
 * injected cache when it can. The e-services info is cached under the inner adaptor's Dbid, and
 * the user list under the client's AisDbId. Before caching, users are given their redirects and
 * avatar hashes. When the per-instance UsersHash sees that the list has changed, GetUsers updates
 * the calendar list on the data manager passed to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ECommunicationServerService.eMessage.eBooking;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EBooking.EServices;
using EBooking;

namespace EBookingServer
{
    class CachedG2ConnectorAdaptor
    {
        /// <summary>
        /// Trace switch named after the lower-cased class name, enabled by default through the
        /// value "1".
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(CachedG2ConnectorAdaptor).Name.ToLowerInvariant(), @"Protokoluje rozhranni " + typeof(CachedG2ConnectorAdaptor).ToString(), "1");

        private readonly ICachedG2ConnectorAdaptorCache cache;
        private readonly ILoginInfoServerSide2 loginInfo;
        private readonly EBooking.G2ConnectorAdaptor inner;
        /// <summary>
        /// Remembers the user list last seen by this instance, so UsersChanged can tell whether the
        /// calendar list must be refreshed.
        /// </summary>
        private readonly UsersHash usersHash = new UsersHash();

        public CachedG2ConnectorAdaptor(G2ConnectorAdaptor inner, ICachedG2ConnectorAdaptorCache cache, ILoginInfoServerSide2 loginInfo)
        {
            this.inner = inner;
            this.cache = cache;
            this.loginInfo = loginInfo;
        }

        public System.Guid Dbid
        {
            get
            {
                return this.inner.Dbid;
            }
        }

        public EBooking.G2ServerCapabilities G2Capabilities
        {
            get
            {
                return this.inner.G2Capabilities;
            }
        }

        public User[] GetAllUsers()
        {
            return inner.GetAllUsers(loginInfo);
        }

        public EServicesInfo GetEServicesInfo()
        {
            EServicesInfo info;
            // Only a cache miss reaches the inner adaptor. The fetched info is stored under the
            // same Dbid, so later calls for this database skip the remote call.
            if (!cache.TryGetVxInstitutionKey(inner.Dbid, out info))
            {
                info = inner.GetEServicesInfo(loginInfo);
                cache.SetVxInstitutionKey(inner.Dbid, info);
            }

            return info;
        }

        public EServicesInfo GetEServicesInfoWithKey()
        {
            return inner.GetEServicesInfoWithKey(loginInfo);
        }

        public cz.valvivex.com.EBooking.Patient GetPatientInfo(string patientId)
        {
          return inner.GetPatientInfo(patientId);
        }

        public cz.valvivex.com.EBooking.Patient[] GetPatientsInfo(string[] patientIds)
        {
          return inner.GetPatientsInfo(patientIds, loginInfo);
        }

        public cz.valvivex.com.EBooking.Patient[] GetPatients(string searchFragment, string lastPatientName, int number = 100, bool direction = true)
        {
          return inner.GetPatients(searchFragment, lastPatientName, number, direction, loginInfo);
        }

        /// <summary>
        /// The parameter named inner shadows the field. this.inner fetches the users, while
        /// redirects, avatar hashes and the calendar update go to the passed data manager.
        /// </summary>
        public User[] GetUsers(EBooking.DataManagerServerImpl inner, bool includeDisabled)
        {
            User[] users = cache.GetUsers(loginInfo.AisDbId);
            // A cached list that lacks the calling user is treated as stale. For example, cached
            // AisIds 3 and 5 with AisUserId 7 drop the cache and force a reload.
            if ((users != null) && (users.Where(x => x.AisId == loginInfo.AisUserId).FirstOrDefault() == null))
            {
                // zneplatítění cache kvůli že tam není klient sám
                cache.RevokeUsers(loginInfo.AisDbId);
                users = null;
            }

            if (users == null)
            {
                users = this.inner.GetAllUsers(loginInfo);

                UserRedirect[] redirects = inner.GetUserRedirects();

                UserToolbox.UpdateUsersWithUserRedirects(loginInfo.AisDbId, users, redirects);

                var avatarsHashes = inner.GetUsersAvatarsHashes(users.Select(u => u.AisId.ToString()).ToArray());

                UserToolbox.UpdateUsersWithAvatarHashes(users, avatarsHashes);

                // The calendar list is updated only when the rebuilt list differs from what this
                // instance saw before, but the cache is filled either way.
                if (usersHash.UsersChanged(users, false))
                {
                    inner.UpdateCalendarList(users, loginInfo.AisDbId, loginInfo.AisUserId,
                                             loginInfo.CompName);
                }

                cache.SetUsers(users, loginInfo.AisDbId);
            }

            // Filtering happens after caching, so the cache keeps disabled users and a later call
            // that asks for them needs no reload.
            if (!includeDisabled)
            {
                users = users.Where(x => !x.IsDisabled).ToArray();
            }

            return users;
        }

        public void LogAppointmentChange(AppointmentChangeInfo info, string oldPhysicianAisId, string newPhysicianAisId)
        {
            inner.LogAppointmentChange(info, oldPhysicianAisId, newPhysicianAisId, this.loginInfo);
        }

        public Dictionary<string, EBooking.EServices.EsAbstractPatient> MapUsrAV(IEnumerable<string> pacIds)
        {
            return inner.MapUsrAV(pacIds, this.loginInfo);
        }

        public void MapUsrE(IEservicesPatient esPatient, out string pacId)
        {
            inner.MapUsrE(esPatient, out pacId, this.loginInfo);
        }

        public bool TryGetAuthUsers(out AuthorizedUser[] authUsers)
        {
            return inner.TryGetAuthUsers(out authUsers);
        }

        public void ValidApp(EBooking.EServices.AppointmentRequest rq)
        {
            inner.ValidApp(rq, this.loginInfo);
        }
    }
}
