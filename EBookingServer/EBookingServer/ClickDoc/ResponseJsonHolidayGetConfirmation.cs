/*
 * Defines the holiday id pair and the per-holiday result of a push confirmation, which holds the
 * ids, a sync flag and a message.
 */
using Newtonsoft.Json.Linq;

namespace EBookingServer.ClickDoc
{
    /// <summary>
    /// Public immutable pairing of local and remote holiday ids, used by both the delete and push
    /// items.
    /// </summary>
    public class HolidayLocalRemoteIdPair
    {
        public HolidayLocalRemoteIdPair(string local_holiday_id, string remote_holiday_id)
        {
            this.Local_holiday_id = local_holiday_id;
            this.Remote_holiday_id = remote_holiday_id;
        }

        public string Local_holiday_id { get; }
        public string Remote_holiday_id { get; }
    }

    internal class HolidayPushConfirmationDataItem
    {
        internal HolidayPushConfirmationDataItem(string local_holiday_id, 
            string remote_holiday_id, bool sync_state, string message)
        {
            this.Local_holiday_id = local_holiday_id;
            this.Remote_holiday_id = remote_holiday_id;
            this.Sync_state = sync_state;
            this.Message = message;
        }

        /// <summary>
        /// A new pair object is built on each access.
        /// </summary>
        internal HolidayLocalRemoteIdPair HolidayLocalRemoteIdPair
        {
            get
            {
                return new HolidayLocalRemoteIdPair(Local_holiday_id, Remote_holiday_id);
            }
        }       

        internal string Local_holiday_id { get; }
        internal string Message { get; }
        internal string Remote_holiday_id { get; }
        internal bool Sync_state { get; }
    }
}
