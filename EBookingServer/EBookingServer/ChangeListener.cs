/*
 * Maps AIS type and URL pairs to database ids, and wraps a change-log data manager so documents
 * can be fetched by doc type and id. The catalog keys each entry on type and URL joined into one
 * string. The base adaptor serves activity types and calendars. The appointment subclass adds
 * appointments and hands every other type to the base.
 */
using valvivex.lib.service;
using EBooking;
using EbookingContract;
using EBookingContract;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using altetro;

namespace EBookingServer
{
    public class DatabaseAisInfosCatalog
    {
        private Dictionary<string, Guid> catalog = new Dictionary<string, Guid>();
        public DatabaseAisInfosCatalog(DatabaseAisInfo[] aisInfos)
        {
            foreach (DatabaseAisInfo info in aisInfos)
            {
                // Entries with a null info, type or URL are skipped rather than added.
                if (info != null && info.AisType != null && (object)info.AisUrl != null)
                {
                    string key = generateKey(info.AisType, info.AisUrl.ToString());
                    Guid dummy;
                    // The first entry for a key wins; later duplicates are ignored so that Add
                    // never throws.
                    if (!catalog.TryGetValue(key, out dummy))
                    {
                        catalog.Add(key, info.Dbid);
                    }
                }
            }
        }

        public Guid? LookupAisId(string aisType, string aisUrl)
        {
            // The stored key uses AisUrl.ToString(), so the aisUrl passed here must match that
            // text exactly, or the lookup returns null.
            string key = generateKey(aisType, aisUrl);
            Guid aisId;
            if (catalog.TryGetValue(key, out aisId))
            {
                return aisId;
            }
            return null;
        }

        private static string generateKey(string aisType, string aisUrl)
        {
            return $"{aisType}|{aisUrl}";
        }
    }

    public class DataManagerChangeLogAdaptor : IDataManagerDocument {

        protected readonly IDataManagerChangeLog inner;
        private ILoginInfoServerSide2 loginInfo;

        public DataManagerChangeLogAdaptor(ILoginInfoServerSide2 loginInfo, IDataManagerChangeLog inner) {
            this.loginInfo = loginInfo;
            this.inner = inner;
        }
        public IDataManagerChangeLog DataManager => inner;

        /// <summary>
        /// This is null when inner does not implement IChangeLogAppointmentConfig.
        /// </summary>
        public IChangeLogAppointmentConfig DataManagerAppointment => inner as IChangeLogAppointmentConfig;

        public ILoginInfoServerSide2 LoginInfo => loginInfo;

        public virtual object GetDocument(EbookingContract.DocType docType, Guid docId) {
            object result = null;
            // Doc types other than activity type and calendar fall through and return null.
            switch (docType) {
                case EbookingContract.DocType.eBooking_ActivityType:
                    result = this.inner.GetActivityType(docId);
                    break;
                case EbookingContract.DocType.eBooking_Calendar:
                    result = this.inner.GetCalendar(docId);
                    break;
            }
            return result;
        }
    }

    public class DataManagerChangeLogAppointmentAdaptor : DataManagerChangeLogAdaptor, IDataManagerDocumentAppointment {

        private IAppointmentThrottlingManager delayedG2ChangeNotifier;
        public DataManagerChangeLogAppointmentAdaptor(
            ILoginInfoServerSide2 loginInfo,
            IDataManagerChangeLog inner,
            IAppointmentThrottlingManager delayedG2ChangeNotifier)
            : base(loginInfo, inner) {
                this.delayedG2ChangeNotifier = delayedG2ChangeNotifier;
        }

        public IAppointmentThrottlingManager DelayedG2ChangeNotifier => delayedG2ChangeNotifier;

        public override object GetDocument(EbookingContract.DocType docType, Guid docId) {
            object result = null;
            // Appointments are resolved here first; any other doc type goes to the base, so an
            // unsupported type still yields null.
            switch(docType) {
                case EbookingContract.DocType.eBooking_Appointment:
                    result = this.inner.GetAppointmentById(docId);
                    break;
                default:
                    result = base.GetDocument(docType, docId);
                    break;
            }
            return result;
        }
    }
}
