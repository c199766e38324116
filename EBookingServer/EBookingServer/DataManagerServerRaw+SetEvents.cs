/*
 * Service entry point. It takes the user id from the call context and the request list from the
 * payload, passes them to the SetEvents overload, and returns that overload's log entries through
 * the out parameter.
 */
using System;
using System.Diagnostics;
using System.Threading;
using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using MSQL;

namespace EBookingServer
{
    using cz.valvivex.com;
    using cz.valvivex.com.EBooking;


    using valvivex.lib.service;
    using System.ServiceModel;
    public partial class DataManagerServerRaw
    {
        #region Methods

        /// <summary>
        /// Sets the events.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="payload">
        /// The payload.
        /// </param>
        /// <param name="logEventInfos">Log info</param>
        /// <returns>
        /// The <see cref="Response"/>.
        /// </returns>
        public Response SetEvents(CallContext context, SetEventRequests payload, out LogEventInfo[] logEventInfos)
        {
            // When the switch is enabled, the +/- trace lines bracket the call with a round-trip
            // ("o") timestamp and the managed thread id.
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+SetEvents|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            // The result of the overload is reported only through logEventInfos or an exception;
            // the Response returned is the new, empty one created here.
            var reponse = new Response();
            logEventInfos = this.SetEvents(context.UserId, payload.Requests);
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-SetEvents|{1}", ssIntf.DisplayName, String.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
            return reponse;
        }

        #endregion


    }
}
