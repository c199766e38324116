/*
 * Contract that logs appointment changes against a login and flushes them per database id and
 * client id; implementers are disposable.
 */
using valvivex.lib.service;
using EbookingContract;
using Newtonsoft.Json;
using Npgsql;
using System;

namespace EBooking
{
    public interface IAppointmentThrottlingManager : IDisposable
    {
        void FlushChangesByClientId(Guid dbId, string clientId);
        void LogAppointmentChange(ILoginInfoServerSide2 loginInfo, AppointmentChangeInfo info);
    }
}
