/*
 * Serves the permission-manager server interfaces by forwarding each call to the DataManager,
 * config or AIS info given at construction. The constructor rejects a null DataManager or AIS info
 * but accepts a null config, which GetAppointments passes on unchanged.
 */
using EbookingContract;
using System;
using System.Linq;

namespace EBooking
{
    public class PermissionManagerDataManagerWrapper : IPermissionManagerDataManagerServer, IPermissionManagerDataManagerServerImpl, IIntersectionExistServerImpl
    {
        private IPermissionManagerWrapperAisInfo aisinfo;

        private IConfig config;

        private DataManager datamanager;

        public PermissionManagerDataManagerWrapper(DataManager datamanager,  IConfig config, IPermissionManagerWrapperAisInfo aisinfo)
        {
            if (datamanager == null) throw new ArgumentNullException(nameof(datamanager));
            if (aisinfo == null) throw new ArgumentNullException(nameof(aisinfo));

            this.datamanager = datamanager;
            this.aisinfo = aisinfo;
            this.config = config;
        }

        /// <summary>
        /// aisDbId is not used, so every id yields the single AIS type held by aisinfo.
        /// </summary>
        public string GetAisTypeByAisDbId(Guid aisDbId)
        {
            return aisinfo.AisType;
        }

        /// <summary>
        /// aisUserId is not used here; only the date segments and the stored config reach the
        /// DataManager.
        /// </summary>
        public cz.valvivex.com.EBooking.Appointment[] GetAppointments(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps)
        {

            // Only an explicit true throws; null and false both continue with the normal query.
            if (includeDeletedApps.HasValue && includeDeletedApps.Value) throw new NotImplementedException("includeDeletedeApps is not implemented in this call.");

            // The static AppCliToApp turns the DataManager's result into the service Appointment
            // array this method returns.
            return DataManager.AppCliToApp(datamanager.GetAppointments(dateSegments, config, false));
        }

        public cz.valvivex.com.EBooking.AuthorizedUser[] GetAuthUsersInternal()
        {
            return datamanager.GetAuthUsers().ToArray();
        }

        public cz.valvivex.com.EBooking.Calendar[] GetCalendars()
        {
            return datamanager.Calendars;
        }

        /// <summary>
        /// Both arguments are passed through unchanged to the DataManager's user query.
        /// </summary>
        public cz.valvivex.com.EBooking.User[] GetUsersInternal(int aisUserId, string compName)
        {
            return datamanager.GetUsers(aisUserId, compName).ToArray();
        }

        public cz.valvivex.com.EBooking.TimeSegment[] GetWorkingHours(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments)
        {
            return datamanager.GetWorkingHours2(dateSegments);
        }
    }
}
