/*
 * Compares the requests an appointment should have in eServices with the requests already stored
 * on it, and reports what to add, modify and remove. EsAppointment parses the stored requests from
 * the appointment's EsAppointments XML once, in its constructor. GeneratedAppointmentRequests
 * builds the wanted requests: one for each patient it can resolve, plus at most one further
 * request that is either reused or carries no resolved patient. GenerateEsAppointmentCrudResult
 * runs that generator once and matches both sides with AppointmentRequestPatientComparer, which
 * treats two requests as equal when they name the same patient. The outcome is frozen into an
 * EsAppointmentCrudResult of three arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Xml;
using cz.valvivex.com.EBooking;
using System.Diagnostics;
using System.Threading;
using EBookingServer;

namespace EBooking.EServices
{
    public class EsAppointment
    {
        /// <summary>
        /// Switch named after the lowercased class name and off by default ("0"). When it is on,
        /// the constructor and GenerateEsAppointmentCrudResult trace entry and exit lines with an
        /// ISO 8601 timestamp and the managed thread id.
        /// </summary>
        private static BooleanSwitch ssIntf =
                new BooleanSwitch(typeof(EsAppointment).Name.ToLowerInvariant(), string.Format("Protokoluje rozhranni {0}", typeof(EsChanglogProcessor)), "0");
        private static BooleanSwitch ssIntfData = 
                new BooleanSwitch(typeof(EsAppointment).Name.ToLowerInvariant() + "Data", string.Format("Protokoluje rozhranni {0} Data", typeof(EsChanglogProcessor)), "1");

        /// <summary>
        /// Prefix for every patient key built here as "{dbid}_{PatientAisId}". The same form is
        /// used by FillPatientVxIds, by the cache lookup and by the match against stored requests.
        /// </summary>
        private Guid dbid;

        public readonly Appointment Appointment;
        /// <summary>
        /// Requests already stored in eServices for this appointment, in the order of their XML
        /// elements. The array is empty, not null, when the appointment has no EsAppointments.
        /// </summary>
        public readonly AppointmentRequest[] EservicesAppointmentRequests;

        public EsAppointment(Guid dbid, Appointment appointment)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+EsAppointment|{1}|{2}|{3}",
                ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                dbid,
                appointment));
            this.dbid = dbid;
            this.Appointment = appointment;
            // A queue is filled and then copied to an array, so element order is kept and the
            // public field is fixed once the constructor ends.
            Queue<AppointmentRequest> appointmentRequests = new Queue<AppointmentRequest>();
            if (appointment.EsAppointments != null)
            {
                foreach (XmlElement element in appointment.EsAppointments)
                {
                    appointmentRequests.Enqueue(new AppointmentRequest(element));
                }
            }
            this.EservicesAppointmentRequests = appointmentRequests.ToArray();
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|-EsAppointment|{1}",
                ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId)));
        }

        /// <summary>
        /// Adds the composite key of each patient to the caller's set, but only when MaxPatientNum
        /// is positive; with 0 or less, nothing is added even if patients are listed. Keys already
        /// present are left as they are. For example, PatientAisId "123" gives "{dbid}_123".
        /// </summary>
        public void FillPatientVxIds(ISet<string> patientVxIds)
        {
            if (this.Appointment.MaxPatientNum > 0)
            {
                foreach (var patient in Appointment.Patients)
                {
                    string patientaisid = string.Format("{0}_{1}", dbid, patient.PatientAisId);
                    if (!patientVxIds.Contains(patientaisid))
                    {
                        patientVxIds.Add(patientaisid);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the result is enumerated, and each enumeration repeats
        /// the cache lookups and creates new XML elements. A cancelled appointment yields nothing.
        /// Otherwise each patient is resolved first from the cache, then from the stored requests.
        /// A resolved EsPatient or EsPatientWithBroker yields its own request. Unresolved patients,
        /// or an empty patient list, lead to exactly one extra request after the loop.
        /// </summary>
        public IEnumerable<AppointmentRequest> GeneratedAppointmentRequests(IEBookingCacheMapUsrAVro g2AisPacId2vxPacId, XmlDocument doc, Calendar[] calendars)
        {
            if (!Appointment.Canceled)
            {
                bool HasAppointmentRequestCreated = false;
                if (Appointment.Patients.Count > 0)
                {
                    foreach (Patient patient in Appointment.Patients)
                    {
                        // PatientAisId obsahuje kód pacienta, aby by ho EBookingServer byl schopný namapovat na vxPatietnUid
                        string patientaisid = string.Format("{0}_{1}", dbid, patient.PatientAisId);

                        // Looks up the cache by the composite key. A null result or an
                        // EsWithoutPatient both count as not found.
                        EsAbstractPatient vxPatinet = g2AisPacId2vxPacId.GetMapUrsAV(patientaisid);
                        bool hasVxpatient = vxPatinet != null;
                        // podívá se do preloaded dat z E-kartotek, jestli mám pacienta v navzdorni
                        if (hasVxpatient == false || vxPatinet is EsWithoutPatient)
                        {
                           // Falls back to the patient recorded in a stored request with the same
                           // key. If none matches, vxPatinet becomes null and hasVxpatient becomes
                           // false, even when the cache had returned an EsWithoutPatient.
                           hasVxpatient = tryGetVxPatinetId(patientaisid, out vxPatinet);
                        }

                        if (hasVxpatient == true && vxPatinet is EsPatient)
                        {
                            // Each request gets a fresh "appointment" element from the caller's
                            // document and is filled from the appointment and calendars before
                            // patient fields are set.
                            AppointmentRequest req = new AppointmentRequest(doc.CreateElement("appointment"));
                            req.FromAnonymousAppointment(Appointment, calendars);
                            req.PatientAisId = patientaisid;
                            req.Vxpatientuid = (vxPatinet as EsPatient).VxPatientUid;
                            yield return req;
                        }
                        else if (hasVxpatient == true && vxPatinet is EsPatientWithBroker)
                        {
                            EsPatientWithBroker patientWithBroker = (EsPatientWithBroker)vxPatinet;
                            AppointmentRequest req = new AppointmentRequest(doc.CreateElement("appointment"));
                            req.FromAnonymousAppointment(Appointment, calendars);
                            req.PatientAisId = patientaisid;
                            req.Firstname = patientWithBroker.FirstName;
                            req.Lastname = patientWithBroker.LastName;
                            req.DayofbirthRaw = patientWithBroker.DayofbirthRaw;
                            req.BrokerVxPatientUid = patientWithBroker.BrokerVxPatientUid;
                            yield return req;
                        }
                        else
                        { 
                            // The patient produced no request of its own. The flag only records
                            // that the trailing request must be yielded, so three unresolved
                            // patients still add just one request.
                            HasAppointmentRequestCreated = true;
                        }

                    }
                }
                else
                {
                    HasAppointmentRequestCreated = true;
                }
                if (HasAppointmentRequestCreated == true)
                {
                    AppointmentRequest request;
                    // The stored request is reused only when there is exactly one, the appointment
                    // is a pre-appointment, and its status is "requested", "auto_accepted" or
                    // "adjusted_requested". Yielding that same object means the comparer matches
                    // it to itself and its fields compare equal, so it ends up in none of the
                    // added, modified or removed sets.
                    if (EservicesAppointmentRequests != null &&
                        EservicesAppointmentRequests.Length == 1)
                    {
                        if (Appointment.PreAppointment == true &&
                            ("requested".Equals(EservicesAppointmentRequests[0].Appointmentstatus) ||
                            "auto_accepted".Equals(EservicesAppointmentRequests[0].Appointmentstatus) ||
                            "adjusted_requested".Equals(EservicesAppointmentRequests[0].Appointmentstatus))
                        )
                        {
                            request = EservicesAppointmentRequests[0];
                        }
                        else
                        {
                            // A new request takes its schedule from the appointment but copies the
                            // patient identity of the single stored request. If that patient is
                            // neither kind handled here, no patient fields are set.
                            request = new AppointmentRequest(doc.CreateElement("appointment"));
                            request.FromAnonymousAppointment(Appointment, calendars);
                            EsAbstractPatient patient = EsAbstractPatient.CreateFromAppointmentRequest(EservicesAppointmentRequests[0]);
                            // pokud je to navzdornak
                            if (patient is EsPatientWithBroker)
                            {
                                request.BrokerVxPatientUid = ((EsPatientWithBroker)patient).BrokerVxPatientUid;
                                request.DayofbirthRaw = ((EsPatientWithBroker)patient).DayofbirthRaw;
                                request.Firstname = ((EsPatientWithBroker)patient).FirstName;
                                request.Lastname = ((EsPatientWithBroker)patient).LastName;
                            }
                            else if (patient is EsPatient)
                            {
                                request.Vxpatientuid = ((EsPatient)patient).VxPatientUid;
                            }
                        }
                    }
                    else
                    {
                        // With zero or several stored requests, the trailing request gets no
                        // patient fields at all.
                        request = new AppointmentRequest(doc.CreateElement("appointment"));
                        request.FromAnonymousAppointment(Appointment, calendars);
                    }
                    // Yielded after any per-patient requests. For example, with one resolvable
                    // EsPatient and one unresolved patient, the generator yields two requests: the
                    // patient's own and this one.
                    yield return request;
                }
            }
        }

        /// <summary>
        /// Builds the add, modify and remove sets by comparing generated and stored requests by
        /// patient. The generator is copied into a list once, so the Except calls and the loop all
        /// see the same request objects. AppointmentIdAis set on a request in the loop therefore
        /// stays on that request.
        /// </summary>
        public EsAppointmentCrudResult GenerateEsAppointmentCrudResult(IEBookingCacheMapUsrAVro g2AisPacId2vxPacId, XmlDocument doc, Calendar[] calendars)
        {
            Trace.WriteLineIf(ssIntf.Enabled,
                string.Format("[{0}]|+GenerateEsAppointmentCrudResult|{1}|{2}",
                ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                Appointment));

            AppointmentRequestPatientComparer comparer = new AppointmentRequestPatientComparer();

            // Create AppointmentRequests for ALL Patients in oms_appointment.EsInfo for connected standard Appointment

            List<AppointmentRequest> ebookingAppointmentRequests = new List<AppointmentRequest> (GeneratedAppointmentRequests( g2AisPacId2vxPacId, doc, calendars));

            // Add those, which are not in EservicesAppointmentRequests to addedRequests
            // Remove those, which are not in ebookingAppointmentRequests to removedRequests
            AppointmentRequest[] addedRequests = ebookingAppointmentRequests.Except(EservicesAppointmentRequests, comparer).ToArray();
            // Stored requests whose patient matches no generated request. Except also drops
            // duplicates, so two stored requests the comparer treats as equal appear here at most
            // once.
            AppointmentRequest[] removedRequests = EservicesAppointmentRequests.Except(ebookingAppointmentRequests, comparer).ToArray();

            // for all generated Requests find Requests correspondend to Patient in ESinfo and
            // check for changes in Calendar and add the ones with change to ModifiedRequests

            Queue<AppointmentUpdateBuilder> modifiedRequests = new Queue<AppointmentUpdateBuilder>();
            // Only generated requests that match a stored request are checked here. Array.Find
            // takes the first match, so if several stored requests share a patient, only the first
            // is compared.
            foreach (AppointmentRequest ebookingAppointment in ebookingAppointmentRequests)
            {
                AppointmentRequest appointmentRequestForPatient = Array.Find(
                    EservicesAppointmentRequests, delegate(AppointmentRequest a) { return comparer.Equals(ebookingAppointment, a); });

                // zase zajímají jenom změny pro ty appointment, které jsou pro stejného pacienta a jsou v EservicesAppointmentRequests
                if (appointmentRequestForPatient != null)
                {
                    // Until, Time, EServicesCalendarId and DateRaw are compared as strings,
                    // ordinal and with null equal to null. Any single difference marks the pair as
                    // modified.
                    if (!string.Equals(ebookingAppointment.Until, appointmentRequestForPatient.Until) ||
                        !string.Equals(ebookingAppointment.Time, appointmentRequestForPatient.Time) ||
                        !string.Equals(ebookingAppointment.EServicesCalendarId, appointmentRequestForPatient.EServicesCalendarId) ||
                        !string.Equals(ebookingAppointment.DateRaw, appointmentRequestForPatient.DateRaw)
                    )
                    {
                        // The new request takes over the stored AppointmentIdAis before old and
                        // new are paired in an AppointmentUpdateBuilder.
                        ebookingAppointment.AppointmentIdAis = appointmentRequestForPatient.AppointmentIdAis;
                        modifiedRequests.Enqueue(new AppointmentUpdateBuilder(appointmentRequestForPatient, ebookingAppointment));
                    }
                }
            }

            EsAppointmentCrudResult result = new EsAppointmentCrudResult(addedRequests, modifiedRequests, removedRequests);
            // string.Format runs before WriteLineIf checks the switch, so result.ToString(), and
            // with it Dump, runs on every call whether or not the switch is on.
            Trace.WriteLineIf(ssIntf.Enabled,
            string.Format("[{0}]|-GenerateEsAppointmentCrudResult|{1}|{2}",
                ssIntf.DisplayName,
                string.Format("{0:o}|R{1}", DateTime.Now, Thread.CurrentThread.ManagedThreadId),
                result));
            return result;
        
        }

        /// <summary>
        /// Pipe-separated summary: cancelled flag, id, date in sortable "s" format, label, patient
        /// count, stored-request count, then patient ids and the stored requests' ToDbXml output,
        /// each list joined with "^".
        /// </summary>
        public override string ToString()
        {
            return string.Format("EsAppointment|{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                Appointment.Canceled,
                Appointment.Id,
                Appointment.Date.ToString("s"),
                Appointment.Label,
                Appointment.Patients.Count,
                EservicesAppointmentRequests.Length,
                string.Join("^", new List<Patient>(Appointment.Patients).ConvertAll(delegate(Patient p) { return p.PatientAisId; })),
                string.Join("^", Array.ConvertAll(EservicesAppointmentRequests, delegate(AppointmentRequest rq) { return rq.ToDbXml(); }))
            );
        }

        private bool tryGetVxPatinetId(string patientaisid, out EsAbstractPatient vxPatinet)
        {
            // Matches on the full composite key with ordinal comparison and takes the first stored
            // request that matches.
            AppointmentRequest linkedRequest = Array.Find(EservicesAppointmentRequests, delegate (AppointmentRequest ar) { return string.Equals(ar.PatientAisId, patientaisid); });
            if (linkedRequest != null)
            {
                vxPatinet = EsAbstractPatient.CreateFromAppointmentRequest(linkedRequest);
                return true;
            }
            else
            {
                vxPatinet = null;
                return false;
            }
        }
    }

    /// <summary>
    /// Fixed snapshot of one comparison. Each input sequence is enumerated exactly once, in the
    /// constructor, and copied in order into an array.
    /// </summary>
    public class EsAppointmentCrudResult
    {
        public readonly AppointmentRequest[] AddedRequests;
        public readonly AppointmentUpdateBuilder[] ModifiedRequests;
        public readonly AppointmentRequest[] RemovedRequests;

        public EsAppointmentCrudResult(IEnumerable<AppointmentRequest> addedRequests, IEnumerable<AppointmentUpdateBuilder> updateEsAppointments, IEnumerable<AppointmentRequest> removedRequests)
        {
            AddedRequests = new Queue<AppointmentRequest>(addedRequests).ToArray();
            ModifiedRequests = new Queue<AppointmentUpdateBuilder>(updateEsAppointments).ToArray();
            RemovedRequests = new Queue<AppointmentRequest>(removedRequests).ToArray();
        }

        public bool IsEmpty
        {
            // True only when all three arrays are empty. EsChanglogProcessor exposes this as
            // NoChangesNeeded.
            get { return (AddedRequests.Length == 0 && ModifiedRequests.Length == 0 && RemovedRequests.Length == 0); }
        }

        /// <summary>
        /// Writes the outer XML of every request through Trace.WriteLine, which no switch gates.
        /// Modified pairs are written new first, then old.
        /// </summary>
        public void Dump()
        {
            foreach(AppointmentRequest r in AddedRequests)
            {
                Trace.WriteLine(string.Format("AddedRequest|{0}", r.Element.OuterXml));
            }
            foreach (AppointmentUpdateBuilder r in ModifiedRequests)
            {
                Trace.WriteLine(string.Format("ModifiedRequest|{0}|{1}", r.NewAppointment.Element.OuterXml, r.OldAppointment.Element.OuterXml));
            }
            foreach (AppointmentRequest r in RemovedRequests)
            {
                Trace.WriteLine(string.Format("RemovedRequest|{0}", r.Element.OuterXml));
            }
        }

        public override string ToString()
        {
            // Counts in the order added|modified|removed; for example, one added and two removed
            // give "1|0|2". Calling this also runs Dump.
            string str = string.Format("{0}|{1}|{2}", AddedRequests.Length, ModifiedRequests.Length, RemovedRequests.Length);
            Dump();
            return str;
        }
    }

    /// <summary>
    /// Identity of a request is the patient built from it. All requests that yield EsWithoutPatient
    /// count as one identity, even if EsAbstractPatient.Equals would not match them.
    /// </summary>
    class AppointmentRequestPatientComparer : IEqualityComparer<AppointmentRequest>
    {
        public bool Equals(AppointmentRequest x, AppointmentRequest y)
        {
            EsAbstractPatient vxPatientx = EsAbstractPatient.CreateFromAppointmentRequest(x);
            EsAbstractPatient vxPatienty = EsAbstractPatient.CreateFromAppointmentRequest(y);
            bool retval = vxPatienty.Equals(vxPatientx);
            if (retval == false)
            {
                retval = (vxPatientx is EsWithoutPatient) && (vxPatienty is EsWithoutPatient);
            }
            
            return retval;
        }

        public int GetHashCode(AppointmentRequest obj)
        {
            // A constant hash puts every request in one bucket, so Except and other hashed set
            // operations decide purely by Equals, comparing pairs.
            return 0;               // to nám úmyslně rozbije test IEquatable<EsPatientTemplate> == IEquatable<AppointmentRequest>
                                    // polemice s https://msdn.microsoft.com/en-us/library/bb336390.aspx
        }
    }
}
