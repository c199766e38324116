/*
 * Keeps an in-memory list of UI models for pending appointment requests in step with each server
 * result. SynchronizeListboxCollection sorts the incoming requests newest first. It then drops
 * models whose uid and status pair has disappeared and inserts models for new pairs at their
 * sorted position. Every model is built over one shared form-data dictionary keyed by uid and
 * status, so a model recreated for the same pair picks up the earlier edits and async status. The
 * AppointmentRequestOperationModels property exposes only the models still waiting for user input,
 * and UpdateAppointmentRequestOperationModels copies that array into a bound ObservableCollection.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Collections.Generic;
using System;

namespace EBooking.EServices
{
    public class AppointmentRequestCatalog
    {
        /// <summary>
        /// Trace switch named after the lower-cased class name, with a default of "1" unless
        /// configuration overrides it; it gates the entry and exit traces of
        /// SynchronizeListboxCollection.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AppointmentRequestCatalog).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(AppointmentRequestCatalog).ToString(), "1");
        /// <summary>
        /// Handed to every model created here, so each model's commands can call back into the
        /// server interface.
        /// </summary>
        private IAppointmentRequestOperation server;

        // Zde se budou uchovavat lokalni data formulare. PK je AppointmentUid, stav.
        private readonly IDictionary<AppointmentRequestFormDataKey, AppointmentRequestFormData> appointmentRequestFormData = new Dictionary<AppointmentRequestFormDataKey, AppointmentRequestFormData>();

        /// <summary>
        /// Master list of every model, kept in the same order as the sorted server result; the
        /// public property filters it.
        /// </summary>
        private readonly List<AppointmentRequestOperationModel> appointmentRequestOperationModels = new List<AppointmentRequestOperationModel>();


        public AppointmentRequestCatalog(IAppointmentRequestOperation server)
        {
            this.server = server;
        }


        public AppointmentRequestOperationModel[] AppointmentRequestOperationModels
        {
            // Filtered again on every read, so a status set through UpdateAsyncStatus, or one that
            // falls back to Init after the five-minute timeout, shows up on the next read without
            // any event.
            get { return appointmentRequestOperationModels.Where(arom => arom.FormData.IsWaitingUserInput).ToArray(); }
        }


        public int AppointmentRequestOperationModelsCount
        {
            // Counts only the filtered models, not the whole master list.
            get { return AppointmentRequestOperationModels.Length; }
        }

        /// <summary>
        /// Changes the target one item at a time with Remove and Insert, and never clears it, so
        /// bound controls see item-level changes. Except compares models by reference. Example:
        /// source [A,B,C] and target [A,C,D]; D is removed, leaving [A,C], and B is inserted at
        /// index 1, giving [A,B,C].
        /// </summary>
        public static void UpdateAppointmentRequestOperationModels(AppointmentRequestOperationModel[] sourceAppointmentRequestOperationModels, ObservableCollection<AppointmentRequestOperationModel> targetAppointmentRequestOperationModels)
        {
            // prida do targetu polozky, ktere jsou v source ale nejsou v target
            var added = sourceAppointmentRequestOperationModels.Except(targetAppointmentRequestOperationModels).ToArray();

            // odebere z targetu polozky, ktere v source nejsou
            foreach (var item in targetAppointmentRequestOperationModels.Except(sourceAppointmentRequestOperationModels).ToArray())
            {
                targetAppointmentRequestOperationModels.Remove(item);
            }

            // prida nove polozky parovane podle indexu
            foreach (var item in added)
            {
                // The source index is capped at the target count, so an item whose index lies past
                // the end is appended rather than inserted.
                int idx = Math.Min(Array.IndexOf(sourceAppointmentRequestOperationModels, item), targetAppointmentRequestOperationModels.Count);

                if (idx < 0 || idx >= targetAppointmentRequestOperationModels.Count)
                    targetAppointmentRequestOperationModels.Add(item);
                else
                    targetAppointmentRequestOperationModels.Insert(idx, item);
            }
        }

        /// <summary>
        /// Two requests are equal only when both uid and status match, so a status change for the
        /// same uid counts as one removal plus one addition. A null on either side never compares
        /// equal.
        /// </summary>
        private class AppointmentRequestOperationModelsRequestComparer : IEqualityComparer<AppointmentRequest>
        {
            public bool Equals(AppointmentRequest x, AppointmentRequest y)
            {
                bool isEqual = false;

                if (x != null && y != null)
                    isEqual = string.Equals(x.AppointmentUid, y.AppointmentUid) && string.Equals(x.Appointmentstatus, y.Appointmentstatus);

                return isEqual;
            }

            [DebuggerStepThrough]
            public int GetHashCode(AppointmentRequest obj)
            {
                // The hash is derived from AppointmentUid alone, which stays consistent with
                // Equals because equal requests share a uid.
                return string.Format("{0}|{1}", obj.AppointmentUid, obj.AppointmentUid).GetHashCode();
            }
        }


        /// <summary>
        /// Provede synchronizaci dat listboxu s vysledkem volani eservices objektu
        ///
        /// Bude se provadet v UI vlakne. Je nutne, aby byla synchronizace co
        /// nejrychlejsi.
        /// </summary>
        public void SynchronizeListboxCollection(GetPendingAppointmentsServerResult serverResult)
        {
            // The entry trace includes the raw XML of the result when it has one.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SynchronizeListboxCollection|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), serverResult, serverResult!=null && serverResult.El!=null?serverResult.El.OuterXml:null));
            var requestsComparer = new AppointmentRequestOperationModelsRequestComparer();

            // Sorts by date descending, then time descending, then uid ascending, so ties keep a
            // stable order. The master list is rebuilt in this order.
            var sourceAppointmentRequestsSorted = serverResult.GetAppointmentRequests().OrderByDescending(rq => rq.Date).ThenByDescending(rq => rq.Time).ThenBy(rq => rq.AppointmentUid).ToArray();
            // New requests are the sorted ones whose uid and status pair no current model has;
            // they stay in sorted order.
            var sourceAppointmentRequests = sourceAppointmentRequestsSorted.Except(appointmentRequestOperationModels.Select(r => r.Request), requestsComparer).ToArray();

            // Removed requests are the current ones whose pair is gone from the server result.
            var removedAppointmentRequests = appointmentRequestOperationModels.Select(rqb => rqb.Request).ToArray().Except(sourceAppointmentRequestsSorted,requestsComparer).ToArray();

            // pomuzem si pozici nove polozky pomoci source array
            for (int i = 0; i < removedAppointmentRequests.Length; i++)
            {
                // Matching for removal uses uid only, so the first model with that uid is the one
                // removed.
                var removedRequest = removedAppointmentRequests[i];
                Trace.WriteLine(string.Format("removed request {0}", removedRequest.AppointmentUid));

                // resime, jestli request appointment model (ui) je stejny podle objektu, ne podle identity
                var rqb = appointmentRequestOperationModels.First(r => r.Request.AppointmentUid.Equals(removedRequest.AppointmentUid));
                if (rqb != null)
                    appointmentRequestOperationModels.Remove(rqb);
            }

            // Removals run first, and new requests are handled in ascending sorted index, so each
            // insert lands in its final slot. Example: sorted [A,B,C] with only B present; A goes
            // in at 0, giving [A,B], then C at 2, giving [A,B,C].
            foreach (var request in sourceAppointmentRequests)
            {
                Trace.WriteLine(string.Format("added request {0}", request.AppointmentUid));
                // IndexOf searches the same array the request was taken from, so it finds it by
                // reference.
                int idx = Array.IndexOf(sourceAppointmentRequestsSorted, request);
                if (idx != -1)
                {
                    // The constructor reuses any existing form data for this uid and status, or
                    // adds new form data to the shared dictionary.
                    var rqbModel = new AppointmentRequestOperationModel(request, appointmentRequestFormData, server);
                    appointmentRequestOperationModels.Insert(idx, rqbModel);
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+SynchronizeListboxCollection|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Matches by uid alone and ignores whether the model is waiting for input. It returns the
        /// first match, or false with a null model.
        /// </summary>
        public bool TryGetAppointmentRequestBuilder(string appointmentUid, out AppointmentRequestOperationModel bldr)
        {
            using (var eActiveBldrs = appointmentRequestOperationModels.Where(r => r.Request.AppointmentUid.Equals(appointmentUid)).GetEnumerator())
            {
                var result = eActiveBldrs.MoveNext();
                if (result)
                    bldr = eActiveBldrs.Current;
                else
                    bldr = null;
                return result;
            }
        }

        /// <summary>
        /// An unknown uid is ignored. Setting Status restarts the five-minute window and raises
        /// change notifications on the form data.
        /// </summary>
        public void UpdateAsyncStatus(string appointmentUid, AsyncStatus status)
        {
            var f = appointmentRequestOperationModels.FirstOrDefault(r => r.Request.AppointmentUid.Equals(appointmentUid));
            if (f != null)
                f.FormData.Status = status;
        }
    }
}
