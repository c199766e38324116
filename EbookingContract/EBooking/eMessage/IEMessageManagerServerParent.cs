using System;
using System.Collections.Generic;
using cz.valvivex.com.EBooking;

namespace EBooking.eMessage
{
    public interface IEMessageManagerServerParent
    {  
        Calendar GetCalendarById(Guid id);
        Calendar[] GetAllCalendars();
        Patient[] GetPatientInfoByFullIds(string[] fullPatientIds);
        List<User> GetUsers(int aisUserId, string compName);
        /// <summary>
        /// ICO of org institution
        /// </summary>
        Guid AisDbId { get; }
        /// <summary>
        /// AIS user, which uses client from us
        /// </summary>
        int AisUserId { get; }
        /// <summary>
        /// Our config for emessage
        /// </summary>
        IEMessageManagerConfig EMessageManagerConfig { get; }
    }
}
