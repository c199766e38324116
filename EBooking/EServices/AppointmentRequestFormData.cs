/*
 * Holds the editable state for one uid and status pair: the chosen operation, the note, the error
 * message and the async status. AppointmentRequestOperationModel objects share one instance
 * through the catalog dictionary. Setting Status raises PropertyChanged for Status and for
 * IsWaitingUserInput. Any stored status older than five minutes reads back as Init, which puts the
 * request back in the waiting list.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using cz.valvivex.com.EBooking;

namespace EBooking.EServices
{
    /// <summary>
    /// Data formulare. Pro nejaky klic se mohou vyskytnout ruzna data formulare. Pro kazdy
    /// klic bude instance prave jedna. Bude to typ prvku, ktery se da bindovat a reportuje
    /// zmenu. Data se budou aktualizovat primo na teto instanci. Zmena stavu provede notifikaci
    /// o zmene. /
    /// </summary>
    public class AppointmentRequestFormData : INotifyPropertyChanged
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AppointmentRequestFormData).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(AppointmentRequestFormData).ToString(), "1");
        public AppointmentRequestFormData(string appointmentUid, string appointmentstatus)
        {
            AppointmentUid = appointmentUid;
            AppointmentStatus = appointmentstatus;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new Guid per instance; because the catalog reuses instances, it stays stable when a
        /// model is rebuilt for the same pair.
        /// </summary>
        public readonly Guid Id = Guid.NewGuid();

        // prisla/nove vygenerovana odpoved -> 
        public string ErrorMessage { get; set; }

        public readonly string AppointmentStatus;
        public readonly string AppointmentUid;

        /// <summary>
        /// True only for Init and Error, so any other status hides the request from the catalog's
        /// filtered list until it times out.
        /// </summary>
        public bool IsWaitingUserInput
        {
            get
            {
                bool result = false;
                switch (Status)
                {
                    case AsyncStatus.Init:
                    case AsyncStatus.Error:
                        result = true;
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Built fresh on each read from the two readonly fields, so it equals the dictionary key
        /// the instance was stored under.
        /// </summary>
        public AppointmentRequestFormDataKey Key
        {
            get { return new AppointmentRequestFormDataKey(AppointmentUid, AppointmentStatus); }
        }

        /// <summary>
        /// Read only when OperationDirty is set. Dirty with a null Operation means the user
        /// explicitly cleared the choice, while not dirty means the recommended decision applies.
        /// </summary>
        public Nullable<OperationType> Operation;
        public bool OperationDirty;

        public string Note
        {
            get
            {
                return note;
            }
            set
            {
                note = value;
            }
        }

        /// <summary>
        /// Stav zakladnich stavu je ignorovan - po 5 minutach se vrati na Init. 
        /// </summary>
        public AsyncStatus Status
        {
            // Example: status set at 10:00 reads back as set at 10:04 and as Init at 10:06. Before
            // any set, statusUpdated holds its default value, so the status reads Init.
            get
            {
                AsyncStatus retval;
                var minTimeout = DateTime.Now.Subtract(TimeSpan.FromMinutes(ACCEPT_REJECT_RETRY_TIMEOUT_MINUTES));
                if (statusUpdated > minTimeout)
                    retval = status;
                else
                    retval = AsyncStatus.Init;
                return retval;
            }
            set
            {
                status = value;
                statusUpdated = DateTime.Now;
                // IsWaitingUserInput is announced too because it derives from Status. The later
                // timeout back to Init raises no notification.
                if (PropertyChanged != null)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "Status",ToString(),DateTime.Now.ToString("o"),""));
                    PropertyChanged(this, new PropertyChangedEventArgs("Status"));
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsWaitingUserInput",ToString(), DateTime.Now.ToString("o"), ""));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsWaitingUserInput"));
                }
            }
        }

        private const Int32 ACCEPT_REJECT_RETRY_TIMEOUT_MINUTES = 5;

        private string note = null;
        private AsyncStatus status;
        private DateTime statusUpdated;
    }
}
