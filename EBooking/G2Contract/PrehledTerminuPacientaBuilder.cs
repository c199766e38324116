/*
 * Turns a request element for one patient into an XML schedule of that patient's appointments.
 * GetObserver reads the patient id and date range from attributes, builds a request document and
 * asks the parent for appointments asynchronously. It sorts each emitted batch and passes it to
 * BuildRozpisTerminuPacienta, which adds the calendar name, doctor id and doctor name to each
 * appointment through ExtraAppointmentIfoResolver. The resulting RozpisTerminuPacienta is split
 * into past and future subsets and into the subset for the current user's calendar. It is then
 * serialized with DataContractSerializer and returned as an XmlElement, with calendars, users,
 * working hours and the database id all taken from the parent.
 */
using cz.valvivex.com.EBooking;
using CxLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Reactive.Linq;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking.G2Contract
{
    public class PrehledTerminuPacientaBuilder
    {
        /// <summary>
        /// Trace switch that gates every diagnostic line in BuildPatientAppointmentPresenter; the
        /// third argument is the default value used when configuration does not set the switch.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PrehledTerminuPacientaBuilder).Name.ToLowerInvariant(),
            $"Protokoluje rozhranni {typeof(PrehledTerminuPacientaBuilder).ToString()}", "1");

        /// <summary>
        /// Lookup key for the working-hours segment that contains an appointment: calendar and day
        /// select a group of segments, and the begin time selects one segment within that group.
        /// </summary>
        public struct AffectedTimesegmentKey
        {
            public readonly TimeSpan BeginTime;
            public readonly Guid CalendarId;
            public readonly DateTime Date;

            public AffectedTimesegmentKey(DateTime date, Guid calendarId, TimeSpan beginTime)
            {
                this.Date = date;
                this.CalendarId = calendarId;
                this.BeginTime = beginTime;
            }
        }

        /// <summary>
        /// Answers the per-appointment lookups from arrays fetched once for the whole batch; time
        /// segments are grouped in advance by calendar and date, so a segment search scans only
        /// that day's segments.
        /// </summary>
        public class ExtraAppointmentIfoResolver : IExtraAppointmentIfoResolver
        {
            private Calendar[] calendars;
            private User[] doctors;
            /// <summary>
            /// Keyed by calendar and date; each array is ordered by BeginTime, so the first
            /// containing segment found is the one that begins earliest.
            /// </summary>
            private Dictionary<DateSegmentRef, TimeSegment[]> timeSegments;

            public ExtraAppointmentIfoResolver(User[] doctors, Calendar[] calendars, TimeSegment[] timeSegments)
            {
                this.doctors = doctors;
                this.calendars = calendars;
                this.timeSegments = timeSegments
                    .GroupBy(ts => new DateSegmentRef(ts.CalendarId, ts.Date))
                    .ToDictionary(g => g.Key,
                                  g => g.OrderBy(t => t.BeginTime).ToArray()
                    );
            }

            /// <summary>
            /// Returns null when no calendar has the id; BuildPatientAppointmentPresenter then
            /// leaves the calendar name empty and skips the calendar-owner fallback for the doctor
            /// id.
            /// </summary>
            public Calendar GetCalendarByCalendarId(Guid calendarId)
            {
                return calendars.FirstOrDefault(c => c.Id == calendarId);
            }

            /// <summary>
            /// The id must parse as an int that equals some User.AisId; an id that does not parse
            /// returns null instead of throwing.
            /// </summary>
            public User GetDoctorById(string docktorId)
            {
                int zamid;
                User doctor = null;
                if (int.TryParse(docktorId, out zamid))
                {
                    doctor = doctors.FirstOrDefault(d => d.AisId == zamid);
                }
                return doctor;
            }

            /// <summary>
            /// A segment contains the time when BeginTime &lt;= time &lt; EndTime, so an
            /// appointment at 12:00 matches a 12:00–16:00 segment but not an 08:00–12:00 one.
            /// Returns null when the day has no segments or none of them covers the time.
            /// </summary>
            public TimeSegment GetTimeSegmentByDateSegmentRef(AffectedTimesegmentKey affectedTimesegmentKey)
            {
                TimeSegment timeSegment = null;
                TimeSegment[] tss;
                if (this.timeSegments.TryGetValue(new DateSegmentRef(affectedTimesegmentKey.CalendarId, affectedTimesegmentKey.Date), out tss) && tss != null)
                {
                    timeSegment = tss.FirstOrDefault(ts => ts.BeginTime <= affectedTimesegmentKey.BeginTime && ts.EndTime > affectedTimesegmentKey.BeginTime);
                }

                return timeSegment;
            }
        }

        public interface IExtraAppointmentIfoResolver
        {
            Calendar GetCalendarByCalendarId(Guid calendarId);

            User GetDoctorById(string docktorId);

            TimeSegment GetTimeSegmentByDateSegmentRef(AffectedTimesegmentKey affectedTimesegmentKey);
        }

        private IPrehledTerminuPacientaBuilderParent parent;

        public PrehledTerminuPacientaBuilder(IPrehledTerminuPacientaBuilderParent parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Throws ArgumentException when pacId is missing or not an integer; a missing or
        /// unparseable startDate or endDate widens the range to DateTime.MinValue or
        /// DateTime.MaxValue. The returned observable emits one serialized schedule element for
        /// each appointment batch the parent emits.
        /// </summary>
        public IObservable<XmlElement> GetObserver(XmlElement xmlElement
            )
        {
            string patAttr = xmlElement.GetAttribute("pacId");
            string startDateAttr = xmlElement.GetAttribute("startDate");
            string endDateAttr = xmlElement.GetAttribute("endDate");
            int patientAisId;
            if (String.IsNullOrWhiteSpace(patAttr) || !Int32.TryParse(patAttr, out patientAisId))
            {
                throw new ArgumentException("Atribut pacId musi obsahovat id pacienta", nameof(xmlElement));
            }
            DateTime startDate;
            if (String.IsNullOrWhiteSpace(startDateAttr) || !DateTime.TryParse(startDateAttr, out startDate))
            {
                startDate = DateTime.MinValue;
            }
            DateTime endDate;
            if (String.IsNullOrWhiteSpace(endDateAttr) || !DateTime.TryParse(endDateAttr, out endDate))
            {
                endDate = DateTime.MaxValue;
            }

            Guid calenderFilter = Guid.Empty;

            var input = prepareInput(startDate, endDate, calenderFilter, patientAisId);

            XmlElement inputElement = input.DocumentElement;
            return parent
                    .GetAppointmentsByXmlAsync(inputElement)
                    .Select(apps =>
                    {
                        // posledni operace na serveru je GetAppointmentsByXmlCli
                        // ta vraci appointments v poradi objednani a ne v poradi data

                        List<AppointmentCli> appsList = apps.ToList();
                        // Dates compare a to b, putting the newest day first, while begin times
                        // compare b to a, putting the earliest time first within a day: day 1
                        // 10:00, day 2 08:00 and day 2 09:00 sort as day 2 08:00, day 2 09:00, day
                        // 1 10:00. BuildRozpisTerminuPacienta then orders presenters ascending by
                        // date and time, so this order remains only among appointments with the
                        // same date and begin time.
                        appsList.Sort(
                           delegate (AppointmentCli b, AppointmentCli a)
                           {
                               int retzacdate = a.Date.CompareTo(b.Date);
                               if (retzacdate != 0)
                               {
                                   return retzacdate;
                               }
                               return b.BeginTime.CompareTo(a.BeginTime);
                           }
                        );
                        return appsList.ToArray();
                    })
                    .Select(appsSorted =>
                    {
                        RozpisTerminuPacienta rozpis = BuildRozpisTerminuPacienta(appsSorted);

                        XmlDocument outputDoc = new XmlDocument();
                        // With no resolver, Load does not resolve external resources referenced in
                        // the serialized XML.
                        outputDoc.XmlResolver = null;

                        XmlNamespaceManager xmlns = new XmlNamespaceManager(outputDoc.NameTable);
                        xmlns.AddNamespace("t", "http://cz.valvivex.com/");
                        // CloseOutput=false keeps the stream open after the writer is disposed.
                        // The writer must be flushed and the stream rewound to position 0 before
                        // Load, or Load would start reading at the end of the written data.
                        // CheckCharacters=false makes the writer pass characters through without
                        // checking them.
                        using (MemoryStream ms = new MemoryStream())
                        using (var xw = XmlWriter.Create(ms, new XmlWriterSettings { OmitXmlDeclaration = true, CloseOutput = false, CheckCharacters = false }))
                        {
                            DataContractSerializer dsDeSe = new DataContractSerializer(typeof(RozpisTerminuPacienta));
                            dsDeSe.WriteObject(xw, rozpis);
                            xw.Flush();
                            ms.Flush();
                            ms.Seek(0, SeekOrigin.Begin);
                            outputDoc.Load(ms);
                        }

                        return outputDoc.DocumentElement;
                    });
        }

        /// <summary>
        /// Turns presenters into id-only references, keeping their input order and any duplicates.
        /// </summary>
        private static AppointmentRef[] Appointment2AppointmentRefs(PatientAppointmentPresenter[] appointments)
        {
            return appointments
                .Select(ap => new AppointmentRef { AppointmentId = ap.Appointment.Id })
                .ToArray();
        }

        /// <summary>
        /// Fetches calendars, users and working hours once per batch, and requests working hours
        /// only for the distinct calendar-day pairs that occur among the appointments.
        /// </summary>
        private RozpisTerminuPacienta BuildRozpisTerminuPacienta(AppointmentCli[] appointments)
        {
            Calendar[] calendars = parent.Calendars;
            User[] doctors = parent.GetUsers().ToArray();

            var dateSegmentRefs = appointments
                .Select(appointment => new DateSegmentRef(appointment.CalendarId, appointment.Date))
                .Distinct()
                .ToList();

            TimeSegment[] timeSegments = parent.GetWorkingHours2(dateSegmentRefs)
                .ToArray();

            // Presenters are ordered ascending by date plus begin time; ties keep the incoming
            // order because OrderBy is stable.
            PatientAppointmentPresenter[] patientAppointmentPresenters = appointments
                                                    .Select(a => BuildPatientAppointmentPresenter(a, new ExtraAppointmentIfoResolver(doctors, calendars, timeSegments)))
                                                    .OrderBy(a => a.Appointment.Date.Add(a.Appointment.BeginTime))
                                                    .ToArray();

            // Future and past are split by comparing Date with DateTime.Today, so an appointment
            // dated today counts as future even after its time has passed; Datum records the
            // moment the schedule is built.
            RozpisTerminuPacienta rozpis = new RozpisTerminuPacienta
            {
                AisDbId = parent.AisDbId
                                                              ,
                Appointments = patientAppointmentPresenters,
                Calendars = LookupCalendars(patientAppointmentPresenters, calendars),
                Datum = DateTime.Now,
                Doctors = LookupDoctors(patientAppointmentPresenters, doctors, parent.AisDbId),

                FutureAppointments = BuildAppointmentSubset(patientAppointmentPresenters
                                                                        .Where(ap => ap.Appointment.Date >= DateTime.Today)
                                                                        .ToArray(),
                                                                    doctors, calendars, parent.AisDbId)
                                                                ,
                PastAppointments = BuildAppointmentSubset(patientAppointmentPresenters
                                                                        .Where(ap => ap.Appointment.Date < DateTime.Today)
                                                                        .ToArray(),
                                                                    doctors, calendars, parent.AisDbId)
                                                                ,
            };

            // v appointments mohou byt i ty obsluhovany v kalendarich jinych lekaru ne je tento prihlaseny
            Calendar myCalendar = this.parent.Calendars
                .Where(c => DataToolbox.ExtractUIdFromComplexUId(c.OwnerAisId) == this.parent.AisUserId)
                .FirstOrDefault();
            // první kalendář od aktuálního lékaře, pokud existuje
            PatientAppointmentPresenter[] appCli;
            // The current user's calendar is the first one whose owner id, reduced by
            // ExtractUIdFromComplexUId, equals AisUserId, while CurrentUserDoctor receives the
            // owner id unreduced. When no calendar matches, CurrentUserCalendar and
            // CurrentUserDoctor are not assigned and the three current-user reference arrays are
            // empty.
            if (myCalendar != null)
            {
                rozpis.CurrentUserCalendar = new CalendarRef { CalendarId = myCalendar.Id };
                rozpis.CurrentUserDoctor = new DoctorRef { DoctorId = myCalendar.OwnerAisId };
                appCli = patientAppointmentPresenters
                    .Where(ap => ap.Appointment.CalendarId == myCalendar.Id)
                    .ToArray();
            }
            else
            {
                // když uživatel nemá kalendář, jsou konkrétní objednavky irelevantní
                appCli = new PatientAppointmentPresenter[] { };
            }
            rozpis.CurrentUserCalendarAppointments = Appointment2AppointmentRefs(appCli);
            // Uses the same Today boundary as FutureAppointments and PastAppointments, so these
            // two arrays together hold every current-user appointment exactly once.
            rozpis.FutureCurrentUserCalendarAppointments = Appointment2AppointmentRefs(appCli.Where(ap => ap.Appointment.Date >= DateTime.Today)
                    .ToArray());
            rozpis.PastCurrentUserCalendarAppointments = Appointment2AppointmentRefs(appCli.Where(ap => ap.Appointment.Date < DateTime.Today)
                    .ToArray());
            return rozpis;
        }

        /// <summary>
        /// Builds the composite doctor id "{aisDbId}_{zamid}"; for example, zamid 42 gives the
        /// database guid followed by "_42".
        /// </summary>
        private static string GetDoktorFullId(int zamid, Guid aisDbId)
        {
            return $"{aisDbId}_{zamid}";
        }

        /// <summary>
        /// Bundles id references for one subset: each of its appointments, each distinct calendar
        /// they use and each distinct doctor resolved from their ZAMid values.
        /// </summary>
        private AppointmentSubset BuildAppointmentSubset(PatientAppointmentPresenter[] appointments, User[] doctors, Calendar[] calendars, Guid aisDbId)
        {
            return new AppointmentSubset
            {
                AppointmentIds = Appointment2AppointmentRefs(appointments)
                                                          ,
                CalendarIds = LookupCalendars(appointments, calendars)
                                                          .Select(c => new CalendarRef
                                                          {
                                                              CalendarId = c.Id
                                                          })
                                                          .ToArray()
                                                          ,
                DoctorIds = LookupDoctors(appointments, doctors, aisDbId)
                                                          .Select(u => new DoctorRef
                                                          {
                                                              DoctorId = GetDoktorFullId(u.User.AisId, this.parent.AisDbId)
                                                          })
                                                          .ToArray()
            };
        }

        /// <summary>
        /// Keeps the first-seen order of distinct calendar ids and takes at most one matching
        /// calendar per id; ids with no known calendar are dropped, so the result can be shorter
        /// than the number of distinct ids.
        /// </summary>
        private static Calendar[] LookupCalendars(PatientAppointmentPresenter[] appointmentPresentes, Calendar[] calendars)
        {
            return appointmentPresentes
              .Select(ap => ap.Appointment.CalendarId)
              .Distinct()
              .SelectMany(cid => calendars.Where(c => c.Id == cid)
                                               .Take(1)
              )
              .ToArray();
        }

        /// <summary>
        /// A presenter adds a doctor only when its ZAMid parses as an int that matches a
        /// User.AisId. Distinct then merges repeated occurrences of the same User instance taken
        /// from doctors, so three appointments with one doctor yield one DoctorPresenter. Id,
        /// G2DoktorId and AisDbId are all derived from the same composite id.
        /// </summary>
        private static DoctorPresenter[] LookupDoctors(PatientAppointmentPresenter[] patientAppointmentPresenters, User[] doctors, Guid aisDbId)
        {
            return patientAppointmentPresenters.SelectMany(app =>
            {
                int zamid;
                var retval = new User[] { };
                if (Int32.TryParse(app.ZAMid, out zamid))
                {
                    User doc = doctors.FirstOrDefault(d => d.AisId == zamid);
                    if (doc != null)
                    {
                        retval = new User[] { doc };
                    }
                }
                return retval;
            })
                        .Distinct()
                        .Select(u => new DoctorPresenter
                        {
                            Id = GetDoktorFullId(u.AisId, aisDbId),
                            G2DoktorId = DenniRozpisDleDoktoruBuilder.GetDoctorIdOfCalendarOwnerAsString(GetDoktorFullId(u.AisId, aisDbId)),
                            AisDbId = DenniRozpisDleDoktoruBuilder.GetAisDbIdOfCalendarOwnerAsString(GetDoktorFullId(u.AisId, aisDbId)),
                            User = u
                        })
                        .ToArray();
        }

        /// <summary>
        /// Fills the display fields from the appointment, then resolves the doctor id: a non-blank
        /// UserID on the working-hours segment that contains the begin time takes precedence, and
        /// otherwise the id derived from the calendar owner is used. ZAMid is set whenever that id
        /// is non-blank, even if no matching user is found, and LookupDoctors later reads it.
        /// </summary>
        private PatientAppointmentPresenter BuildPatientAppointmentPresenter(AppointmentCli appointment, IExtraAppointmentIfoResolver extraAppointmentIfoResolver)
        {
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]+BuildPatientAppointmentPresenter|{DateTime.Now.ToString("o")}|{appointment}");
            PatientAppointmentPresenter retval = new PatientAppointmentPresenter
            {
                Appointment = appointment
                                                        ,
            };
            retval.AppointmentId = appointment.Id.ToString();
            retval.AuthorUserID = appointment.AuthorUserID.ToString();

            // The TimeSpan format "hh\\:mm" prints the hours and minutes components, so a begin
            // time of 9 h 5 min gives "09:05".
            retval.CasObjednavky = appointment.BeginTime.ToString("hh\\:mm");
            retval.Cinnost = appointment.Activity;
            retval.DatumObjednavky = appointment.Date.ToString("yyyy-MM-dd");
            // Duration in whole minutes with the fraction truncated: 09:00 to 09:45 gives "45",
            // and 90.5 minutes gives "90".
            retval.DelkaObjednavky = ((int)(retval.Appointment.EndTime.Subtract(retval.Appointment.BeginTime)).TotalMinutes).ToString(CultureInfo.InstalledUICulture);
            retval.PopisObjednavky = appointment.Label;
            retval.TypObjednavky = appointment.Color.ToString();

            TimeSegment timeSegment = extraAppointmentIfoResolver.GetTimeSegmentByDateSegmentRef(new AffectedTimesegmentKey(appointment.Date, appointment.CalendarId, appointment.BeginTime));

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]ts|{DateTime.Now.ToString("o")}|{(timeSegment)}");
            string zamid = null;
            Calendar calendar = extraAppointmentIfoResolver.GetCalendarByCalendarId(appointment.CalendarId);
            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]cal|{DateTime.Now.ToString("o")}|{(calendar)}");
            if (calendar != null)
            {
                retval.JmenoKalendare = calendar.Name;
            }

            if (timeSegment != null && timeSegment.WorkingHoursInfo != null && !String.IsNullOrWhiteSpace(timeSegment.WorkingHoursInfo.UserID))
            {
                zamid = timeSegment.WorkingHoursInfo.UserID;
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]userid found on timesegment|{DateTime.Now.ToString("o")}|{zamid}|{timeSegment}");
            }
            else
            {
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]userid NOT found on timesegment|{DateTime.Now.ToString("o")}");
                if (calendar != null)
                {
                    zamid = DenniRozpisDleDoktoruBuilder.GetDoctorIdOfCalendarOwnerAsString(calendar.OwnerAisId);
                    System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]userid from calendar|{DateTime.Now.ToString("o")}|{zamid}");
                }

            }
            if (!String.IsNullOrWhiteSpace(zamid))
            {
                System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]try lookup doktorname|{DateTime.Now.ToString("o")}|{zamid}");
                retval.ZAMid = zamid;
                User doctor = extraAppointmentIfoResolver.GetDoctorById(zamid);
                if (doctor != null)
                {
                    retval.JmenoLekare = doctor.Name;
                    System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]doktorname found|{DateTime.Now.ToString("o")}|{retval.JmenoLekare}");
                }

            }

            System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]-BuildPatientAppointmentPresenter|{DateTime.Now.ToString("o")}|{retval}");
            return retval;
        }

        /// <summary>
        /// Builds the request for the parent's appointment query; both bounds are written as
        /// yyyy-MM-dd, so any time of day in startDate or endDate is dropped.
        /// </summary>
        private static XmlDocument prepareInput(DateTime startDate, DateTime endDate, Guid calendarFilter, int patientAisId)
        {
            XmlDocument input = new XmlDocument();
            input.XmlResolver = null;
            input.LoadXml($@"<xmlParam><requestType>patientHistoryAppointments</requestType><startDate>{startDate:yyyy-MM-dd}</startDate><endDate>{endDate:yyyy-MM-dd}</endDate><calendar>{calendarFilter.ToString()}</calendar><patient>{patientAisId.ToString()}</patient></xmlParam>");
            return input;
        }
    }
}
