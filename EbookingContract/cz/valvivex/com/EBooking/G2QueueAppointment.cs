/*
 * Ties an appointment id to an array of queue entries, each with its own enqueue id and date.
 */
using CalendarCntl.Contract;
using System;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class G2QueueAppointment
    {
        [DataMember()]
        public Guid AppointmentId { get; set; }

        [DataMember()]
        public G2QueueItem[] QueueItems { get; set; }

    }
}
