/*
 * Computes an appointment's eServices changes once, in the constructor, and exposes them as three
 * separate queues for creation, deletion and update. NoChangesNeeded mirrors the IsEmpty flag of
 * the underlying EsAppointmentCrudResult, so callers can skip the queues when nothing changed.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using cz.valvivex.com.EBooking;
using System.Diagnostics;
using EBookingServer;

namespace EBooking.EServices
{
    public class EsChanglogProcessor
    {
        /// <summary>
        /// Gates only the "ADDED", "REMOVED" and "MODIFIED" section markers. It is off by default
        /// ("0").
        /// </summary>
        private static BooleanSwitch ssIntf =
                new BooleanSwitch(typeof(EsChanglogProcessor).Name.ToLowerInvariant(), string.Format("Protokoluje rozhranni {0}", typeof(EsChanglogProcessor)), "0");

        private Queue<AppointmentRequest> createEsAppointments = new Queue<AppointmentRequest>();
        private Queue<AppointmentRequest> deleteEsAppointments = new Queue<AppointmentRequest>();
        private Queue<AppointmentUpdateBuilder> updateEsAppointments = new Queue<AppointmentUpdateBuilder>();

        public readonly bool NoChangesNeeded;

        public EsChanglogProcessor(EsAppointment esAppointment, 
            IEBookingCacheMapUsrAVro g2AisPacId2vxPacId,
            XmlDocument doc, Calendar[] calendars)
        {
            // All work happens here. The comparison runs once per processor, and the properties
            // only hand out what it produced.
            EsAppointmentCrudResult existedAppointmentsOperations =
                esAppointment.GenerateEsAppointmentCrudResult(g2AisPacId2vxPacId, doc, calendars);

            NoChangesNeeded = existedAppointmentsOperations.IsEmpty;

            Trace.WriteLineIf(ssIntf.Enabled, "ADDED");
            foreach (AppointmentRequest app in existedAppointmentsOperations.AddedRequests)
            {
                createEsAppointments.Enqueue(app);
            }

            Trace.WriteLineIf(ssIntf.Enabled, "REMOVED");
            foreach (AppointmentRequest app in existedAppointmentsOperations.RemovedRequests)
            {
                deleteEsAppointments.Enqueue(app);
            }

            Trace.WriteLineIf(ssIntf.Enabled, "MODIFIED");
            foreach (AppointmentUpdateBuilder app in existedAppointmentsOperations.ModifiedRequests)
            {
                updateEsAppointments.Enqueue(app);
            }
        }

        public IEnumerable<AppointmentRequest> CreateEsAppointments
        {
            get
            {
                // Returns the queue object itself. Enumerating it does not dequeue, so it can be
                // read more than once.
                return createEsAppointments;
            }
        }

        public IEnumerable<AppointmentRequest> DeleteEsAppointments
        {
            get
            {
                return deleteEsAppointments;
            }
        }

        public IEnumerable<AppointmentUpdateBuilder> UpdateEsAppointments
        {
            get
            {
                return updateEsAppointments;
            }
        }
    }
}
