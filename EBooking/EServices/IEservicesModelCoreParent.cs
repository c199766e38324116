/*
 * Services an e-services model draws from its owner: server calls through IEservicesServer and
 * IHolidayServer, plus the client cache, config, login info, changed date segment arrays, all
 * calendars and G2 patient request queuing.
 */
namespace EBooking.EServices
{
    using System;

    using EbookingContract;

    using valvivex.lib.service;

    using cz.valvivex.com.EBooking;

    public interface IEservicesModelCoreParent : IEservicesServer, IHolidayServer
    {
        #region Public Properties

        ClientCache Cache { get; }

        IObservable<DateSegmentRef[]> ChangedDateSegmentRefs { get; }

        IConfig Config { get; }

        ILoginInfoClientSide LoginInfo
        {
            get;
        }

        #endregion
        void EnqueueG2OpenPatientDataRequest(string g2PatientId);
        Calendar[] GetAllCalendars();
    }
}
