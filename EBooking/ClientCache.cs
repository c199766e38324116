/*
 * The client-side cache the DataManager reads before asking the server and revokes after every change it
 * makes or the server reports: calendars, groups, users, activities, day notes, working hours (time segments)
 * and appointments per date segment, ClickDoc correlators, user avatars and the eServices client-assist
 * commands already executed. Entries live until they are revoked or the cache is disposed.
 */
namespace EBooking
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using cz.valvivex.com.EBooking;
    using EbookingContract;
    using Calendar = cz.valvivex.com.EBooking.Calendar;

    /// <summary>
    /// Reads return null when nothing is cached, and a Revoke call sets the entry back to that
    /// state.
    /// </summary>
    public class ClientCache : IDisposable
    {
        /// <summary>
        /// The switch defaults to "1" and gates the revoke traces.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ClientCache).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ClientCache).ToString(), "1");

        private readonly IDataManagerParent parent;
        /// <summary>
        /// This lock guards the six reference fields below. The concurrent dictionaries are used
        /// without it.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The value is null when nothing is cached. Otherwise it is keyed by calendar Id.
        /// </summary>
        private IDictionary<Guid, Calendar> calendars;
        private IDictionary<Guid, CalendarsGroup> calendarsGroups;
        private IDictionary<int, User> allUsers;
        private AuthorizedUser[] authUsers;
        private GlobalActivityDef[] globalActivities;
        private ClickDocCorrelators clickDocCorrelators;
        /// <summary>
        /// Keyed by user id, where a null id is stored under "".
        /// </summary>
        private readonly ConcurrentDictionary<string, UserActivityDef[]> userActivities = new ConcurrentDictionary<string, UserActivityDef[]>();
        /// <summary>
        /// Keyed by the date part only, so the time of day is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<DateTime, DayNote[]> dayNotes = new ConcurrentDictionary<DateTime, DayNote[]>();
        /// <summary>
        /// Keyed by TimeSegmentsForDateSegmentRef.GetTimeSegmentsKey, so two date segments that
        /// give the same key share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, TimeSegmentsForDateSegmentRef> timeSegments = new ConcurrentDictionary<string, TimeSegmentsForDateSegmentRef>();
        private readonly ConcurrentDictionary<string, DateSegmentRefAppointments> appointments = new ConcurrentDictionary<string, DateSegmentRefAppointments>();
        private readonly ConcurrentDictionary<string, AvatarDef> userAvatars = new ConcurrentDictionary<string, AvatarDef>();
        /// <summary>
        /// Only the presence of a key matters; the stored bool is never read.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> blacklistedClientAssistCommands = new ConcurrentDictionary<string, bool>();

        public ClientCache(IDataManagerParent parent)
        {
            this.parent = parent;
        }

        #region calendars, groups, users, activities
        public IDictionary<Guid, Calendar> GetCalendars()
        {
            // This returns the cached dictionary itself, not a copy. A later Set builds a new
            // dictionary, so it does not change one that was already returned.
            lock (syncRoot) { return calendars; }
        }

        public void SetCalendars(Calendar[] value)
        {
            // A null array clears the cache. ToDictionary throws on a duplicate Id, and in that
            // case the cache is left unchanged.
            lock (syncRoot) { calendars = value?.ToDictionary(c => c.Id); }
        }

        public void RevokeCalendars()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|RevokeCalendars|{DateTime.Now:o}");
            lock (syncRoot) { calendars = null; }
        }

        public IDictionary<Guid, CalendarsGroup> GetCalendarsGroups()
        {
            lock (syncRoot) { return calendarsGroups; }
        }

        public void SetCalendarsGroups(CalendarsGroup[] value)
        {
            lock (syncRoot) { calendarsGroups = value?.ToDictionary(g => g.Id); }
        }

        public void RevokeCalendarsGroups()
        {
            lock (syncRoot) { calendarsGroups = null; }
        }

        public IDictionary<int, User> GetAllUsers()
        {
            lock (syncRoot) { return allUsers; }
        }

        public void SetAllUsers(User[] value)
        {
            // Users are keyed by AisId, so a duplicate AisId throws. No revoke method exists for
            // users; only Set or Dispose replaces them.
            lock (syncRoot) { allUsers = value?.ToDictionary(u => u.AisId); }
        }

        public AuthorizedUser[] GetAuthUsers()
        {
            lock (syncRoot) { return authUsers; }
        }

        public void SetAuthUsers(AuthorizedUser[] value)
        {
            lock (syncRoot) { authUsers = value; }
        }

        public void RevokeAuthUsers()
        {
            lock (syncRoot) { authUsers = null; }
        }

        public GlobalActivityDef[] GetGlobalActivities()
        {
            lock (syncRoot) { return globalActivities; }
        }

        public void SetGlobalActivities(GlobalActivityDef[] value)
        {
            lock (syncRoot) { globalActivities = value; }
        }

        public void RevokeGlobalActivities()
        {
            // The user activities are cleared after the lock is released, because the concurrent
            // dictionary needs no lock.
            lock (syncRoot) { globalActivities = null; }
            // the user activities hang on the global ones
            userActivities.Clear();
        }

        public UserActivityDef[] GetUserActivities(string userid)
        {
            // A missing entry gives null, which means not cached; an empty array means cached with
            // no activities.
            return userActivities.TryGetValue(userid ?? "", out UserActivityDef[] value) ? value : null;
        }

        public void SetUserActivities(string userid, UserActivityDef[] value)
        {
            // A null value removes the entry instead of storing null.
            if (value == null) userActivities.TryRemove(userid ?? "", out _);
            else userActivities[userid ?? ""] = value;
        }

        public ClickDocCorrelators GetClickDocCorrelators()
        {
            lock (syncRoot) { return clickDocCorrelators; }
        }

        public void SetClickDocCorrelators(ClickDocCorrelators value)
        {
            lock (syncRoot) { clickDocCorrelators = value; }
        }

        public AvatarDef GetUserAvatarDef(string userid)
        {
            return userAvatars.TryGetValue(userid ?? "", out AvatarDef value) ? value : null;
        }

        public void SetUserAvatarDef(AvatarDef value)
        {
            // An avatar with no UserID, or a null avatar, is ignored.
            if (value?.UserID != null) userAvatars[value.UserID] = value;
        }

        public void RevokeUserAvatar(string userid)
        {
            userAvatars.TryRemove(userid ?? "", out _);
        }
        #endregion

        #region day notes
        /// <summary>
        /// Notes of all the days, or null when any of the days is not cached.
        /// </summary>
        public DayNote[] GetDaysNotes(DateTime[] days)
        {
            var result = new List<DayNote>();
            foreach (var day in days)
            {
                // If any day is missing, the whole result is null. For example, asking for the 1st
                // and the 2nd when only the 1st is cached gives null, so the caller has to reload
                // all the days.
                if (!dayNotes.TryGetValue(day.Date, out DayNote[] notes))
                {
                    return null;
                }
                result.AddRange(notes);
            }
            return result.ToArray();
        }

        public void SetDayNotes(DateTime[] days, DayNote[] notes)
        {
            // Null notes are dropped, and the rest are grouped by their date without the time.
            var byDay = (notes ?? new DayNote[0]).Where(n => n != null).ToLookup(n => n.Date.Date);
            foreach (var day in days)
            {
                // Every requested day gets an entry, empty if it has no notes, so a day known to
                // have no notes is told apart from a day that is not cached.
                dayNotes[day.Date] = byDay[day.Date].ToArray();
            }
        }

        public void RevokeDayNote(DateTime day)
        {
            dayNotes.TryRemove(day.Date, out _);
        }
        #endregion

        #region working hours (time segments)
        public TimeSegmentsForDateSegmentRef GetTimeSegmentsForDateSegmentRef(DateSegmentRef dsr)
        {
            return timeSegments.TryGetValue(TimeSegmentsForDateSegmentRef.GetTimeSegmentsKey(dsr), out TimeSegmentsForDateSegmentRef value) ? value : null;
        }

        public void SetTimeSegmentsForDateSegmentRef(DateSegmentRef dsr, TimeSegmentsForDateSegmentRef value)
        {
            timeSegments[TimeSegmentsForDateSegmentRef.GetTimeSegmentsKey(dsr)] = value;
        }

        /// <summary>
        /// Caches, for the date segment, those of the loaded time segments that belong to it (its calendar and day).
        /// </summary>
        public void AddTimeSegments(DateSegmentRef dsr, TimeSegment[] loaded)
        {
            // For example, with a segment for calendar A on the 3rd, loaded segments for calendar
            // A on the 3rd are kept, while those for calendar B, or for calendar A on the 4th, are
            // dropped.
            var own = (loaded ?? new TimeSegment[0]).Where(ts => ts != null && ts.CalendarId == dsr.CalendarId && ts.Date.Date == dsr.Date.Date).ToArray();
            SetTimeSegmentsForDateSegmentRef(dsr, new TimeSegmentsForDateSegmentRef(own));
        }

        public void RevokeAllTimeSegments()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|RevokeAllTimeSegments|{DateTime.Now:o}|{timeSegments.Count}");
            timeSegments.Clear();
        }
        #endregion

        #region appointments per date segment
        public DateSegmentRefAppointments GetDateSegmentRefAppointments(DateSegmentRef dsr)
        {
            return appointments.TryGetValue(DateSegmentRefAppointments.GetAppointmentsKey(dsr), out DateSegmentRefAppointments value) ? value : null;
        }

        public void SetDateSegmentRefAppointments(DateSegmentRefAppointments value)
        {
            // A value without a key or a date segment is ignored, because it cannot be keyed.
            if (value?.Key?.DateSegment != null)
            {
                appointments[DateSegmentRefAppointments.GetAppointmentsKey(value.Key.DateSegment)] = value;
            }
        }

        /// <summary>
        /// Caches appointments loaded without a server hash; the server sends them again on the next hashed request.
        /// </summary>
        public void AddAppointments(DateSegmentRef dsr, Appointment[] loaded)
        {
            // A null load is stored as an empty array, so the segment counts as cached with no
            // appointments.
            SetDateSegmentRefAppointments(new DateSegmentRefAppointments
            {
                Key = new DateSegmentRefAppointmentsKey { DateSegment = dsr },
                Appointments = loaded ?? new Appointment[0]
            });
        }

        public void RevokeAppointmentsForDateSegmentRef(DateSegmentRef dsr)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|RevokeAppointmentsForDateSegmentRef|{DateTime.Now:o}|{dsr}");
            // This also removes appointments set through SetDateSegmentRefAppointments, because
            // both use the same key.
            appointments.TryRemove(DateSegmentRefAppointments.GetAppointmentsKey(dsr), out _);
        }
        #endregion

        #region eServices client assist commands
        public void BlacklistClientAssistCommand(string blacklistValue)
        {
            // A null value is neither blacklisted nor reported as blacklisted.
            if (blacklistValue != null) blacklistedClientAssistCommands[blacklistValue] = true;
        }

        public bool IsClientAssistCommandBlacklisted(string blacklistValue)
        {
            return blacklistValue != null && blacklistedClientAssistCommands.ContainsKey(blacklistValue);
        }
        #endregion

        public void Dispose()
        {
            // After Dispose, every getter reports nothing cached, but the instance can still be
            // filled again with the Set methods.
            lock (syncRoot)
            {
                calendars = null;
                calendarsGroups = null;
                allUsers = null;
                authUsers = null;
                globalActivities = null;
                clickDocCorrelators = null;
            }
            userActivities.Clear();
            dayNotes.Clear();
            timeSegments.Clear();
            appointments.Clear();
            userAvatars.Clear();
            blacklistedClientAssistCommands.Clear();
        }

        /// <summary>
        /// The string gives the parent's AIS database id and the number of appointment and time
        /// segment entries, and the parent may be null.
        /// </summary>
        public override string ToString() => $"ClientCache:{parent?.AisDbId}|{appointments.Count}|{timeSegments.Count}";
    }
}
