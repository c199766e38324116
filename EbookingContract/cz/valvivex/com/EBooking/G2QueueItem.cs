/*
 * Holds one queue entry's id and the date it was enqueued, for data contract transfer.
 */
using CalendarCntl.Contract;
using System;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class G2QueueItem
    {
        [DataMember()]
        public DateTime EnqueueDate { get; set; }

        [DataMember()]
        public Guid EnqueueId { get; set; }
    }
}
