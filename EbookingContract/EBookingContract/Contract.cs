/*
 * Defines the booking service's data contracts and the PermissionManager, which decides whether
 * the logged-in user may perform a calendar or appointment action. IsUserInRole looks up the
 * authorized user by the login's auth id. It then dispatches on the requested PermissionRole to
 * private checks that build on one another: read-only status first, then read access to the
 * calendar, then edit or working-hours rights. Owning the calendar bypasses the per-calendar
 * permission lists. Appointment checks also fetch the working hours and appointments of the
 * appointment's calendar and date from the server interfaces, and test them for overlaps,
 * working-hours coverage, blocked segments and past dates. Each check returns a PermissionResponse
 * carrying a Successful flag and a Czech ErrorMessage, and most chains stop at the first failure.
 * ServiceScript turns an XML script descriptor into a name, a scalar flag and a parameter list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using CalendarCntl.Contract;
using valvivex.lib.evrovio;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;
using EBooking;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace EbookingContract
{
    /// <summary>
    /// Serializable wrapper that carries several EventData items in one service call under the
    /// shared contract namespace.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class SetEventRequests
    {
        [DataMember] public EventData[] Requests;
    }

    #region *** Permissons ***

    /// <summary>
    ///     Centralni bod pro kontroly ACL
    /// </summary>
    public class PermissionManager : IPermissionManager
    {
        /// <summary>
        /// User-facing Czech messages placed in PermissionResponse.ErrorMessage when a check fails;
        /// callers receive them as is.
        /// </summary>
        private const string ERRORMESSAGE_ACTIVITYCATEGORIES = "Nemáte oprávnění definovat aktivity a kategorie.";
        private const string ERRORMESSAGE_CALENDARNOTFOUND = "Kalendář nenalezen.";
        private const string ERRORMESSAGE_DEFINECALENDARS = "Nemáte oprávnění definovat a editovat kalendáře.";
        private const string ERRORMESSAGE_EDITSOURCECALENDAR = "Nemáte oprávnění pro manipulaci s objednávkami v tomto kalendáři.";
        private const string ERRORMESSAGE_FORBIDTOORDER = "Nemáte oprávnění zakládat, editovat a rušit objednávky.";
        private const string ERRORMESSAGE_HISTORICALAPPOINTMENT = "Nemáte oprávnění založit historickou objednávku do kalendáře.";
        private const string ERRORMESSAGE_MULTIPLEINTIMESLOT = "Nemáte oprávnění objednávat na dobu, která je již obsazená.";
        private const string ERRORMESSAGE_ORDEROUTOFWORKINGHOURS = "Nemáte oprávnění zakládat objednávky mimo pracovní dobu.";
        private const string ERRORMESSAGE_ORDERTOBLOCKEDWORKINGHOURS = "Nelze objednávat do pracovní doby blokované vlastním uživatelem.";
        private const string ERRORMESSAGE_ORDERTOBLOCKEDWORKINGHOURSWITHEVENT = "Nelze objednávat do pracovní doby blokované událostí.";
        private const string ERRORMESSAGE_READONLY = "Uživatel má pouze právo číst.";
        private const string ERRORMESSAGE_SOURCECALENDAR = "Nemáte přístup ke zdrojovému kalendáři.";
        private const string ERRORMESSAGE_USERNOTFOUND = "Uživatel nebyl nalezen.";
        private const string ERRORMESSAGE_USERPERMISSIONSNOTFOUND = "Nebyly nalezeny práva uživatele.";
        private const string ERRORMESSAGE_WORKINGHOURS = "Nemáte oprávnění definovat pracovní dobu.";
        private const string ERRORMESSAGE_WORKINGHOURSCALENDAR = "Nemáte oprávnění definovat pracovní dobu kalendáře.";

        private const string ERRORMESSAGE_CLICKDOCWEBCAL = "Nemáte oprávnění k přihlašování do webového kalendáře (ClickDoc).";
        private const string ERRORMESSAGE_CLICKDOCAPPAPPROVAL = "Nemáte oprávnění ke schvalování objednávek z webového kalendáře (ClickDoc).";

        /// <summary>
        /// Immutable snapshot of only the fields the overlap test needs, so a collision can be
        /// checked without building a full Appointment.
        /// </summary>
        public class AppointmentIntersection : IAppointmentIntersection
        {
            private readonly bool isFreeApp;
            private readonly TimeSpan mBeginTime;
            private readonly Guid mCalendarId;
            private readonly DateTime mDate;
            private readonly TimeSpan mEndTime;
            private readonly Guid mId;
            public AppointmentIntersection(Guid id, Guid calendarId, DateTime date, TimeSpan beginTime, TimeSpan endTime, bool isFreeApp)
            {
                mId = id;
                mCalendarId = calendarId;
                mDate = date;
                mBeginTime = beginTime;
                mEndTime = endTime;
                this.isFreeApp = isFreeApp;
            }

            public TimeSpan BeginTime
            {
                get { return mBeginTime; }
            }

            public Guid CalendarId
            {
                get { return mCalendarId; }
            }

            public DateTime Date
            {
                get { return mDate; }
            }

            public TimeSpan EndTime
            {
                get { return mEndTime; }
            }

            public Guid Id
            {
                get { return mId; }
            }

            public bool IsFreeApp
            {
                get { return isFreeApp; }
            }
        }

        /// <summary>
        /// Minimal view consumed by IntersectionExistMinimal: the identity, calendar, day and time
        /// range of an appointment, plus its free-slot flag.
        /// </summary>
        public interface IAppointmentIntersection
        {
            TimeSpan BeginTime { get; }
            Guid CalendarId { get; }
            DateTime Date { get; }
            TimeSpan EndTime { get; }
            Guid Id { get; }
            bool IsFreeApp { get; }
        }

        /// <summary>
        /// Copies the Appointment's id, calendar, date, times and FreeAppointment flag into an
        /// AppointmentIntersection and delegates the test.
        /// </summary>
        public static bool IntersectionExist(IIntersectionExistServerImpl server, ILoginInfo loginInfo, Appointment app)
        {
            return IntersectionExistMinimal(server, loginInfo, new AppointmentIntersection(app.Id, app.CalendarId, app.Date, app.BeginTime, app.EndTime, app.FreeAppointment));
        }

        /// <summary>
        /// Reports whether any non-free appointment on the same calendar and day overlaps the given
        /// time range. The appointment's own Id is skipped, and the tested appointment's own
        /// IsFreeApp flag is not consulted here.
        /// </summary>
        public static bool IntersectionExistMinimal(IIntersectionExistServerImpl server, ILoginInfo loginInfo, IAppointmentIntersection app)
        {
            var dsr = new DateSegmentRef(app.CalendarId, app.Date);
            // Loads every appointment of that calendar and date for the current AIS user and drops
            // free appointments, so free slots never count as collisions.
            var apps = server.GetAppointments(new[] { dsr }, loginInfo.AisUserId, null).Where(x => !x.FreeAppointment).ToArray();
            var retval = false;
            foreach (var a in apps)
            {
                // Nepocitat se sebou (nesla by zakladat objednavka - tj panel jen bude muset uvest za focus termin)
                // Neni konec slotu v zacatku vytvareneho (aby nehlasilo kolizi pri editaci slotu)
                // ostatní so začiatkom slotu pred koncom objednavky a koncom slotu za zacatkem objednavky
                if (a.Id != app.Id)
                {
                    // Overlap test split by which one starts first. If a starts later, it collides
                    // only when it starts before app ends. Otherwise it collides only when it ends
                    // after app begins. For app 9:00–9:30: a 9:15–9:45 collides; a 8:30–9:00 and a
                    // 9:30–10:00 do not, because touching ends are allowed.
                    if (a.BeginTime > app.BeginTime)
                    {
                        if (a.BeginTime < app.EndTime) retval = true; //app is on a;
                    }
                    else if (a.EndTime > app.BeginTime)
                        retval = true;

                    // One collision is enough, so the loop stops as soon as retval becomes true.
                    if (retval)
                        break;
                }
            }
            return retval;
        }

        /// <summary>
        ///     Metoda zjistuje, zda aktualne prihlaseny uzivatel ma danou roli
        /// </summary>
        /// <returns>Objekt PermissionResponse</returns>
        public PermissionResponse IsUserInRole(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                               ILoginInfo loginInfo, PermissionRole role, Appointment origApp, Appointment newApp, Guid calendarID)
        {
            // Every role check needs the AuthorizedUser record whose AuthUserId matches the
            // login's AisAuthUserId.
            var authenticatedUser = GetCurrentUser(server, loginInfo);
            var rr = new PermissionResponse { Successful = false };
            if (authenticatedUser == null)
            {
                // No matching user is only accepted when the login's AisType is PCDOKTOR
                // (case-insensitive) and its auth user id is "0"; that combination passes every
                // role. The explicit cast requires loginInfo to implement IEvrovioInvokerCore2.
                if (((IEvrovioInvokerCore2)loginInfo).AisType.ToUpper() == "PCDOKTOR" && (loginInfo.AisAuthUserId == "0"))
                    rr.Successful = true;
                else
                    rr.ErrorMessage = ERRORMESSAGE_USERNOTFOUND;
                return rr;
            }

            // Every role check reads user.Permissions, so a missing permission set fails before
            // dispatch.
            if (authenticatedUser.Permissions == null)
            {
                rr.ErrorMessage = ERRORMESSAGE_USERPERMISSIONSNOTFOUND;
                return rr;
            }

            // Several roles share a check, e.g. VALIDATE_CHANGES_RUN uses the calendar-contributor
            // rules. A role with no case here leaves rr unsuccessful with no ErrorMessage.
            switch (role)
            {
                case PermissionRole.ActivityAndCategoriesContributor:
                case PermissionRole.VALIDATE_CHANGES_PERFORM:
                    rr = IsRoleActivityAndCategoriesContributor(authenticatedUser);
                    break;

                case PermissionRole.AppointmentContributor:
                    rr = IsRoleAppointmentContributor(serverImpl, server, loginInfo, authenticatedUser, origApp, newApp);
                    break;

                case PermissionRole.Contributor:
                    rr = IsRoleContributor(authenticatedUser);
                    break;

                case PermissionRole.CalendarContributor:
                case PermissionRole.VALIDATE_CHANGES_RUN:
                    rr = IsRoleCalendarContributor(serverImpl, server, loginInfo, authenticatedUser, calendarID);
                    break;

                case PermissionRole.CalendarReader:
                    rr = IsRoleCalendarReader(serverImpl, server, loginInfo, authenticatedUser, calendarID);
                    break;

                case PermissionRole.WorkingHoursCalendarContributor:
                    rr = IsRoleWorkingHoursCalendarContributor(serverImpl, server, loginInfo, authenticatedUser, calendarID);
                    break;

                case PermissionRole.DefineCalendarContributor:
                    rr = IsRoleDefineCalendarContributor(serverImpl, server, loginInfo, authenticatedUser, calendarID);
                    break;

                case PermissionRole.ClickDocWebCalContributor:
                    rr = IsRoleClickDocWebCalContributor(authenticatedUser);
                    break;

                case PermissionRole.ClickDocAppApprovalContributor:
                    rr = IsRoleClickDocAppApprovalContributor(authenticatedUser);
                    break;
            }
            return rr;
        }

        /// <summary>
        /// Builds the set of calendars the user may read through explicit lists: the read list,
        /// plus the edit list when editing others' calendars is allowed, plus the working-hours
        /// list when defining their hours is allowed. Union removes duplicate ids.
        /// </summary>
        private List<Guid> GetAllExplicitlySelectedCalendarsWithPermissionRead(UserPermissions up)
        {
            IEnumerable<Guid> result = up.AllowedReadCalendars;
            if (up.AllowEditSomeoneElsesCalendars)
                result = result.Union(up.AllowedEditCalendars);
            if (up.AllowDefWHSomeoneElsesCalendars)
                result = result.Union(up.AllowedDefWHCalendars);
            return result.ToList();
        }

        /// <summary>
        ///     Vrací aktuálně přihlášeného lékaře (ne obsluhu)
        /// </summary>
        private User GetCurrentLoggedDoctor(IPermissionManagerDataManagerServer serverImpl, ILoginInfo loginInfo)
        {
            // Finds the AIS user (doctor) record for the login by querying with the AIS user id
            // and computer name, then keeping the first entry whose AisId equals that id, or null.
            return serverImpl.GetUsersInternal(loginInfo.AisUserId, loginInfo.CompName).Where(u => u.AisId == loginInfo.AisUserId).FirstOrDefault();
        }

        /// <summary>
        ///     Vrací aktuálně přihlášeného uživatele
        /// </summary>
        private AuthorizedUser GetCurrentUser(IPermissionManagerDataManagerServer server, ILoginInfo loginInfo)
        {
            return server.GetAuthUsersInternal().Where(u => u.AuthUserId == loginInfo.AisAuthUserId).FirstOrDefault();
        }
        #region *** buesinessi metody pro roly ***

        /// <summary>
        ///     Metoda zjistuje, zda je aktuálně přihlášený uživatel oprávněný založit historickou událost
        /// </summary>
        /// <returns>Objekt PermissionResponse</returns>
        private PermissionResponse IsAllowedCreateHistoricalAppointment(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                                                        ILoginInfo logininfo, AuthorizedUser user, Appointment origApp, Appointment newApp)
        {
            var response = new PermissionResponse { Successful = true };
            var qAppointment = newApp;
            if (qAppointment == null) qAppointment = origApp;
            // Compares dates only, so any appointment dated today passes, even at an hour already
            // gone. The newer version of the appointment is tested when both are given; at least
            // one must be non-null.
            if (qAppointment.Date < DateTime.Today && user.Permissions.ForbidCreateHistoricalAppointment)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_HISTORICALAPPOINTMENT;
            }
            return response;
        }

        /// <summary>
        ///     Metoda zjistuje, zda je aktuálně přihlášený uživatel oprávněný zakládat opakovaně událost v dané čase
        /// </summary>
        /// <returns>Objekt PermissionResponse</returns>
        private PermissionResponse IsAllowedMultipleAppointmentsTimeSlot(IPermissionManagerDataManagerServerImpl server, ILoginInfo loginInfo, AuthorizedUser user,
                                                                       Appointment origApp, Appointment newApp)
        {
            var response = new PermissionResponse { Successful = true };
            // Overlaps are only policed for users with ForbidMultipleAppointmentsTimeSlot;
            // everyone else may double-book.
            if (!user.Permissions.ForbidMultipleAppointmentsTimeSlot)
                return response;

            var qAppointment = newApp;
            if (qAppointment == null) qAppointment = origApp;
            // A free appointment itself is never rejected, even when it overlaps a booked one.
            if (IntersectionExist(server, loginInfo, qAppointment) && !qAppointment.FreeAppointment)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_MULTIPLEINTIMESLOT;
            }
            return response;
        }

        /// <summary>
        ///     Metoda zjistuje, zda je aktuálně přihlášený uživatel oprávněný zakládat objednávku mimo pracovní dobu
        /// </summary>
        /// <returns>Objekt PermissionResponse</returns>
        private PermissionResponse IsAllowedOrderOutOfWorkingHours(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                                                        ILoginInfo logininfo, AuthorizedUser user, Appointment origApp,
                                                                        Appointment newApp)
        {
            var response = new PermissionResponse { Successful = true };
            var same = false;
            // An edit that keeps the calendar, date, begin, end and duration is not rechecked.
            // This lets an appointment already lying outside working hours be edited in other
            // respects.
            if (origApp != null && newApp != null && origApp.CalendarId == newApp.CalendarId && origApp.BeginTime == newApp.BeginTime && origApp.Date == newApp.Date && origApp.EndTime == newApp.EndTime && origApp.Duration == newApp.Duration)
                same = true;

            var testedApp = newApp;
            if (testedApp == null)
                testedApp = origApp;
            if (!same)
            {
                IsAllowedOrderOutOfWorkingHoursCore(serverImpl, server, logininfo, user, response, testedApp);
            }
            return response;
        }

        /// <summary>
        /// Writes its verdict into the given response instead of returning one; the response is
        /// left untouched when the appointment fits or the relevant Forbid flag is off.
        /// </summary>
        private void IsAllowedOrderOutOfWorkingHoursCore(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
            ILoginInfo logininfo, AuthorizedUser user, PermissionResponse permissionResponse, Appointment app)
        {
            var dsr = new DateSegmentRef(app.CalendarId, app.Date);

            var timeSegments = server.GetWorkingHours(new[] { dsr });
            var inside = false;
            foreach (var seg in timeSegments)
            {
                // The appointment must fit entirely inside one segment. With segments 8:00–10:00
                // and 10:00–12:00, an appointment 9:30–10:30 counts as outside. The segment type
                // is not consulted, so blocked segments count as working hours here.
                if (seg.BeginTime <= app.BeginTime && seg.EndTime >= app.EndTime)
                {
                    inside = true;
                    break;
                }
            }
            if (!inside)
            {
                // Which flag applies depends on ownership: ForbidOrderOutOfWorkingHoursMyCalendar
                // for the user's own calendar, the SomeoneElsesCalendar flag otherwise.
                if (IsCalendarOwnedByUser(serverImpl, server, logininfo, app.CalendarId))
                {
                    if (user.Permissions.ForbidOrderOutOfWorkingHoursMyCalendar)
                    {
                        permissionResponse.Successful = false;
                        permissionResponse.ErrorMessage = ERRORMESSAGE_ORDEROUTOFWORKINGHOURS;
                    }
                }
                else if (user.Permissions.ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar)
                {
                    permissionResponse.Successful = false;
                    permissionResponse.ErrorMessage = ERRORMESSAGE_ORDEROUTOFWORKINGHOURS;
                }
            }
        }

        /// <summary>
        ///     Metoda zjistuje, zda je aktuálně přihlášený uživatel oprávněný zakládat objednávku do volného bloku
        /// </summary>
        /// <returns>Objekt PermissionResponse</returns>
        private PermissionResponse IsAppointmentInBlockedAndForeignSlot(IPermissionManagerDataManagerServer server, ILoginInfo loginInfo, 
            Appointment origApp, Appointment newApp)
        {
            var response = new PermissionResponse { Successful = true };
            var app = newApp;
            if (app == null)
                app = origApp;

            var dsr = new DateSegmentRef(app.CalendarId, app.Date);

            var timeSegments = server.GetWorkingHours(new[] { dsr });
            foreach (var seg in timeSegments)
            {
                if (seg.BeginTime <= app.BeginTime && seg.EndTime >= app.EndTime)
                {
                    const TimeSegmentType blockedSegType = TimeSegmentType.Blocked;
                    if (seg.Type != blockedSegType)
                        break;

                    // Segment owner ids are strings, so the AIS user id is converted with ToString
                    // for the comparison.
                    if (seg.UserID != loginInfo.AisUserId.ToString())
                    {
                        response.Successful = false;
                        response.ErrorMessage = ERRORMESSAGE_ORDERTOBLOCKEDWORKINGHOURS;
                        break;
                    }
                    else
                    {
                        var qq = seg.Activities.Where(a => a.IsNoPatEvent).Count();
                        if (qq > 0)
                        {
                            response.Successful = false;
                            response.ErrorMessage = ERRORMESSAGE_ORDERTOBLOCKEDWORKINGHOURSWITHEVENT;
                        }
                        break;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Metoda zjistuje, zda je aktuálně přihlášený uživatel oprávněný zakládat objednávku v zablokovaném slotu
        /// </summary>
        /// <returns>Objekt PermissionResponse</returns>
        [Obsolete("Nove pouzit fct. 'IsAppointmentInBlockedAndForeignSlot'", false)]
        private PermissionResponse IsAppointmentInBlockedSlot(IPermissionManagerDataManagerServer server, Appointment origApp, Appointment newApp)
        {
            var response = new PermissionResponse { Successful = true };
            var app = newApp;
            if (app == null)
                app = origApp;

            var dsr = new DateSegmentRef(app.CalendarId, app.Date);

            var timeSegments = server.GetWorkingHours(new[] { dsr });
            foreach (var seg in timeSegments)
            {
                if (seg.BeginTime <= app.BeginTime && seg.EndTime >= app.EndTime)
                {
                    const TimeSegmentType blockedSegType = TimeSegmentType.Blocked;
                    if (seg.Type != blockedSegType)
                        break;

                    response.Successful = false;
                    response.ErrorMessage = ERRORMESSAGE_ORDERTOBLOCKEDWORKINGHOURS;
                    break;
                }
            }
            return response;
        }

        /// <summary>
        ///     Metoda zjistuje, zda je aktuálně přihlášený uživatel vlastníkem kalendáře
        /// </summary>
        /// <returns>Vlastníka kalendáře</returns>
        private bool IsCalendarOwnedByUser(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,  ILoginInfo loginInfo, Guid calendarID)
        {
            var ret = false;
            var calendar = serverImpl.GetCalendars().FirstOrDefault(cal => cal.Id == calendarID);
            if (calendar != null && server != null && calendar.OwnerAisId.Split('_').Length == 2)
            {
                var o = EBooking.DataToolbox.ExtractUIdFromComplexUId(calendar.OwnerAisId);
                ret = o == loginInfo.AisUserId;

                //Ostani doktorum povolit nastaveni kalendaru, kde owner-user primarni zaznam nema vyplnene ICP.
                // V takovem pripade je prihlaseny doktor owner kalendare pokud je jeho ICP = ICP owner-usera
                var fromEbookIsOwner = false;
                var remoteCurUser = GetCurrentLoggedDoctor(server, loginInfo);
                if (remoteCurUser != null)
                    if (remoteCurUser.Role.ToUpper() == "S")
                    {
                        fromEbookIsOwner = string.IsNullOrEmpty(remoteCurUser.ICP) || remoteCurUser.ICP == o.ToString();
                    }
                ret = ret || fromEbookIsOwner;
            }
            return ret;
        }

        /// <summary>
        /// Vyhodnoti zda upravena/rusena appointment je v danem kalendari v tento den v rezimu HoliDay
        /// </summary>
        bool IsHoliday(Appointment origApp, Appointment newApp)
        {
            if (newApp != null)
            {
                var dsr = new DateSegmentRef(newApp.CalendarId, newApp.Date);
                return HolidayHelper.IsWholeDayHoliday(new List<IAppointment> { newApp }, dsr);
            }

            if (origApp != null)
            {
                var dsr = new DateSegmentRef(origApp.CalendarId, origApp.Date);
                return HolidayHelper.IsWholeDayHoliday(new List<IAppointment> { origApp }, dsr);
            }

            return false;
        }

        #endregion

        #region *** buesinessi metody pro opravneni ***

        /// <summary>
        ///     Provede kontrolu role - Possibility to Define Categories of Activities
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleActivityAndCategoriesContributor(AuthorizedUser user)
        {
            var response = IsRoleContributor(user);
            if (!response.Successful)
                return response;
            if (user.Permissions.ForbidDefineActivityCategories)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_ACTIVITYCATEGORIES;
            }
            return response;
        }

        /// <summary>
        ///     Provede kontrolu role - Possibility to Create/Modify Appointment
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <param name="origApp">Objekt Appointment, který se má modifikovat</param>
        /// <param name="newApp">Objekt kontejneru, který se má přidat nebo odebrat ze seznamu k modifikaci</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleAppointmentContributor(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                                                ILoginInfo loginInfo, AuthorizedUser user, Appointment origApp, Appointment newApp)
        {
            var response = new PermissionResponse { Successful = true };

            if (origApp != null)
            {
                response = IsRoleCalendarContributor(serverImpl, server, loginInfo, user, origApp.CalendarId);
                if (!response.Successful)
                    return response;
            }

            if (newApp != null)
            {
                response = IsRoleCalendarContributor(serverImpl, server, loginInfo, user, newApp.CalendarId);
                if (!response.Successful)
                    return response;
            }

            if (IsHoliday(origApp, newApp))
            {
                return response;
            }

            {
                // Remaining order: overlaps, then working hours, then blocked segments, then past
                // dates. The message shown therefore belongs to the earliest rule broken.
                response = IsAllowedMultipleAppointmentsTimeSlot(serverImpl, loginInfo, user, origApp, newApp);
                if (!response.Successful)
                    return response;

                response = IsAllowedOrderOutOfWorkingHours(serverImpl, server, loginInfo, user, origApp, newApp);
                if (!response.Successful)
                    return response;

                response = IsAppointmentInBlockedAndForeignSlot(server, loginInfo, origApp, newApp);
                if (!response.Successful)
                    return response;

                response = IsAllowedCreateHistoricalAppointment(serverImpl, server, loginInfo, user, origApp, newApp);
                if (!response.Successful)
                    return response;
            }


            return response;
        }

        /// <summary>
        ///     Provede kontrolu role - Possibility to Insert or Modify Calendar Events
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <param name="calendarId">Id kalendáře, do kterého se provádějí změny</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleCalendarContributor(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                                             ILoginInfo loginInfo, AuthorizedUser user, Guid calendarId)
        {
            var response = IsRoleContributor(user);
            if (!response.Successful)
                return response;
            response = IsRoleCalendarReader(serverImpl, server, loginInfo, user, calendarId);
            if (!response.Successful)
                return response;
            if (user.Permissions.ForbidToOrder)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_FORBIDTOORDER;
                return response;
            }

            // Ownership is tested after ForbidToOrder, so even an owner with ForbidToOrder cannot
            // book into their own calendar.
            if (IsCalendarOwnedByUser(serverImpl, server, loginInfo, calendarId))
                return response;

            if (!user.Permissions.AllowEditAllCalendars &&
                 !user.Permissions.AllowedEditCalendars.Contains(calendarId))
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_EDITSOURCECALENDAR;
            }

            return response;
        }

        /// <summary>
        ///     Provede kontrolu role - Ability to Read Other Doctors Calendars
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <param name="calendarId">Id kalendáře, do kterého se provádějí změny</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleCalendarReader(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                                        ILoginInfo loginInfo, AuthorizedUser user, Guid calendarId)
        {
            var response = new PermissionResponse { Successful = true };

            if (IsCalendarOwnedByUser(serverImpl, server, loginInfo, calendarId))
                return response;

            var up = user.Permissions;
            if (!(up.AllowReadSomeoneElsesCalendars && !up.AllowEditAllCalendars && !up.AllowDefWHAllCalendars))
                return response;
            if (!GetAllExplicitlySelectedCalendarsWithPermissionRead(user.Permissions).Contains(calendarId))
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_SOURCECALENDAR;
            }
            return response;
        }

        /// <summary>
        ///     Provede kontrolu role - A User Who is Not Read Only
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleContributor(AuthorizedUser user)
        {
            var rr = new PermissionResponse();

            rr.Successful = !user.Permissions.ReadOnlyMode;

            if (!rr.Successful)
                rr.ErrorMessage = ERRORMESSAGE_READONLY;

            return rr;
        }

        /// <summary>
        ///     Provede kontrolu role - Define Calendars
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <param name="calendarId">Id kalendáře, do kterého se provádějí změny</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleDefineCalendarContributor(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                                                   ILoginInfo loginInfo, AuthorizedUser user, Guid calendarId)
        {
            var response = IsRoleContributor(user);
            if (!response.Successful)
                return response;

            if (calendarId != Guid.Empty)
            {
                var qCalendar = serverImpl.GetCalendars().FirstOrDefault(cal => cal.Id == calendarId);
                if (qCalendar != null)
                {
                    response = IsRoleCalendarReader(serverImpl, server, loginInfo, user, calendarId);
                    if (!response.Successful)
                        return response;
                }
                else
                {
                    response.Successful = false;
                    response.ErrorMessage = ERRORMESSAGE_CALENDARNOTFOUND;
                }
            }

            if (user.Permissions.ForbidDefineCalendars)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_DEFINECALENDARS;
            }

            return response;
        }

        /// <summary>
        ///     Provede kontrolu role - Possibility to Define Working Hours of Calendars
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <param name="calendarId">Id kalendáře, do kterého se provádějí změny</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleWorkingHoursCalendarContributor(IPermissionManagerDataManagerServerImpl serverImpl, IPermissionManagerDataManagerServer server,
                                                                         ILoginInfo loginInfo, AuthorizedUser user, Guid calendarId)
        {
            var response = IsRoleContributor(user);
            if (!response.Successful)
                return response;
            response = IsRoleCalendarReader(serverImpl, server, loginInfo, user, calendarId);
            if (!response.Successful)
                return response;

            if (user.Permissions.ForbidDefineWorkingHours)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_WORKINGHOURS;
            }
            else
            {
                if (IsCalendarOwnedByUser(serverImpl, server, loginInfo, calendarId))
                    return response;

                if (!user.Permissions.AllowDefWHAllCalendars &&
                    !user.Permissions.AllowedDefWHCalendars.Contains(calendarId))
                {
                    response.Successful = false;
                    response.ErrorMessage = ERRORMESSAGE_WORKINGHOURSCALENDAR;
                }
            }

            return response;
        }

        /// <summary>
        /// Provede kontrolu role - oprávnění pro práci s webkalendářem (Projekt ClickDoc).
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleClickDocWebCalContributor(AuthorizedUser user)
        {
            var response = new PermissionResponse { Successful = true };
            if (user.Permissions.ForbidClickDocWebCalOpen)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_CLICKDOCWEBCAL;
            }
            return response;
        }

        /// <summary>
        /// Provede kontrolu role - oprávnění pro schválení objednávky z webkalendaře (Projekt ClickDoc).
        /// </summary>
        /// <param name="user">Objekt aktuálně přihlášeného uživatele</param>
        /// <returns>Instance PermissionResponse</returns>
        private PermissionResponse IsRoleClickDocAppApprovalContributor(AuthorizedUser user)
        {
            var response = new PermissionResponse { Successful = true };
            if (user.Permissions.ForbidClickDocAppApproval)
            {
                response.Successful = false;
                response.ErrorMessage = ERRORMESSAGE_CLICKDOCAPPAPPROVAL;
            }
            return response;
        }

        #endregion

    }

    #endregion *** Permissons ***

    /// <summary>
    /// Result of every permission check as sent over the service. Successful says whether the
    /// action is allowed; ErrorMessage holds the Czech reason when it is not.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PermissionResponse
    {
        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public bool Successful { get; set; }
    }

    /// <summary>
    /// Serializable description of a service script: display name, whether it returns a scalar, its
    /// parameters, query text and file name.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ServiceScript
    {
        private string _fileName;
        private bool _isScalar;
        private string _name;
        private ServiceScriptParam[] _params;
        private string _query;

        [DataMember]
        public bool IsScalar
        {
            get { return _isScalar; }
            set { _isScalar = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public ServiceScriptParam[] Params
        {
            get { return _params; }
            set { _params = value; }
        }

        [DataMember]
        public string Query
        {
            get { return _query; }
            set { _query = value; }
        }

        [DataMember]
        public string ScriptFileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Fills Name, IsScalar and Params from a root element. For example, &lt;script
        /// description="X" type="scalar"&gt;&lt;param id="a" description="A"/&gt;&lt;/script&gt;
        /// gives Name "X", IsScalar true and one param with ID "a". The root's description
        /// attribute and each param's id and description attributes are read with .Value, so a
        /// missing one throws NullReferenceException. Query, ScriptFileName and the params' Value
        /// are not set here.
        /// </summary>
        public void ParseXmlString(string xmlstring)
        {
            var doc = XElement.Parse(xmlstring, LoadOptions.None);
            Name = doc.Attribute("description").Value;
            // The type attribute is optional; any value other than SCALAR (case-insensitive), or
            // no attribute, leaves IsScalar false.
            IsScalar = doc.Attribute("type") != null && doc.Attribute("type").Value.ToUpper() == "SCALAR";
            var par = doc.Elements("param").Select((XElement item) => new ServiceScriptParam()
            {
                Description = item.Attribute("description").Value,
                ID = item.Attribute("id").Value
            });
            Params = par.ToArray();
        }

        /// <summary>
        /// Returns the script's Name, which may be null before ParseXmlString or the setter runs.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// One script parameter: ID and Description come from the descriptor XML, while Value stays
    /// unset by ParseXmlString.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ServiceScriptParam
    {
        private string _description;

        private string _id;

        private string _value;

        [DataMember]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DataMember]
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
