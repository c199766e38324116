/*
 * Reads an XML export and writes its contents into the booking store through the
 * DataManagerServerImpl passed in. ImportDataFromAIS is the only entry point. For the two accepted
 * ais values it saves day notes, builds User records, creates missing calendars and then maps each
 * user's AIS id to a calendar id. That map drives both importWorkingHours and the reservation
 * loop, so the calendars must exist before either of them runs. Dates and times in the attributes
 * share one packed text form, read by parseDateTime and parseTimeSpan. Newer-format reservations
 * are saved under a login wrapper that reports the reservation's relationId as the acting user.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using valvivex.lib.service;
using EbookingContract;
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;

namespace EBooking
{
    public class G2AisImporter : IG2AisImporter, IDisposable
    {
        private ILoginInfoServerSide2 loginInfo;
        /// <summary>
        /// Set from the export's ais attribute at the start of each import; it selects between the
        /// older-format and newer-format paths.
        /// </summary>
        private string ais;
        /// <summary>
        /// Data manager used for every read and save made during the import.
        /// </summary>
        private DataManagerServerImpl inner;
        /// <summary>
        /// Used only when it is passed on to WHDataManagerServerImpl as the working hours are
        /// saved.
        /// </summary>
        private EBookingServer.G2WHDataManager g2whmanager;

        public G2AisImporter(ILoginInfoServerSide2 loginInfo, DataManagerServerImpl inner, EBookingServer.G2WHDataManager g2whmanager)
        {
            this.loginInfo = loginInfo;
            this.inner = inner;
            this.g2whmanager = g2whmanager;
        }

        /// <summary>
        /// Database id of the practice; it is used to list its calendars and as the prefix of every
        /// OwnerAisId created here.
        /// </summary>
        private Guid dbid { get { return loginInfo.AisDbId; } }

        /// <summary>
        /// Delegating login: every member forwards to the wrapped login except AisUserId, which
        /// returns the id given to the constructor, so saves made through it are attributed to that
        /// user instead of the importing user.
        /// </summary>
        private class LoginInfoServerSideW : ILoginInfoServerSide2
        {
            private ILoginInfoServerSide2 loginInfo;
            private int userId;
            public LoginInfoServerSideW(ILoginInfoServerSide2 loginInfo, int userId)
            {
                this.loginInfo = loginInfo;
                this.userId = userId;
            }
            public string AisAuthUserId {
                get
                {
                    return loginInfo.AisAuthUserId;
                }
            }
            public Guid AisDbId {
                get
                {
                    return (loginInfo as ILoginInfoServerSide2).AisDbId;
                }
            }
            public string AisType {
                get
                {
                    return (loginInfo as ILoginInfoServerSide2).AisType;
                }
            }
            public string AisUrl {
                get
                {
                    return (loginInfo as ILoginInfoServerSide2).AisUrl;
                }
            }
            public int AisUserId {
                get
                {
                    return userId;
                }
            }
            public string ClientId {
                get
                {
                    return loginInfo.ClientId;
                }
            }
            public string ClientVer {
                get
                {
                    return loginInfo.ClientVer;
                }
            }
            public string CompName {
                get
                {
                    return loginInfo.CompName;
                }
            }
            public string ConnectionId {
                get
                {
                    return loginInfo.ConnectionId;
                }
            }
            public string G2ExtendedInfo {
                get
                {
                    return loginInfo.G2ExtendedInfo;
                }
            }
            public string SOAPAction {
                get
                {
                    return loginInfo.SOAPAction;
                }
            }
        }
        public void Dispose()
        {
            // nothing to dispose here
        }

        public void ImportDataFromAIS(XmlElement g2Data)
        {
            // compName, clientId and aisUserId are passed on to importWorkingHours.
            int aisUserId = loginInfo.AisUserId;
            string aisAuthUserId = loginInfo.AisAuthUserId;
            string compName = loginInfo.CompName;
            string clientId = loginInfo.ClientId;

            ais = g2Data.GetAttribute("ais");

            // Only the two recognised ais values are imported, and any other value returns without
            // doing anything; the value ending in old is handled as the older format throughout,
            // with no reservation or working-hours definitions.
            if (ais == "PCDRnew" || ais == "PCDRold") // support both PCDR systems
            {
                ImportDayNotes(g2Data);

                #region import users
                // GetElementsByTagName searches all descendants, so user elements are found at any
                // depth.
                XmlNodeList userNodes = g2Data.GetElementsByTagName("user");
                List<User> users = new List<User>();
                foreach (XmlElement user in userNodes)
                {
                    string specialityName = user.GetAttribute("name");
                    
                    // Users without a name are skipped entirely, so they get no new calendar and
                    // no entry in the calendar map built below.
                    if (specialityName == string.Empty) {
                        continue;
                    }
                    // The second space-separated word becomes both the short name and the
                    // abbreviation, and a one-word name is doubled first so that index 1 exists.
                    // Example: "A Bcdef" gives short name "Bcdef" and abbreviation "BCD", while
                    // "Xyz" becomes "Xyz Xyz" and keeps "Xyz" unchanged, because only words longer
                    // than three letters are cut and uppercased.
                    if (specialityName.Split(' ').Length == 1)
                        specialityName = specialityName + " " + specialityName;
                    string shortName = specialityName.Split(' ')[1];
                    string abbrev = specialityName.Split(' ')[1];

                    if (abbrev.Length > 3)
                        abbrev = abbrev.Substring(0, 3).ToUpper();

                    // The id attribute must be an integer; int.Parse throws otherwise and nothing
                    // here catches it, so the whole import stops.
                    users.Add(new User(
                            user.GetAttribute("icp"),
                            user.GetAttribute("name"),
                            user.GetAttribute("role"),
                            int.Parse(user.GetAttribute("id")),
                            user.GetAttribute("speciality"),
                            shortName,
                            abbrev,
                            false
                            ));
                }
                // This must run before the calendar map is built, because it creates the calendars
                // that the map looks up.
                updateCalendarList(users, dbid, compName);

                #endregion

                #region import calendars
                // Maps user AIS id to calendar id, taking the key from the text after the first
                // underscore in OwnerAisId (the dbid_AisId form built in updateCalendarList).
                // Calendars of users missing from this export are left out, and a second calendar
                // with the same user id makes Dictionary.Add throw.
                Dictionary<int, Guid> calUserDef = new Dictionary<int, Guid>();
                List<Calendar> calendars = inner.GetCalendarsList(dbid);
                foreach (Calendar c in calendars)
                {
                    foreach (User u in users)
                    {
                        string[] ownerParts = c.OwnerAisId.Split('_');
                        int ownerId;
                        if (ownerParts.Length > 1 && int.TryParse(ownerParts[1], out ownerId) && u.AisId == ownerId)
                            calUserDef.Add(ownerId, c.Id);
                    }
                }

                // SelectSingleNode with a bare name looks only at direct children named
                // workingHours; without one, the working hours are not touched.
                if (g2Data.SelectSingleNode("workingHours") != null)
                    importWorkingHours(g2Data, aisUserId, compName, clientId, ais, calUserDef);
                #endregion
                #region import appointments

                // Reservation definition names and colour codes, keyed by the uppercased
                // definition id. They stay empty for the older format, and a repeated id makes Add
                // throw before the try below.
                Dictionary<string, string> calUserNames = new Dictionary<string, string>();
                Dictionary<string, string> calUserColors = new Dictionary<string, string>();
                if (ais != "PCDRold")
                {
                    foreach (XmlElement reservationDef in g2Data.GetElementsByTagName("reservationDef"))
                    {
                        calUserNames.Add(reservationDef.GetAttribute("id").ToUpper(), reservationDef.GetAttribute("name"));
                        calUserColors.Add(reservationDef.GetAttribute("id").ToUpper(), reservationDef.GetAttribute("Color"));
                    }
                }
                // One try wraps the whole loop, so the first failing reservation (for example a
                // non-numeric relationId or a short date) stops all the remaining ones, while
                // earlier ones stay saved.
                try
                {
                    foreach (XmlElement reservation in g2Data.GetElementsByTagName("reservation"))
                    {
                        cz.valvivex.com.EBooking.Appointment gApp = null;

                        gApp = new cz.valvivex.com.EBooking.Appointment();
                        gApp.Source = AppointmentSource.AISG2;
                        Guid gAppId = Guid.Empty;
                        // A missing or malformed guid leaves Guid.Empty, and a fresh id is
                        // generated in its place.
                        Guid.TryParse(reservation.GetAttribute("guid"), out gAppId);

                        if (gAppId == Guid.Empty)
                            gApp.Id = Guid.NewGuid();
                        else
                            gApp.Id = gAppId;
                        Guid calId = Guid.Empty;
                        calUserDef.TryGetValue(int.Parse(reservation.GetAttribute("relationId")), out calId);
                        if (calId == Guid.Empty)
                        {
                            Trace.WriteLine("Appointment relationId not found!" + reservation.GetAttribute("relationId"));

                            // Fallback: use the calendar of the lowest user id from 0 to 99 that
                            // has one; users with ids outside that range are never chosen here.
                            for (int i = 0; i < 100; i++)
                            {
                                calUserDef.TryGetValue(i, out calId);
                                if (calId != Guid.Empty)
                                    break;
                            }
                        }
                        // With no usable calendar at all, the reservation is dropped and only a
                        // trace line records it.
                        if (calId == Guid.Empty)
                        {
                            Trace.WriteLine("Getting first value FAILED, this app will be dicarded");
                            continue;
                        }
                        gApp.CalendarId = calId;
                        gApp.WebSynchronized = true;
                        gApp.Label = reservation.GetAttribute("reservationLabel");
                        
                        // Labels are cut to their first 50 characters.
                        if (gApp.Label.Length > 50)
                            gApp.Label = gApp.Label.Substring(0, 50);

                        if (reservation.GetAttribute("reservationDef") != string.Empty)
                        {
                            string resDef = reservation.GetAttribute("reservationDef").ToUpper();

                            string CalUserName;
                            // Only a definition found in the map sets the note and colour, and an
                            // unknown definition clears the note. Codes face0 to face19 map to the
                            // matching face, and any other code maps to Face0.
                            if (calUserNames.TryGetValue(resDef, out CalUserName))
                                {
                                gApp.Note = CalUserName;
                                if (calUserColors.ContainsKey(resDef))
                                {
                                switch (calUserColors[resDef])
                                {
                                    case "face0":
                                        {
                                            gApp.Color = AppointmentFace.Face0;
                                            break;
                                        }
                                    case "face1":
                                        {
                                            gApp.Color = AppointmentFace.Face1;
                                            break;
                                        }
                                    case "face2":
                                        {
                                            gApp.Color = AppointmentFace.Face2;
                                            break;
                                        }
                                    case "face3":
                                        {
                                            gApp.Color = AppointmentFace.Face3;
                                            break;
                                        }
                                    case "face4":
                                        {
                                            gApp.Color = AppointmentFace.Face4;
                                            break;
                                        }
                                    case "face5":
                                        {
                                            gApp.Color = AppointmentFace.Face5;
                                            break;
                                        }
                                    case "face6":
                                        {
                                            gApp.Color = AppointmentFace.Face6;
                                            break;
                                        }
                                    case "face7":
                                        {
                                            gApp.Color = AppointmentFace.Face7;
                                            break;
                                        }
                                    case "face8":
                                        {
                                            gApp.Color = AppointmentFace.Face8;
                                            break;
                                        }
                                    case "face9":
                                        {
                                            gApp.Color = AppointmentFace.Face9;
                                            break;
                                        }
                                    case "face10":
                                        {
                                            gApp.Color = AppointmentFace.Face10;
                                            break;
                                        }
                                    case "face11":
                                        {
                                            gApp.Color = AppointmentFace.Face11;
                                            break;
                                        }
                                    case "face12":
                                        {
                                            gApp.Color = AppointmentFace.Face12;
                                            break;
                                        }
                                    case "face13":
                                        {
                                            gApp.Color = AppointmentFace.Face13;
                                            break;
                                        }
                                    case "face14":
                                        {
                                            gApp.Color = AppointmentFace.Face14;
                                            break;
                                        }
                                    case "face15":
                                        {
                                            gApp.Color = AppointmentFace.Face15;
                                            break;
                                        }
                                    case "face16":
                                        {
                                            gApp.Color = AppointmentFace.Face16;
                                            break;
                                        }
                                    case "face17":
                                        {
                                            gApp.Color = AppointmentFace.Face17;
                                            break;
                                        }
                                    case "face18":
                                        {
                                            gApp.Color = AppointmentFace.Face18;
                                            break;
                                        }
                                    case "face19":
                                        {
                                            gApp.Color = AppointmentFace.Face19;
                                            break;
                                        }
                                    default:
                                        {
                                            gApp.Color = AppointmentFace.Face0;
                                            break;
                                        }
                                    }
                                }
                                }
                                else
                                {
                                    gApp.Note = string.Empty;
                                }
                        }

                        // Older format: a 00:00 start marks a free appointment shown from 05:00 to
                        // 16:00, and any other start is a booked 15-minute slot. Example: a 09:30
                        // start gives a 09:45 end with FreeAppointment false. Duration is 15 in
                        // both cases.
                        if (ais == "PCDRold")
                        {
                            TimeSpan beginTime = parseTimeSpan(reservation.GetAttribute("date"));
                            gApp.BeginTime = beginTime.Equals(new TimeSpan(0,0,0)) ? new TimeSpan(5,0,0) : beginTime;

                            gApp.FreeAppointment = true;
                            if (!beginTime.Equals(new TimeSpan(0, 0, 0))) {
                                gApp.EndTime = gApp.BeginTime.Add(new TimeSpan(0, 15, 0));
                                gApp.FreeAppointment = false;
                            } else {
                                gApp.EndTime = new TimeSpan(16, 0, 0);
                            }

                            gApp.Duration = 15;
                            gApp.Activity = reservation.GetAttribute("reservationMemo");
                        }
                        else
                        {
                            // Newer format: the note becomes the definition name, a space and the
                            // memo, and the end time comes from getAppointmentEndTime, capped at
                            // 23:59.
                            gApp.BeginTime = parseTimeSpan(reservation.GetAttribute("date"));
                            gApp.Duration = ImportDuration(reservation.GetAttribute("duration"));
                            gApp.EndTime = getAppointmentEndTime(gApp);
                            gApp.Note = gApp.Note + " " + reservation.GetAttribute("reservationMemo");
                            gApp.Activity = reservation.GetAttribute("reservationMemo");
                        }
                        // The date is the first eight characters of the same attribute that
                        // supplied the start time.
                        gApp.Date = parseDateTime(reservation.GetAttribute("date"));
                        Patient p = new Patient();
                        p.Name = reservation.GetAttribute("pacName");
                        // A patient is attached only for a non-empty pacId other than 0; otherwise
                        // the Patient object is not added and the reservation has no patients.
                        if (reservation.GetAttribute("pacId") != string.Empty && reservation.GetAttribute("pacId") != "0")
                        {
                            p.PatientAisId = reservation.GetAttribute("pacId");
                            string codeToStore = reservation.GetAttribute("pacRC");
                            // Codes longer than 11 characters are stored as a single question mark
                            // instead.
                            if (codeToStore.Length > 11)
                            {
                                codeToStore = "?";
                            }
                            p.Rc = codeToStore;
                            gApp.Patients.Add(p);
                        }

                        // Definitions A and S always get Face7, overriding any colour chosen from
                        // the definition table.
                        if (reservation.GetAttribute("reservationDef").ToUpper() == "A" || reservation.GetAttribute("reservationDef").ToUpper() == "S")
                            gApp.Color = AppointmentFace.Face7;

                        string participationConfirmed = reservation.GetAttribute("participationConfirmed");
                        // XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws on anything
                        // else, which ends the loop through the catch below.
                        if (participationConfirmed != string.Empty)
                            gApp.ParticipationConfirmed = XmlConvert.ToBoolean(participationConfirmed);

                        if (ais == "PCDRold")
                        {
                            int appUserId = int.Parse(reservation.GetAttribute("relationId"));
                            
                            // The older format is saved under the importing login, not under a
                            // per-user wrapper.
                            inner.SetAppointmentForImport(gApp, null, loginInfo);
                        }
                        else
                        {
                            gApp.BeginTime = parseTimeSpan(reservation.GetAttribute("date"));
                            if (reservation.GetAttribute("duration") != string.Empty)
                            {
                                int duration = ImportDuration(reservation.GetAttribute("duration"));
                                // 1439 is the minute count of 23:59, so this is the room left in
                                // the start day. Example: a 22:00 start (1320 minutes) leaves 119,
                                // so a 300-minute reservation is saved as 119 minutes on its own
                                // day and the remaining 181 continue below.
                                int minutesToEndOfDay = 1439 - (int)gApp.BeginTime.TotalMinutes;
                                if (duration > minutesToEndOfDay)
                                {
                                    gApp.Duration = minutesToEndOfDay;
                                    string baseNote = gApp.Note;
                                    if (reservation.GetAttribute("note") != string.Empty)
                                        gApp.Note = reservation.GetAttribute("note") + "\n" + gApp.Note;
                                    // Each save uses a login whose AisUserId is the reservation's
                                    // relationId, so the appointment is attributed to that user.
                                    inner.SetAppointmentForImport(gApp, null, createLoginInfoWithUserId(loginInfo, int.Parse(reservation.GetAttribute("relationId"))));
                                    duration -= minutesToEndOfDay;
                                    // The first part keeps the source id; later parts get new ids
                                    // and a note that starts with this id, so they can be traced
                                    // back to it.
                                    Guid replacedId = gApp.Id;

                                    // Each following day starts at 00:00 and holds up to 1439
                                    // minutes. Continuing the example, the remaining 181 minutes
                                    // give one part from 00:00 to 03:01, after which duration
                                    // turns negative and the loop ends. A 3000-minute remainder
                                    // would give parts of 1439, 1439 and 122 minutes.
                                    minutesToEndOfDay = 1439;
                                    while (duration > 0)
                                    {
                                        gApp.Id = System.Guid.NewGuid();
                                        gApp.Date = gApp.Date.AddDays(1);
                                        gApp.BeginTime = new TimeSpan(0, 0, 0);
                                        gApp.Duration = duration > minutesToEndOfDay ? minutesToEndOfDay : duration;
                                        gApp.EndTime = TimeSpan.FromMinutes(gApp.Duration);
                                        gApp.Note = string.Format("{0} Objednávka zasahující do více dní - rozděleno při importu dat.\n{1}", replacedId, baseNote);
                                        duration -= minutesToEndOfDay;
                                        // The note attribute is put in front of the note on each
                                        // saved part.
                                        if (reservation.GetAttribute("note") != string.Empty)
                                            gApp.Note = reservation.GetAttribute("note") + "\n" + gApp.Note;
                                        inner.SetAppointmentForImport(gApp, null, createLoginInfoWithUserId(loginInfo, int.Parse(reservation.GetAttribute("relationId"))));
                                    }
                                } else
                                {
                                    // The reservation fits within its start day, so it is saved
                                    // once with the full duration.
                                    gApp.Duration = duration;
                                    if (reservation.GetAttribute("note") != string.Empty)
                                        gApp.Note = reservation.GetAttribute("note") + "\n" + gApp.Note;
                                    inner.SetAppointmentForImport(gApp, null, createLoginInfoWithUserId(loginInfo, int.Parse(reservation.GetAttribute("relationId"))));
                                }
                                
                            }
                            else
                            {
                                gApp.Duration = 15;
                                inner.SetAppointmentForImport(gApp, null, createLoginInfoWithUserId(loginInfo, int.Parse(reservation.GetAttribute("relationId"))));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Exception when trying to parse appointments\n" + e);
                }
                #endregion

            }

        }


        /// <summary>
        /// Returns the duration in minutes. Empty text gives 15, and non-numeric text gives 60 with
        /// a trace line. A number too large for int throws OverflowException, which this catch does
        /// not handle.
        /// </summary>
        private static int ImportDuration(string duration)
        {
            if (duration == string.Empty)
            {
                return 15;
            }
            try
            {
                return int.Parse(duration);
            }
            catch (FormatException)
            {
                Trace.WriteLine(string.Format("Invalid duration {0} - nastavím hodnotu 1h", duration));
                return 60;
            }
        }

        /// <summary>
        /// Wraps the login so that it reports userId as AisUserId and forwards every other value
        /// unchanged.
        /// </summary>
        private ILoginInfoServerSide2 createLoginInfoWithUserId(ILoginInfoServerSide2 loginInfo, int userId)
        {
            return new LoginInfoServerSideW(loginInfo, userId);
        }

        /// <summary>
        /// Adds a span built from the duration to the begin time and caps the result at 23:59, so
        /// the end time never falls into the next day.
        /// </summary>
        private TimeSpan getAppointmentEndTime(cz.valvivex.com.EBooking.Appointment app)
        {
            var minutes = app.Duration % 60;
            var hours = app.Duration - minutes * 60;
            TimeSpan length = new TimeSpan(minutes, hours, 0);
            var nb = length.Add(app.BeginTime);

            if (nb > new TimeSpan(23, 59, 0))
                nb = new TimeSpan(23, 59, 0);
            return nb;

        }

        /// <summary>
        /// Each dayNote element becomes one saved note, with its date attribute read as yyyyMMdd
        /// and its full inner text as the note.
        /// </summary>
        private void ImportDayNotes(XmlElement g2Data)
        {
            foreach (XmlElement dayNote in g2Data.GetElementsByTagName("dayNote"))
            {
                DateTime date = parseDateTime(dayNote.GetAttribute("date"));
                string text = dayNote.InnerText;
                inner.SaveNoteToDb(new EbookingContract.DayNote() {
                    Date = date,
                    Note = text
                });
            }
        }

        /// <summary>
        /// Builds the full working-hours set and hands it to WHDataManagerServerImpl in a single
        /// call. For the newer format the segments come from workTime elements; for the older
        /// format they come from a fixed weekday template for each calendar, and only when w_hours
        /// is set.
        /// </summary>
        private void importWorkingHours(
            XmlElement g2Data, 
            int aisUserId, 
            string compName, 
            string clientId, 
            string ais, 
            Dictionary<int, Guid> calUserDef)
        {
            string start_date = g2Data.GetAttribute("start_date");

            bool w_hours = true;
            // GetAttribute returns an empty string for a missing attribute, so a missing w_hours
            // gives false, not the initial true.
            try
            {
                w_hours = g2Data.GetAttribute("w_hours") == "1";
            }
            catch { }

            // start_date is read as yyyyMMdd, and a month or day field of 00 is raised to 01 so
            // that the DateTime constructor accepts it. Example: a value ending in 0000 yields the
            // first of January of that year.
            int month = int.Parse(start_date.Substring(4, 2));
            int day = int.Parse(start_date.Substring(6, 2));
            if (month == 0)
                month += 1;
            if (day == 0)
                day += 1;

            // Used only as the start date of the older format's template segments.
            DateTime mondayDate = new DateTime(int.Parse(start_date.Substring(0, 4)), month, day);


            Dictionary<string, string> workingDefsNames = new Dictionary<string, string>();
            Dictionary<string, string> workingDefsColors = new Dictionary<string, string>();

            if (ais != "PCDRold")
            {
                // Working-hours definitions keyed by uppercased id. A repeated id makes Add throw
                // outside the try below, which ends the import.
                foreach (XmlElement workingHoursDef in g2Data.GetElementsByTagName("workingHoursDef"))
                {
                    workingDefsNames.Add(workingHoursDef.GetAttribute("id").ToUpper(), workingHoursDef.GetAttribute("name"));
                    workingDefsColors.Add(workingHoursDef.GetAttribute("id").ToUpper(), workingHoursDef.GetAttribute("Color"));
                }
            }

            var whDefs = new List<TimeSegmentDef>();
            if (ais != "PCDRold")
            {
                // As with reservations, one failing workTime element stops the rest, but the
                // segments built before it are still saved below.
                try
                {
                    foreach (XmlElement workTime in g2Data.GetElementsByTagName("workTime"))
                    {
                        TimeSegmentDef whDef = new TimeSegmentDef();

                        Guid segmentId = Guid.Empty;
                        Guid.TryParse(workTime.GetAttribute("guid"), out segmentId);

                        if (segmentId == Guid.Empty)
                            whDef.Id = Guid.NewGuid();
                        else
                            whDef.Id = segmentId;

                        // The date attribute holds the start date (yyyyMMdd) followed by the start
                        // time (HHmm), and duration is the number of minutes added to that start.
                        // Example: a time part of 0730 with duration 240 gives 07:30 to 11:30.
                        whDef.StartDate = parseDateTime(workTime.GetAttribute("date"));
                        whDef.BeginTime = parseTimeSpan(workTime.GetAttribute("date"));
                        whDef.EndTime = whDef.BeginTime + new TimeSpan(0, int.Parse(workTime.GetAttribute("duration")), 0);
                        if (workTime.GetAttribute("dayId") != "")
                        {
                            DayOfWeek dayOfWeek = DayOfWeek.Monday;
                            // Only the first character of dayId is the day number, from 1 for
                            // Sunday to 7 for Saturday; any other digit keeps the Monday default.
                            int dayNumber = int.Parse(workTime.GetAttribute("dayId").Substring(0, 1));
                            switch (dayNumber)
                            {
                                case 2:
                                    {
                                        dayOfWeek = DayOfWeek.Monday;
                                        break;
                                    }
                                case 3:
                                    {
                                        dayOfWeek = DayOfWeek.Tuesday;
                                        break;
                                    }
                                case 4:
                                    {
                                        dayOfWeek = DayOfWeek.Wednesday;
                                        break;
                                    }
                                case 5:
                                    {
                                        dayOfWeek = DayOfWeek.Thursday;
                                        break;
                                    }
                                case 6:
                                    {
                                        dayOfWeek = DayOfWeek.Friday;
                                        break;
                                    }
                                case 7:
                                    {
                                        dayOfWeek = DayOfWeek.Saturday;
                                        break;
                                    }
                                case 1:
                                    {
                                        dayOfWeek = DayOfWeek.Sunday;
                                        break;
                                    }
                            }
                            whDef.DayType = dayOfWeek;
                            // A second character of L makes the segment weekly and S makes it
                            // monthly. Other second characters leave Repetition at its default,
                            // and a one-character dayId means no repetition.
                            if (workTime.GetAttribute("dayId").Length == 2)
                            {
                                if (workTime.GetAttribute("dayId").Substring(1, 1) == "L")
                                    whDef.Repetition = RepeatPeriod.Weekly;
                                if (workTime.GetAttribute("dayId").Substring(1, 1) == "S")
                                    whDef.Repetition = RepeatPeriod.Monthly;
                            }
                            else
                            {
                                whDef.Repetition = RepeatPeriod.None;
                            }
                        } else
                        {
                            // Without a dayId, the segment applies only to its start date, on that
                            // date's weekday.
                            whDef.DayType = whDef.StartDate.DayOfWeek;
                            whDef.Repetition = RepeatPeriod.Specific;
                        }
                        string Id = workTime.GetAttribute("workHoursDef").ToUpper();
                        // A missing or unknown definition gets a fixed default label and keeps the
                        // default colour. For a known definition, face0 to face9 map to the
                        // matching face and any other code maps to the value -1.
                        if (Id == "" || !workingDefsNames.ContainsKey(Id))
                        {
                            whDef.Label = "Ordinační doba";
                        }
                        else
                        {
                            whDef.Label = workingDefsNames[Id];
                            switch (workingDefsColors[Id])
                            {
                                case "face0":
                                    {
                                        whDef.Color = TimeSegmentFace.Face0;
                                        break;
                                    }
                                case "face1":
                                    {
                                        whDef.Color = TimeSegmentFace.Face1;
                                        break;
                                    }
                                case "face2":
                                    {
                                        whDef.Color = TimeSegmentFace.Face2;
                                        break;
                                    }
                                case "face3":
                                    {
                                        whDef.Color = TimeSegmentFace.Face3;
                                        break;
                                    }
                                case "face4":
                                    {
                                        whDef.Color = TimeSegmentFace.Face4;
                                        break;
                                    }
                                case "face5":
                                    {
                                        whDef.Color = TimeSegmentFace.Face5;
                                        break;
                                    }
                                case "face6":
                                    {
                                        whDef.Color = TimeSegmentFace.Face6;
                                        break;
                                    }
                                case "face7":
                                    {
                                        whDef.Color = TimeSegmentFace.Face7;
                                        break;
                                    }
                                case "face8":
                                    {
                                        whDef.Color = TimeSegmentFace.Face8;
                                        break;
                                    }
                                case "face9":
                                    {
                                        whDef.Color = TimeSegmentFace.Face9;
                                        break;
                                    }
                                default:
                                    {
                                        whDef.Color = (TimeSegmentFace)(-1);
                                        break;
                                    }
                            }
                        }
                        // Every imported segment is an available block with 15-minute units.
                        whDef.Type = TimeSegmentType.Available;
                        whDef.UnitTime = 15;
                        // Definitions A and S always get Face7, as for reservations.
                        if (workTime.GetAttribute("workHoursDef").ToUpper() == "A" || workTime.GetAttribute("workHoursDef").ToUpper() == "S")
                            whDef.Color = TimeSegmentFace.Face7;
                        Guid calendarId = Guid.Empty;
                        // A relationId with no calendar is logged and the segment is skipped. A
                        // non-numeric relationId throws FormatException, which this catch does not
                        // handle, so it falls to the outer catch.
                        try
                        {
                            calendarId = calUserDef[int.Parse(workTime.GetAttribute("relationId"))];
                        }
                        catch (KeyNotFoundException ex)
                        {
                            Trace.TraceError("KeyNotFound when traing to get timeSementDef relationID - missing users definition?/nKEY: " + int.Parse(workTime.GetAttribute("relationId")) + "\n"+ ex);
                            continue;
                        }
                        whDef.CalendarId = calendarId;

                        // An end past 23:59, such as 22:00 plus 180 minutes, is cut to 23:59 so
                        // the segment stays within one day.
                        if (whDef.EndTime > new TimeSpan(23, 59, 0))
                            whDef.EndTime = new TimeSpan(23, 59, 0);
                        whDefs.Add(whDef);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Exception when trying to parse workingHours\n" + e);
                }
            }
            // Older format with w_hours set: each calendar in the map gets seven unavailable
            // segments from 08:00 to 16:00, one per weekday, all starting at mondayDate.
            if (ais == "PCDRold" && w_hours)
            {
                Guid id;
                Array dayValues = Enum.GetValues(typeof(DayOfWeek));
                foreach (KeyValuePair<int, Guid> pair in calUserDef)
                {
                    id = pair.Value;
                    foreach (DayOfWeek dayValue in dayValues)
                    {
                        whDefs.Add(newFreeTimeSegment(dayValue, id, mondayDate));
                    }
                }
                
            }
            var whm = new EBookingServer.WHDataManagerServerImpl(inner, g2whmanager);
            // All segments for all calendars go in one call, together with the importing user's
            // ids.
            whm.SetWorkingHoursDefs(whDefs, new List<TimeSegmentDef>(), aisUserId, compName, clientId);
            // The manifest flag is set to false after every working-hours import, including one
            // with no segments.
            inner.SetValueInManifest("wh_migrated", "false");
        }

        /// <summary>
        /// Builds a template segment for the older format: unavailable from 08:00 to 16:00 on the
        /// given weekday, with no repetition, a fixed label and the given calendar.
        /// </summary>
        private TimeSegmentDef newFreeTimeSegment(DayOfWeek dow, Guid user, DateTime startDate)
        {
            TimeSegmentDef temp = new TimeSegmentDef();
            temp.Id = Guid.NewGuid();
            temp.StartDate = startDate;
            temp.BeginTime = new TimeSpan(8, 0, 0);
            temp.EndTime = new TimeSpan(16, 0, 0);
            temp.DayType = dow;
            temp.Label = "Volná pracovní doba";
            temp.Repetition = RepeatPeriod.None;
            temp.Type = TimeSegmentType.Blocked;
            temp.UnitTime = 15; // nemělo by být potřeba, ale u free musím vložit něco
            temp.CalendarId = user;
            return temp;
        }
        /// <summary>
        /// Reads the first eight characters as yyyyMMdd. Shorter text throws
        /// ArgumentOutOfRangeException, and an invalid date throws from the DateTime constructor.
        /// </summary>
        private DateTime parseDateTime(string date)
        {
            return new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(4, 2)), int.Parse(date.Substring(6, 2)));
        }
        /// <summary>
        /// Reads characters 8 to 11 as HHmm, with seconds always zero. Example: a value ending in
        /// 1045 gives 10:45.
        /// </summary>
        private TimeSpan parseTimeSpan(string date)
        {
            return new TimeSpan(int.Parse(date.Substring(8, 2)), int.Parse(date.Substring(10, 2)), 0);

        }
        /// <summary>
        /// Creates a calendar for each user with role V, L or Z that has none yet; users with other
        /// roles never get a new calendar here.
        /// </summary>
        private void updateCalendarList(List<cz.valvivex.com.EBooking.User> users, Guid dbid, string compName)
        {
            // Creates missing calendars in eb
            var formCalendarList = inner.GetCalendarsList(dbid);
            var userAisId = "";
            string[] allowedTypesTemp = { "V", "L", "Z"};
            Calendar eb_user_cal=null;
            foreach (cz.valvivex.com.EBooking.User user in users)
            {

                if (allowedTypesTemp.Contains(user.Role))
                {
                    eb_user_cal = null;
                    userAisId = user.AisId.ToString();
                    foreach (Calendar cal in formCalendarList)
                    {
                        // A calendar matches when the user id extracted from its OwnerAisId equals
                        // the user's AisId; when no id can be extracted, the fixed fallback number
                        // is compared instead.
                        if (
                            userAisId == DataToolbox.ExtractUIdFromComplexUId(cal.OwnerAisId).GetValueOrDefault(4242).ToString()
                        )
                        {
                            eb_user_cal = cal;
                            break;
                        }
                    }

                    if (eb_user_cal == null)
                    {
                        eb_user_cal = new Calendar();
                        eb_user_cal.Id = Guid.NewGuid();
                        eb_user_cal.Name = user.Name;
                        eb_user_cal.ShortName = user.ShortName;
                        eb_user_cal.Abbrev = user.Abbrev;
                        eb_user_cal.ResourceType = ResourceType.Calendar;
                        eb_user_cal.OwnerAisId = dbid.ToString() + "_" + user.AisId.ToString();
                        // Adding the new calendar to the local list lets a later user entry with
                        // the same AisId find it instead of creating a second one.
                        formCalendarList.Add(eb_user_cal);
                        // The calendar is stored first and then linked to the user's calendar
                        // list, using the AisId as text.
                        inner.SetCalendar(eb_user_cal, null, dbid, user.AisId, compName);
                        inner.AddCalendarToUserCalendars(user.AisId.ToString(), eb_user_cal.Id);
                    }


                }
            }
        }
    }
}
