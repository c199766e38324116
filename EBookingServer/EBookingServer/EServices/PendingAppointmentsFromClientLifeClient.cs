/*
 * Holds an immutable snapshot of a pending-appointments document pushed by the client, together
 * with the institution uid read from it and its UTC creation time. G3AssistFactory uses the uid as
 * the cache key, compares the counts, and expires the snapshot 180 seconds after Timestamp.
 */
using System;
using System.Xml;

namespace EBookingServer.EServices
{
    public class PendingAppointmentsFromClientLifeClient
    {
        public readonly XmlElement PendingAppointments;            
        public readonly string VxInstitutionId;
        /// <summary>
        /// Set in UTC when the object is created; the factory compares it against DateTime.UtcNow.
        /// </summary>
        public readonly DateTime Timestamp = DateTime.UtcNow;

        /// <summary>
        /// The document must not be null, because SelectSingleNode is called on it before any
        /// check.
        /// </summary>
        public PendingAppointmentsFromClientLifeClient(XmlElement pendingAppointments)
        {
            this.PendingAppointments = pendingAppointments;
            var vxInstitutionUidNode = pendingAppointments.SelectSingleNode("paramNameJson/vxInstitutionUid");

            // A missing or blank uid leaves VxInstitutionId null.
            if(vxInstitutionUidNode!=null && !string.IsNullOrWhiteSpace(vxInstitutionUidNode.InnerText))
            {
                this.VxInstitutionId = vxInstitutionUidNode.InnerText.Trim();
            }
            else
            {
                this.VxInstitutionId = null;
            }            
        }

        /// <summary>
        /// The count is recomputed by an XPath query relative to the stored element on every read,
        /// and is 0 when there is no document.
        /// </summary>
        public int PendingAppointmentCount
        {
            get
            {
                if (PendingAppointments != null)
                {
                    return PendingAppointments.SelectNodes("returnParamJson/appointmentrequest").Count;
                }
                return 0;
            }
        }
    }
}
