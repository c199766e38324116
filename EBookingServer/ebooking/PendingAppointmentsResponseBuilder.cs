/*
 * Assembles the XML reply for pending appointment requests. The constructor creates a root element
 * tagged with the computer name and four fixed child containers. The Add methods then copy request
 * elements into the matching container, so they can be called in any order. Pending appointments
 * are also recorded by UID so that callers can ask whether one is already in the reply. The
 * finished tree is read through El.
 */
using EBooking.EServices;
using EBookingServer;
using EBookingServer.g3assist;
using System.Collections.Generic;
using System.Xml;

namespace EBooking
{
  public class PendingAppointmentsResponseBuilder
  {
        private XmlElement createE;
        private XmlElement deleteE;
        private XmlDocument doc;
        private XmlElement getPendingAppointmentRequestsE; // je to korenovy element
        private SortedSet<string> appointmentUids = new SortedSet<string>();
        private XmlElement returnParamJsonE;

        private XmlElement updateE;

        public PendingAppointmentsResponseBuilder(string compname)
        {
            doc = new XmlDocument();
            // Without a resolver, the document never fetches external resources.
            doc.XmlResolver = null;
            getPendingAppointmentRequestsE = (XmlElement)doc.AppendChild(doc.CreateElement("getPendingAppointmentRequests"));
            getPendingAppointmentRequestsE?.SetAttribute("computer", compname);
            // The order of the containers is fixed here: returnParamJson, appointmentCreate,
            // appointmentUpdate, appointmentDelete. Errors added later go after all four.
            returnParamJsonE = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("returnParamJson"));
            doc.DocumentElement.AppendChild(createE = doc.CreateElement("appointmentCreate"));
            doc.DocumentElement.AppendChild(updateE = doc.CreateElement("appointmentUpdate"));
            doc.DocumentElement.AppendChild(deleteE = doc.CreateElement("appointmentDelete"));
        }

        public XmlElement El => doc.DocumentElement;
        public void AddCreates(IEnumerable<EBooking.EServices.AppointmentRequest> appointments)
        {
            foreach (EBooking.EServices.AppointmentRequest f in appointments)
            {
                // ImportNode deep-copies each request element into this document, because nodes
                // owned by another XmlDocument cannot be appended directly.
                createE.AppendChild(doc.ImportNode(f.Element, true));
            }
        }

        public void AddDeletes(IEnumerable<EBooking.EServices.AppointmentRequest> appointments, ISet<string> pendingCancelRequests)
        {
            foreach (EBooking.EServices.AppointmentRequest f in appointments)
            {
                // A delete is left out when its UID already has a pending cancel request.
                if (!pendingCancelRequests.Contains(f.AppointmentUid))
                {
                    deleteE.AppendChild(doc.ImportNode(f.Element, true));
                }
            }
        }   

        public void AddPendingAppointment(EBooking.EServices.AppointmentRequest rq)
        {
            returnParamJsonE.AppendChild(doc.ImportNode(rq.Element, true));
            // The UID set is only filled here, so ExistVxAppointment only knows about pending
            // appointments, not creates or deletes.
            appointmentUids.Add(rq.AppointmentUid);
        }

        public void AddUpdates(IEnumerable<EBooking.EServices.AppointmentUpdateBuilder> updates)
        {
            foreach (EBooking.EServices.AppointmentUpdateBuilder f in updates)
            {
                // Each update builder creates its element directly in this document, so no import
                // is needed.
                updateE.AppendChild(f.GenerateElement(doc));
            }
        }

        public bool ExistVxAppointment(string vxAppointmentUid)
        {
            return appointmentUids.Contains(vxAppointmentUid);
        } 

        internal void AddEsErrorToResult(EsError esError)
        {
            // The error element goes straight under the root, after the containers.
            var esEl = esError.ToXmlElement(doc);
            getPendingAppointmentRequestsE.AppendChild(esEl);
        }
  }
}
