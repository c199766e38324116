/*
 * Implements the client-facing operations of the booking service as thin wrappers. Most public
 * methods pass a lambda to invoke, invokeWH or invokeG2, which open a connection to the caller's
 * practice database, clone the call's login info and build a fresh DataManagerServerImpl,
 * optionally wrapped in a working-hours manager or joined with a G2 connector. The lambdas then
 * delegate to those managers or to the print, eServices, ClickDoc and import helpers. State shared
 * across calls lives in the instance: the cache (patient notes, day notes, authorized users and
 * manifest values are revoked after writes), the DelayedG2ChangeNotifier handed to data managers
 * that save appointments, the config lock, and the background import and preparation tasks.
 * Methods that take a database id run through invokeDb, with login info built for background work
 * and no caller context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;
using cz.valvivex.com.EBooking;
using EBooking.eMessage;
using EBooking.EServices;
using EbookingContract;
using EbookingContract.ClickDoc;
using EbookingContract.WorkingHours;
using EBookingServer;
using EBookingServer.ClickDoc;
using ECommunicationServerService.eMessage;
using valvivex.lib.service;
using Calendar = cz.valvivex.com.EBooking.Calendar;
using DocType = EbookingContract.DocType;

namespace EBooking
{
	/// <summary>
	/// Operations of <see cref="IDataManagerServer"/> (beside the first partial): each resolves the caller's database and
	/// hands the call to DataManagerServerImpl, WHDataManagerServerImpl, the print, eServices or ClickDoc managers.
	/// </summary>
	public partial class DataManagerServer
	{
		#region appointments

		public void SetAppointment(Appointment app, Appointment origApp, int aisUserId, string compName, string clientId = null)
		{
			// The permission check runs inside the call, before anything is saved. With
			// throwIfDenied true, a refusal becomes a FaultException carrying the check's message,
			// or the role name when it has none, and the appointment is not written. Checks are
			// skipped entirely when the usePermissions setting is "0".
			invoke("SetAppointment", dm =>
			{
				if (IsCheckUserPermissionsOn())
				{
					CheckPermissions(dm, PermissionRole.AppointmentContributor, origApp, app, app.CalendarId, true);
				}
				// Each call gets a new data manager, which carries no notifier until the
				// service-wide one is assigned here, before the save that may use it.
				dm.DelayedG2ChangeNotifier = DelayedG2ChangeNotifier;
				dm.SetAppointment(app, origApp);
			}, aisUserId, compName, clientId);
		}

		public Appointment GetAppointmentById(Guid appointmentId, int aisUserId = 0)
		{
			// The default of 0 is passed on as the user id of the cloned login info, unlike the -1
			// invoke uses when no user id is given.
			return invoke("GetAppointmentById", (dm, li) => dm.GetAppointmentById(appointmentId), aisUserId);
		}

		public Appointment[] GetAppointments(DateSegmentRef[] dateSegments, int aisUserId = 0, bool? includeDeletedApps = false)
		{
			return invoke("GetAppointments", (dm, li) =>
			{
				// Uses the user id from the parameter, not from the login info. The
				// national-holiday appointments are added into the per-segment lists before those
				// are flattened into one array, so they come back mixed with the real ones.
				var segmentApps = dm.GetAppointmentsForDateSegmentRefs(dateSegments, aisUserId, includeDeletedApps);
				dm.AddNationalHolidaysApps(segmentApps);
				return segmentApps.SelectMany(s => s.Appointments).ToArray();
			}, aisUserId);
		}

		/// <summary>Appointments of the segments whose hash differs from the copy the client has cached.</summary>
		public GetAppointmentsDoc GetDateSegmentRefsAppointments(DateSegmentRef[] dateSegments, DateSegmentRefAppointmentsKey[] locallyCached, bool? includeDeletedApps)
		{
			return invoke("GetDateSegmentRefsAppointments", (dm, li) =>
			{
				var segmentApps = dm.GetAppointmentsForDateSegmentRefs(dateSegments, li.AisUserId, includeDeletedApps);
				dm.AddNationalHolidaysApps(segmentApps);
				var cached = locallyCached ?? new DateSegmentRefAppointmentsKey[0];
				// Result lists the keys of all requested segments; NotCached holds only the
				// segments whose key is not in the client's list with the same hash. Example: the
				// client holds key K with hash 5 and the server now has 7 for K, so K's
				// appointments are sent. With a null list, every segment is sent.
				return new GetAppointmentsDoc
				{
					Result = segmentApps.Select(s => s.Key).ToArray(),
					NotCached = segmentApps.Where(s => !cached.Any(c => c.Equals(s.Key) && c.Hash == s.Key.Hash)).ToArray(),
				};
			});
		}

		public DateIntervalAppointments[] GetDateIntervalAppointments(DateIntervalAppointments[] intervalAppointments)
		{
			// Takes the user id from the login info of the call, since this overload has no user
			// parameter.
			return invoke("GetDateIntervalAppointments", (dm, li) => dm.GetDateIntervalAppointments(intervalAppointments, li.AisUserId));
		}

		public Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps)
		{
			return invoke("GetAppointmentsByLabel", (dm, li) => dm.GetAppointmentsByLabel(labelFragment, calendars, onlyFutureApps));
		}

		public Appointment[] GetAppointmentsByXml(XmlElement xmlParam, int aisUserId = 0)
		{
			return invoke("GetAppointmentsByXml", (dm, li) => dm.GetAppointmentsByXml(xmlParam, aisUserId), aisUserId);
		}

		public Appointment[] GetAppointmentsWithUnknownPatient(Guid[] calendars, bool includeFutureApps)
		{
			return invoke("GetAppointmentsWithUnknownPatient", (dm, li) => dm.GetAppointmentsWithUnknownPatient(calendars, includeFutureApps));
		}

		public Appointment[] GetAppointmentsWithUnknownPatientFilter(Guid[] calendars, DateTime fromDate, DateTime toDate)
		{
			return invoke("GetAppointmentsWithUnknownPatientFilter", (dm, li) => dm.GetAppointmentsWithUnknownPatientFilter(calendars, fromDate, toDate));
		}

		public void FlushChangesByClientId(string clientId)
		{
			traceIn("FlushChangesByClientId", clientId);
			// Bypasses invoke: no database connection is opened. The shared notifier is told
			// directly to flush what it holds for this client in the caller's database.
			DelayedG2ChangeNotifier.FlushChangesByClientId(extractDBID(), clientId);
			traceOut("FlushChangesByClientId", clientId);
		}

		public void SetAppointmentToQueue(Appointment app)
		{
			invoke("SetAppointmentToQueue", dm => dm.SetAppointmentQueueItem(app.Id));
		}

		public G2QueueAppointment[] GetG2QueueAppointments(Guid[] appIds)
		{
			return invoke("GetG2QueueAppointments", (dm, li) => dm.GetG2QueueAppointments(appIds));
		}

		public DateSegmentRef[] FindFreeTimeBlock(int duration, Guid[] calendarIDs, DateTime startDate, int direction)
		{
			// The block length is the same for every working-hours segment, so any bookable
			// segment is searched for a gap of this duration.
			return invokeWH("FindFreeTimeBlock", (wh, dm) => findFreeTime(wh, dm, calendarIDs, startDate, direction, ts => duration));
		}

		public DateSegmentRef[] FindFreeTimeForActivity(Guid activityID, Guid[] calendarIDs, DateTime startDate, int direction)
		{
			// The length comes from each segment, so segments that do not offer the activity are
			// skipped, because activityDuration returns null for them.
			return invokeWH("FindFreeTimeForActivity", (wh, dm) => findFreeTime(wh, dm, calendarIDs, startDate, direction, ts => activityDuration(ts, activityID)));
		}

		/// <summary>How far (days) the free-time search goes.</summary>
		private const int FIND_FREE_TIME_DAYS = 366;

		/// <summary>Working-hours types an appointment can be booked into.</summary>
		private static readonly TimeSegmentType[] BOOKABLE_SEGMENTS = { TimeSegmentType.Timed, TimeSegmentType.Free, TimeSegmentType.Web, TimeSegmentType.Available };

		/// <summary>Duration of the activity when the segment offers it, else null.</summary>
		private static int? activityDuration(TimeSegment ts, Guid activityID)
		{
			// An activity defined on the segment wins over an activity type with the same id. The
			// result is null when neither has it, which findFreeTime treats as not bookable.
			var activity = ts.Activities?.FirstOrDefault(a => a.ActivityID == activityID);
			if (activity != null)
			{
				return activity.Duration;
			}
			var activityType = ts.ActivityTypes?.FirstOrDefault(a => a.Id == activityID);
			return activityType?.Duration;
		}

		/// <summary>
		/// Starting at <paramref name="startDate"/> and going day by day in <paramref name="direction"/> (-1 back, else forward), returns the
		/// free times (calendar + date with the begin time) of the first day on which any of the calendars has a gap of the duration
		/// <paramref name="durationOf"/> gives for a working-hours segment, between the appointments booked there.
		/// </summary>
		private DateSegmentRef[] findFreeTime(WHDataManagerServerImpl wh, DataManagerServerImpl dm, Guid[] calendarIDs, DateTime startDate, int direction, Func<TimeSegment, int?> durationOf)
		{
			// Any negative direction searches backward; zero or positive searches forward. The
			// loop covers at most 366 days, and a null or empty calendar list never enters it,
			// giving an empty result.
			var step = direction < 0 ? -1 : 1;
			for (int day = 0; day < FIND_FREE_TIME_DAYS && calendarIDs != null && calendarIDs.Length > 0; day++)
			{
				// Example: with direction -1, day 2 gives the date two days before startDate, at
				// midnight, because the time part of startDate is dropped.
				var date = startDate.Date.AddDays(step * day);
				// A backward search stops at the first date before today, so past days are never
				// offered.
				if (step < 0 && date < DateTime.Today)
				{
					break;
				}
				var segments = calendarIDs.Select(calId => new DateSegmentRef(calId, date)).ToArray();
				// Only segments of the bookable types (timed, free, web, available) count. A day
				// on which none of the calendars has one is skipped without reading appointments.
				var workingHours = getWorkingHours(wh, dm, segments).Where(ts => BOOKABLE_SEGMENTS.Contains(ts.Type)).ToArray();
				if (workingHours.Length == 0)
				{
					continue;
				}
				// Free and canceled appointments do not occupy time, so they are left out before
				// the gaps are computed.
				var apps = dm.GetAppointments(segments, dm.LoginInfo.AisUserId, false).Where(a => !a.FreeAppointment && !a.Canceled).ToArray();
				var result = new List<DateSegmentRef>();
				// Segments are walked by begin time, and each gets its own duration; an unknown or
				// non-positive duration skips the segment.
				foreach (var ts in workingHours.OrderBy(t => t.BeginTime))
				{
					var duration = durationOf(ts);
					if (!duration.HasValue || duration.Value <= 0)
					{
						continue;
					}
					// Only this calendar's appointments bound the gaps, since segments of
					// different calendars share the day.
					var calendarApps = apps.Where(a => a.CalendarId == ts.CalendarId).ToArray();
					foreach (var free in TimeSegmentHelper.GetHightlightFreeTime(duration.Value, calendarApps, ts.BeginTime, ts.EndTime))
					{
						// Item1 is the gap's start as a time of day, added to the date; starts
						// earlier than the current moment are dropped. Example: searching today at
						// 10:30 with gaps starting at 9:00 and 11:00 keeps only 11:00.
						if (date.Add(free.Item1) >= DateTime.Now)
						{
							result.Add(new DateSegmentRef(ts.CalendarId, date.Add(free.Item1)));
						}
					}
				}
				// The search ends at the first day with any result. Its times, from all calendars,
				// are returned ordered by date and time.
				if (result.Count > 0)
				{
					return result.OrderBy(r => r.Date).ToArray();
				}
			}
			return new DateSegmentRef[0];
		}

		#endregion

		#region working hours

		/// <summary>Working hours from the WH rules once the old definitions are migrated, else from the old definitions.</summary>
		private TimeSegment[] getWorkingHours(WHDataManagerServerImpl wh, DataManagerServerImpl dm, DateSegmentRef[] dateSegments)
		{
			// The manifest value must be exactly the string "true"; anything else, including a
			// missing value, keeps the old definitions.
			return "true".Equals(dm.GetValueFromManifest("wh_migrated", true)) ? wh.GetWorkingHours2(dateSegments) : wh.GetWorkingHours(dateSegments);
		}

		public TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments)
		{
			return invokeWH("GetWorkingHours", (wh, dm) => getWorkingHours(wh, dm, dateSegments));
		}

		public WorkingHoursInfo GetWorkingHoursInfo()
		{
			return invokeWH("GetWorkingHoursInfo", (wh, dm) => wh.GetWorkingHoursInfo());
		}

		public CalendarWHTimeSegment[] GetCalendarWHTimeSegments(Guid[] calendarsId = null)
		{
			return invoke("GetCalendarWHTimeSegments", (dm, li) => dm.GetCalendarWHTimeSegments(calendarsId));
		}

		public PlanningSource[] GetPlanningSources()
		{
			return invokeWH("GetPlanningSources", (wh, dm) => wh.GetPlanningSources());
		}

		public ActivityContextGroup[] GetCurrentContextActivities(TimeSegmentWHInfo timeSegmentsWHInfo, int userid, IEnumerable<Guid> pinnedCalendars, IEnumerable<Guid> activeCalendars)
		{
			// Null calendar sets are passed on as empty ones.
			return invokeWH("GetCurrentContextActivities", (wh, dm) => wh.GetCurrentContextActivities(timeSegmentsWHInfo, userid, pinnedCalendars ?? new Guid[0], activeCalendars ?? new Guid[0]));
		}

		public ValidationResponse MigrateWorkingHours(bool onlyMarkAsMigrated)
		{
			return invokeWH("MigrateWorkingHours", (wh, dm) => wh.Migrate(onlyMarkAsMigrated));
		}

		public CalendarWHDef GetCalendarWHDefinition(Guid calendarId)
		{
			return invokeWH("GetCalendarWHDefinition", (wh, dm) => wh.GetCalendarWHDefinition(calendarId));
		}

		public CalendarWHDef[] GetCalendarWHDefinitions(Guid[] calendarIds)
		{
			return invokeWH("GetCalendarWHDefinitions", (wh, dm) => wh.GetCalendarWHDefinitions(calendarIds));
		}

		public CalendarWHDef[] GetCalendarWHDefinitionsByUser(string userid)
		{
			return invokeWH("GetCalendarWHDefinitionsByUser", (wh, dm) => wh.GetCalendarWHDefinitionsByUser(userid));
		}

		/// <summary>Loads the WH definitions of all calendars of the caller's database into the cache, in the background.</summary>
		public void PrepareCalendarsWHDefinitions()
		{
			// Works outside invoke: the connection id and a clone of the login info are taken here
			// on the calling thread, so the background task uses the values of this call.
			var con = extractCON();
			traceIn("PrepareCalendarsWHDefinitions", con);
			var loginInfoClone = cloneLoginInfo();
			// A new preparation starts only when none has run yet or the previous one has
			// finished. Otherwise the call returns at once and the running task continues.
			if (calendarsPreparingTask == null || calendarsPreparingTask.IsCompleted)
			{
				calendarsPreparingTask = Task.Factory.StartNew(() =>
				{
					try
					{
						// The task opens its own connection, disposed when the preparation ends. A
						// failure is only traced, so the caller never learns of it.
						using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(loginInfoClone.AisDbId), con, cache))
						{
							createWHDataManagerServer(db, loginInfoClone).PrepareCalendarsWHDefinitions();
						}
					}
					catch (Exception ex)
					{
						traceOut("PrepareCalendarsWHDefinitions-failed", ex.Message);
					}
				}, cts.Token);
			}
			traceOut("PrepareCalendarsWHDefinitions", con);
		}

		public WHRuleDef CreateWHRule(Guid calenidarID, string userID, DateTime startDate, WHRuleType type)
		{
			return invokeWH("CreateWHRule", (wh, dm) => wh.CreateWHRule(calenidarID, userID, startDate, type));
		}

		public ValidationResponse DeleteWHRule(Guid ruleid)
		{
			return invokeWH("DeleteWHRule", (wh, dm) => wh.DeleteWHRule(ruleid));
		}

		public ValidationResponse SetWHRule(CalendarWHDef originalCalendarDef, WHRuleDef whRuleToUpdate)
		{
			// Uses invoke rather than invokeWH because the rule is checked against the practice
			// users from G2, and getUsers needs the login info, which invokeWH does not pass on.
			return invoke("SetWHRule", (dm, li) => new WHDataManagerServerImpl(dm, new DatabaseUsers(this, li)).SetWHRule(originalCalendarDef, whRuleToUpdate, getUsers(dm, li, false)));
		}

		public ValidationResponse ValidateWHRule(CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate)
		{
			// Built the same way as SetWHRule, with the users from G2 given to the validation.
			return invoke("ValidateWHRule", (dm, li) => new WHDataManagerServerImpl(dm, new DatabaseUsers(this, li)).ValidateWHRule(originalCalendarDef, calendarDefForValidation, whRuleToUpdate, getUsers(dm, li, false)));
		}

		public void RemoveCalendarFromUserCalendars(string userid, Guid calenid)
		{
			invokeWH<object>("RemoveCalendarFromUserCalendars", (wh, dm) => { wh.RemoveCalendarFromUserCalendars(userid, calenid); return null; });
		}

		public WHExceptionDef[] GetWHExceptions(DateTime startBeforeDate, int count, Guid sourceIDfilter)
		{
			return invokeWH("GetWHExceptions", (wh, dm) => wh.GetWHExceptions(startBeforeDate, count, sourceIDfilter));
		}

		public WHExceptionDef[] GetWHExceptionsV(Guid[] sourceIDfilter)
		{
			return invokeWH("GetWHExceptionsV", (wh, dm) => wh.GetWHExceptionsV(sourceIDfilter ?? new Guid[0]));
		}

		public void SetWHException(WHExceptionDef whexception)
		{
			invokeWH<object>("SetWHException", (wh, dm) => { wh.SetWHException(whexception); return null; });
		}

		public void DeleteWHException(WHExceptionDef wHExceptionDef)
		{
			// The data manager deletes the exception and is given the planning sources that the
			// working-hours manager lists.
			invokeWH<object>("DeleteWHException", (wh, dm) => { dm.DeleteWHException(wHExceptionDef, wh.GetPlanningSources()); return null; });
		}

		public UserWHInfoDef[] GetUserWHInfo()
		{
			// Built like SetWHRule: the users from G2 are passed in.
			return invoke("GetUserWHInfo", (dm, li) => new WHDataManagerServerImpl(dm, new DatabaseUsers(this, li)).GetUserWHInfo(getUsers(dm, li, false)));
		}

		public void SetUserWHInfo(UserWHInfoDef userinfo)
		{
			invokeWH<object>("SetUserWHInfo", (wh, dm) => { wh.SetUserWHInfo(userinfo); return null; });
		}

		public TimeSegmentDef[] GetWorkingHoursDefs(DayOfWeek day, Guid calenId, DateTime date, bool validOnly)
		{
			return invoke("GetWorkingHoursDefs", (dm, li) => dm.GetWorkingHoursDefs(day, calenId, date, validOnly));
		}

		public void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs, int aisUserId, string compName, string clientId = null)
		{
			invoke<object>("SetWorkingHoursDefs", (dm, li) =>
			{
				// The user, computer and client values go both into the cloned login info and to
				// the save itself.
				new WHDataManagerServerImpl(dm, new DatabaseUsers(this, li)).SetWorkingHoursDefs(listDefs, origListDefs, aisUserId, compName, clientId);
				return null;
			}, aisUserId, compName, clientId);
		}

		#endregion

		#region activities

		public GlobalActivityDef[] GetGlobalActivities()
		{
			return invokeWH("GetGlobalActivities", (wh, dm) => wh.GetGlobalActivities());
		}

		public void SetGlobalActivity(GlobalActivityDef activity)
		{
			invokeWH<object>("SetGlobalActivity", (wh, dm) => { wh.SetGlobalActivity(activity); return null; });
		}

		public void DeleteGlobalActivity(Guid globalActivityID)
		{
			invoke("DeleteGlobalActivity", dm => dm.DeleteGlobalActivity(globalActivityID));
		}

		public UserActivityDef[] GetUserActivities(string userid)
		{
			return invokeWH("GetUserActivities", (wh, dm) => wh.GetUserActivities(userid));
		}

		public UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId)
		{
			return invokeWH("GetUserActivitiesByGlobalActivity", (wh, dm) => wh.GetUserActivitiesByGlobalActivity(globalActId));
		}

		public void SetUserActivity(UserActivityDef activity)
		{
			invokeWH<object>("SetUserActivity", (wh, dm) => { wh.SetUserActivity(activity); return null; });
		}

		public void DeleteUserActivity(Guid activityID)
		{
			invoke("DeleteUserActivity", dm => dm.DeleteUserActivity(activityID));
		}

		public ActivityGroup[] GetUserActivityGroups(string userid)
		{
			return invokeWH("GetUserActivityGroups", (wh, dm) => wh.GetUserActivityGroups(userid));
		}

		public ActivityGroup SetUserActivityGroup(ActivityGroup userActivity)
		{
			return invokeWH("SetUserActivityGroup", (wh, dm) => wh.SetUserActivityGroup(userActivity));
		}

		public void DeleteUserActivityGroup(Guid groupid)
		{
			invoke("DeleteUserActivityGroup", dm => dm.DeleteActivityGroup(groupid));
		}

		public EsActivityDef[] GetEsActivities()
		{
			return invokeWH("GetEsActivities", (wh, dm) => wh.GetEsActivities());
		}

		public void SetEsActivity(EsActivityDef esActivity)
		{
			invokeWH<object>("SetEsActivity", (wh, dm) => { wh.SetEsActivity(esActivity); return null; });
		}

		public void DeleteEsActivity(Guid esActivityID)
		{
			invoke("DeleteEsActivity", dm => dm.DeleteEsActivity(esActivityID));
		}

		public ClickDocActivityDef[] GetClickDocActivities()
		{
			return invoke("GetClickDocActivities", (dm, li) => dm.GetClickDocActivities());
		}

		public void SetClickDocActivity(ClickDocActivityDef clickDocActivity)
		{
			invokeWH<object>("SetClickDocActivity", (wh, dm) => { wh.SetClickDocActivity(clickDocActivity); return null; });
		}

		public ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity)
		{
			return invoke("GetActivityTypes", (dm, li) => dm.GetActivityTypes(calenId, noPatActivity));
		}

		public void SetActivityType(ActivityType act, ActivityType origAct, int aisUserId, string compName)
		{
			invoke("SetActivityType", dm => dm.SetActivityType(act, origAct), aisUserId, compName);
		}

		#endregion

		#region calendars, categories, users, permissions

		public Calendar[] GetCalendars()
		{
			return invoke("GetCalendars", (dm, li) => dm.GetCalendars());
		}

		public Calendar[] GetAllCalendars()
		{
			return invoke("GetAllCalendars", (dm, li) => dm.GetAllCalendars());
		}

		public Calendar GetCalendar(Guid calendarId)
		{
			return invoke("GetCalendar", (dm, li) => dm.GetCalendar(calendarId));
		}

		public void SetCalendar(Calendar calen, Calendar origCalen, int aisUserId, string compName)
		{
			invoke("SetCalendar", dm => dm.SetCalendar(calen, origCalen, aisUserId, compName), aisUserId, compName);
		}

		public CalendarsGroup[] GetCalendarsGroups()
		{
			return invoke("GetCalendarsGroups", (dm, li) => dm.GetCalendarsGroups(li.AisDbId));
		}

		public void SetCalendarsGroup(CalendarsGroup calendarsGroup, CalendarsGroup origCalendarsGroup, int aisUserId, string compName)
		{
			invoke("SetCalendarsGroup", dm => dm.SetCalendarsGroup(calendarsGroup, origCalendarsGroup, aisUserId, compName), aisUserId, compName);
		}

		public void DeleteCalendarsGroup(CalendarsGroup calendarsGroup)
		{
			invoke("DeleteCalendarsGroup", dm => dm.DeleteCalendarsGroup(calendarsGroup));
		}

		public Category[] GetCategories()
		{
			return invoke("GetCategories", (dm, li) => dm.GetCategories(li.AisDbId));
		}

		public void SetCategories(List<Category> categories, List<Category> origCategs, int aisUserId, string compName)
		{
			invoke("SetCategories", dm => dm.SetCategories(categories, origCategs, aisUserId, compName), aisUserId, compName);
		}

		/// <summary>Users of the practice (from G2); the first call also loads the default activities of their specialities.</summary>
		public User[] GetUsers(int aisUserId, string compName)
		{
			return invoke("GetUsers", (dm, li) =>
			{
				// Only enabled users are read. Loading the default activities is a side task, and
				// its failure is traced instead of failing the call.
				var users = getUsers(dm, li, false);
				try
				{
					new WHDataManagerServerImpl(dm, new DatabaseUsers(this, li)).SetDefaultActivitiesIfNeeded(users);
				}
				catch (Exception ex)
				{
					// the default activities document (WorkingHours/default_activities.xml) may be missing: the users are still returned
					traceOut("GetUsers-default activities not set", ex.Message);
				}
				return users;
			}, aisUserId, compName);
		}

		public User[] GetAllUsers()
		{
			// The same G2 read as GetUsers, but with disabled users included and without setting
			// default activities.
			return invoke("GetAllUsers", (dm, li) => getUsers(dm, li, true));
		}

		public AuthorizedUser[] GetAuthUsers()
		{
			return invoke("GetAuthUsers", (dm, li) => getAuthUsers(dm, li));
		}

		public void SetUserPermissions(string aisUserId, UserPermissions perm)
		{
			invoke<object>("SetUserPermissions", (dm, li) =>
			{
				dm.SetUserPermissions(aisUserId, perm);
				// The cached authorized users of the database are dropped after the write, so the
				// next getAuthUsers reads them from G2 again and reapplies the stored permissions.
				cache.RevokeAuthUsers(li.AisDbId);
				return null;
			});
		}

		public AvatarDef[] GetUsersAvatars(string[] userids)
		{
			return invoke("GetUsersAvatars", (dm, li) => dm.GetUsersAvatars(userids));
		}

		public void SetUserAvatar(AvatarDef avatarDef)
		{
			invoke("SetUserAvatar", dm => dm.SetUserAvatar(avatarDef));
		}

		AuthorizedUser[] IPermissionManagerDataManagerServer.GetAuthUsersInternal()
		{
			// Entry point for the permission manager; the result is the same as GetAuthUsers,
			// traced under its own name.
			return invoke("GetAuthUsersInternal", (dm, li) => getAuthUsers(dm, li));
		}

		User[] IPermissionManagerDataManagerServer.GetUsersInternal(int aisUserId, string compName)
		{
			// Unlike GetUsers, this read does not set default activities.
			return invoke("GetUsersInternal", (dm, li) => getUsers(dm, li, false), aisUserId, compName);
		}

		#endregion

		#region patients

		public Patient GetPatientInfo(int patientId)
		{
			// The numeric id is sent to G2 as text in invariant culture.
			return invokeG2("GetPatientInfo", (dm, superior, adaptor) => superior.GetPatientInfo(patientId.ToString(CultureInfo.InvariantCulture)));
		}

		[Obsolete("GetPatients is deprecated, please use GetPatients2 instead.")]
		public Patient[] GetPatients(string searchFragment, string lastPatientName, int number = 100, bool direction = true)
		{
			return invokeG2("GetPatients", (dm, superior, adaptor) => superior.GetPatients(searchFragment, lastPatientName, number, direction));
		}

		/// <summary>
		/// Patient search. With a search text: the patients of G2 (anchor = the edge patient of the previous page), each with its open
		/// to-do tasks. Without it: the patients with open to-do tasks first (anchors "…|pac_todo"; an empty anchor is the start of this
		/// list), then the other patients of G2. Pages are in ascending order in both directions.
		/// </summary>
		public PatientSearchItemData[] GetPatients2(string searchFragment, string anchor, int number = 100, bool direction = true)
		{
			return invokeG2("GetPatients2", (dm, superior, adaptor) =>
			{
				// Patients with open to-do tasks are read for every page, because both branches
				// use them: for the task lists attached to each item and for the to-do part of the
				// list.
				var withTasks = superior.GetPatientsWithTask(dm.LoginInfo);
				var searchAnchor = new PatientSearchAnchor(anchor);
				// Each item gets the tasks of the to-do entry with the same AIS id, or null when
				// the patient has none.
				Func<Patient, PatientSearchItemData> item = p => new PatientSearchItemData(p, PatientSearchItemData.GetDepricatedAnchor(p), withTasks.FirstOrDefault(w => w.PatientAisId == p.PatientAisId)?.Tasks);
				if (!string.IsNullOrEmpty(searchFragment))
				{
					// With a search text, the G2 search alone decides the page, starting from the
					// G2 part of the anchor; null entries are dropped.
					return superior.GetPatients(searchFragment, searchAnchor.AnchorG2.Pac, number, direction).Where(p => p != null).Select(item).ToArray();
				}
				// Asks G2 for count plus the number of to-do patients, then drops those to-do
				// patients, so that count can remain even when all of them fall in the page.
				// Example: number 100 with 3 to-do patients asks for 103.
				Func<string, int, bool, IEnumerable<PatientSearchItemData>> g2WithoutTasks = (g2Anchor, count, forward) =>
					superior.GetPatients(string.Empty, g2Anchor, count + withTasks.Length, forward)
						.Where(p => p != null && withTasks.All(w => w.PatientAisId != p.PatientAisId)).Select(item);
				var result = new List<PatientSearchItemData>();
				if (direction)
				{
					// Forward from a to-do anchor, the rest of the to-do list comes first and G2
					// then continues from its beginning (empty anchor). From a G2 anchor, only G2
					// is read from there on. Take caps the G2 part at the room left, so the page
					// never exceeds number.
					if (searchAnchor.IsToDo)
					{
						result.AddRange(dm.GetFilteredPatientWithTasks(anchor, number, true, withTasks));
					}
					result.AddRange(g2WithoutTasks(searchAnchor.IsToDo ? string.Empty : searchAnchor.AnchorG2.Pac, number, true).Take(number - result.Count));
				}
				else if (searchAnchor.IsToDo && !string.IsNullOrEmpty(anchor))
				{
					// Backward from a non-empty to-do anchor, only the to-do entries before it are
					// returned, and G2 is not read.
					result.AddRange(dm.GetFilteredPatientWithTasks(anchor, number, false, withTasks));
				}
				else
				{
					// Backward from a G2 anchor, or from an empty to-do one: the last number G2
					// patients without tasks are kept, and the room left is filled in front of
					// them with the last to-do patients. Example: number 100, G2 gives 70 and
					// there are 50 to-do patients, so 20 are skipped and the last 30 go first,
					// making 100.
					var g2 = g2WithoutTasks(searchAnchor.AnchorG2.Pac, number, false).ToList();
					result.AddRange(g2.Skip(Math.Max(0, g2.Count - number)));
					result.InsertRange(0, withTasks.Skip(Math.Max(0, withTasks.Length - (number - result.Count))));
				}
				return result.ToArray();
			});
		}

		public Patient[] GetPatientsInfo(int[] patIDs)
		{
			// A null id list asks for no patients.
			return invokeG2("GetPatientsInfo", (dm, superior, adaptor) => superior.GetPatientsInfo((patIDs ?? new int[0]).Select(id => id.ToString(CultureInfo.InvariantCulture)).ToArray()));
		}

		public PaciCrate[] GetPatientsInfo2(int[] patientId, string[] requestedInfo)
		{
			// The numeric ids become invariant-culture strings and go through the string overload.
			return GetPatientsInfo2((patientId ?? new int[0]).Select(id => id.ToString(CultureInfo.InvariantCulture)).ToArray(), requestedInfo);
		}

		public PaciCrate[] GetPatientsInfo2(string[] patientAisIds, string[] requestedInfo)
		{
			return invokeG2("GetPatientsInfo2", (dm, superior, adaptor) => adaptor.GetPatientsInfo2(patientAisIds, requestedInfo, dm.LoginInfo));
		}

		public string GetPatientIdByRc(string patientRc)
		{
			return invokeG2("GetPatientIdByRc", (dm, superior, adaptor) => adaptor.GetPatientIdByRc(patientRc));
		}

		public PatientNote[] GetPatientsNote(string[] patientAisId)
		{
			return invoke("GetPatientsNote", (dm, li) =>
			{
				var result = new List<PatientNote>();
				var missing = new List<string>();
				foreach (var patId in patientAisId ?? new string[0])
				{
					// A cache hit holding null means the patient is known to have no note: nothing
					// is returned for it and the database is not asked.
					if (cache.TryGetPatientNote(li.AisDbId, patId, out var note))
					{
						if (note != null)
						{
							result.Add(note);
						}
					}
					else
					{
						missing.Add(patId);
					}
				}
				// All misses are read in one query, and each missed id is cached with what was
				// found, null included. Example: A is cached with a note, B is cached as null and
				// C is not cached, so only C is queried, and the result is A's note plus C's if it
				// exists.
				if (missing.Count > 0)
				{
					var notes = dm.GetPatientNotes(missing.ToArray());
					foreach (var patId in missing)
					{
						var note = notes.FirstOrDefault(n => n.PatientAisId == patId);
						cache.SetPatientNote(li.AisDbId, patId, note);
						if (note != null)
						{
							result.Add(note);
						}
					}
				}
				return result.ToArray();
			});
		}

		public void SetPatientNote(PatientNote patientNote)
		{
			invoke("SetPatientNote", dm => dm.SetPatientNote(patientNote));
		}

		public void DeletePatientNote(string patientId)
		{
			invoke<object>("DeletePatientNote", (dm, li) =>
			{
				dm.DeletePatientNoteFromDb(patientId);
				// The cached entry is dropped after the database delete, so the next
				// GetPatientsNote reads the database instead of returning the deleted note.
				cache.RevokePatientNote(li.AisDbId, patientId);
				return null;
			});
		}

		public PatientPresence[] GetPatientsPresence(string[] patientIds)
		{
			return invoke("GetPatientsPresence", (dm, li) => dm.GetPatientsPresence(patientIds));
		}

		public void UpdateAppointmentsPatients(Appointment[] apps, Patient[] richPacients)
		{
			invoke("UpdateAppointmentsPatients", dm => dm.UpdateAppointmentsPatients(apps, richPacients));
		}

		#endregion

		#region day notes, to-do tasks

		public DayNote[] GetDaysNotes(DateTime[] days)
		{
			return invoke("GetDaysNotes", (dm, li) =>
			{
				var result = new List<DayNote>();
				var missing = new List<DateTime>();
				// Days are cut to their date and duplicates are removed, so several times on one
				// day give one note and one cache lookup.
				foreach (var day in (days ?? new DateTime[0]).Select(d => d.Date).Distinct())
				{
					if (cache.TryGetDayNote(li.AisDbId, day, out var note))
					{
						if (note != null)
						{
							result.Add(note);
						}
					}
					else
					{
						missing.Add(day);
					}
				}
				if (missing.Count > 0)
				{
					var notes = dm.GetDayNotes(missing.ToArray());
					foreach (var day in missing)
					{
						// Notes are matched by date part only. A day without a note is cached as
						// null, so it is not queried again while that entry stays in the cache.
						var note = notes.FirstOrDefault(n => n.Date.Date == day);
						cache.SetDayNote(li.AisDbId, day, note);
						if (note != null)
						{
							result.Add(note);
						}
					}
				}
				return result.ToArray();
			});
		}

		public void SaveNoteToDb(DayNote dayNote)
		{
			invoke("SaveNoteToDb", dm => dm.SaveNoteToDb(dayNote));
		}

		public void DeleteNoteFromDb(DateTime date)
		{
			invoke("DeleteNoteFromDb", dm => dm.DeleteNoteFromDb(date));
		}

		public ToDoTask[] GetToDoTasks(DateTime startDate, DateTime endDate)
		{
			return invoke("GetToDoTasks", (dm, li) => dm.GetToDoTasks(startDate, endDate));
		}

		public ToDoTask[] GetToDoTasksByPatient(int patId, bool includeInactive)
		{
			return invoke("GetToDoTasksByPatient", (dm, li) => dm.GetToDoTasksByPatient(patId, includeInactive));
		}

		public ToDoTask[] GetToDoTasksByApp(Guid appId)
		{
			return invoke("GetToDoTasksByApp", (dm, li) => dm.GetToDoTasksByApp(appId));
		}

		public void SetToDoTask(ToDoTask toDoTask)
		{
			invoke("SetToDoTask", dm => dm.SetToDoTask(toDoTask));
		}

		/// <summary>
		/// Open tasks of the calendars in the period, each with the activity of its label and the first free times for that activity
		/// (in the task's calendars, else the given ones) from the later of the period start and the task start.
		/// </summary>
		public ToDoTaskSatisfactionSugest[] GetSatisfactoryToDoTasks(Guid[] calendars, DateTime? startDate, DateTime? endDate)
		{
			return invokeWH("GetSatisfactoryToDoTasks", (wh, dm) =>
			{
				var activities = wh.GetGlobalActivities();
				var result = new List<ToDoTaskSatisfactionSugest>();
				foreach (var task in dm.GetValidTasksByCalsAndDates(calendars ?? new Guid[0], startDate, endDate))
				{
					// A task is matched to the global activity whose label equals the task label,
					// ignoring case and surrounding spaces. A task without such an activity is
					// left out of the result.
					var activity = activities.FirstOrDefault(a => string.Equals(a.Label?.Trim(), task.Label?.Trim(), StringComparison.OrdinalIgnoreCase));
					if (activity == null)
					{
						continue;
					}
					// The search starts at the latest of the period start (today if none), the
					// task start and today, so it never starts in the past.
					var from = new[] { startDate ?? DateTime.Today, task.StartDate ?? DateTime.MinValue, DateTime.Today }.Max();
					// The task's own calendars take precedence; without them the requested
					// calendars are used, and when those are null as well findFreeTime returns
					// nothing.
					var taskCalendars = task.Calendars != null && task.Calendars.Length > 0 ? task.Calendars : calendars;
					// findFreeTime returns only its first day with free time. When that day lies
					// after the task's end date, the task is still listed, but with no dates.
					var dates = findFreeTime(wh, dm, taskCalendars, from, 1, ts => activityDuration(ts, activity.ID))
						.Where(d => !task.EndDate.HasValue || d.Date.Date <= task.EndDate.Value.Date)
						.ToArray();
					result.Add(new ToDoTaskSatisfactionSugest { ActivityId = activity.ID, TodoTask = task, Dates = dates });
				}
				return result.ToArray();
			});
		}

		#endregion

		#region events, history

		public void SetEvent(EventData payload)
		{
			invokeG2<object>("SetEvent", (dm, superior, adaptor) =>
			{
				var info = dm.SetEvent(payload);
				// The event is logged in G2 only when the data manager returns info for it.
				if (info != null)
				{
					adaptor.LogEvent(new[] { info }, dm.LoginInfo);
				}
				return null;
			});
		}

		public void SetEvents(EventData[] payload)
		{
			invokeG2<object>("SetEvents", (dm, superior, adaptor) =>
			{
				// Null infos are removed, and G2 is called only when at least one remains.
				var infos = dm.SetEvents(payload)?.Where(i => i != null).ToArray();
				if (infos != null && infos.Length > 0)
				{
					adaptor.LogEvent(infos, dm.LoginInfo);
				}
				return null;
			});
		}

		public EventData[] GetEventsBySource(Guid sourceId)
		{
			return invoke("GetEventsBySource", (dm, li) => dm.GetEventsBySource(sourceId, getUsers(dm, li, true)));
		}

		public HistoryData[] GetHistoryDataBySource(Guid sourceId, DocType type)
		{
			return invoke("GetHistoryDataBySource", (dm, li) => dm.GetHistoryDataBySource(sourceId, type, getUsers(dm, li, true)));
		}

		/// <summary>Protocol of a document: its change history and its events (with author, time, text and category), newest first.</summary>
		public object[] GetProtocolDocument(Guid sourceid, DocType doctype)
		{
			return invoke("GetProtocolDocument", (dm, li) =>
			{
				// Users are read with disabled ones included, so events of users who have since
				// been disabled still get an author name.
				var users = getUsers(dm, li, true);
				var protocol = new List<ProtocolInfo>(dm.GetHistoryDataBySource(sourceid, doctype, users));
				foreach (var ev in dm.GetEventsBySource(sourceid, users))
				{
					// An event without a user id, or whose user is not found, gets an empty
					// author.
					var user = ev.UserId.HasValue ? users.FirstOrDefault(u => u.AisId == ev.UserId.Value) : null;
					ev.Author = user != null ? user.Name : string.Empty;
					// The time text is parsed in the server's current culture; when it cannot be
					// parsed, ProtocolDateTime keeps the value it had.
					if (DateTime.TryParse(ev.Time, out var time))
					{
						ev.ProtocolDateTime = time;
					}
					ev.ShortText = EventConstants.GetEventDescription(ev.EventTypeId);
					// Only the two known categories map to protocol types; any other category
					// becomes None.
					switch (EventConstants.GetEventCategory(ev.EventTypeId))
					{
						case EventConstants.EventCategory.Category_1: ev.ProtocolType = ProtocolType.Category_1; break;
						case EventConstants.EventCategory.Category_2: ev.ProtocolType = ProtocolType.Category_2; break;
						default: ev.ProtocolType = ProtocolType.None; break;
					}
					protocol.Add(ev);
				}
				// History entries and events are merged into one list, newest first, and returned
				// as plain objects.
				return protocol.OrderByDescending(p => p.ProtocolDateTime).Cast<object>().ToArray();
			});
		}

		/// <summary>REST endpoint: the operation is named by the SOAPAction header, the payload is the serialized request.</summary>
		public Stream StreamedInvoke(Stream input)
		{
			var soapAction = loginInfo.SOAPAction;
			// The operation is the last path segment of the SOAPAction with surrounding quotes
			// removed, matched to StreamedInvokes ignoring case. Example: an action ending in
			// /getuserconfig followed by a quote yields GetUserConfig. An unknown name throws from
			// Enum.Parse before any database connection is opened.
			var operation = (StreamedInvokes)Enum.Parse(typeof(StreamedInvokes), soapAction.Substring(soapAction.LastIndexOf('/') + 1).Trim('"'), true);
			return invokeG2<Stream>("StreamedInvoke", (dm, superior, adaptor) =>
			{
				var result = new MemoryStream();
				if (operation == StreamedInvokes.GetUserConfig)
				{
					// the user's configuration from G2 (UConf) as an XML document
					var request = (CallRequest<GetUserConfigRequest>)new System.Runtime.Serialization.DataContractSerializer(typeof(CallRequest<GetUserConfigRequest>)).ReadObject(input);
					// The user comes from the request context when one is given, otherwise from
					// the login info of the call.
					var config = adaptor.GetUserConfig(request.Context?.UserId ?? dm.LoginInfo.AisUserId, dm.LoginInfo.AisAuthUserId);
					// Without a configuration the stream stays empty; either way it is rewound so
					// the caller reads it from the start.
					if (config != null)
					{
						using (var writer = XmlWriter.Create(result))
						{
							config.Save(writer);
						}
					}
					result.Seek(0, SeekOrigin.Begin);
					return result;
				}
				// All other operations are done by the data manager, which reads the input, writes
				// the result stream and reports event infos; it is given users with disabled ones
				// included.
				dm.StreamedInvoke(operation, input, result, out var logEventInfos, getUsers(dm, dm.LoginInfo, true));
				// Null infos are dropped, and G2 is called only when some remain.
				logEventInfos = logEventInfos?.Where(i => i != null).ToArray();
				if (logEventInfos != null && logEventInfos.Length > 0)
				{
					adaptor.LogEvent(logEventInfos, dm.LoginInfo);
				}
				return result;
			});
		}

		#endregion

		#region printing

		public Stream CreatePrintPDF(XmlElement dataDoc)
		{
			return invoke("CreatePrintPDF", (dm, li) => new PrintManagementServer(this, li).CreatePrintPDF(dataDoc));
		}

		public XmlElement GetPrintColumns()
		{
			return invoke("GetPrintColumns", (dm, li) =>
			{
				// With no XmlResolver, loading does not resolve external resources. The LINQ to
				// XML columns are turned into the XmlElement the contract returns.
				var doc = new XmlDocument() { XmlResolver = null };
				using (var reader = new PrintManagementServer(this, li).GetPrintColumns().CreateReader())
				{
					doc.Load(reader);
				}
				return doc.DocumentElement;
			});
		}

		public PrintDataDef[] GetPrintData(PrintPlanModeEnum printPlanModeEnum, DateSegmentRef[] dateRefs, string patientid, Appointment[] appointment, bool? includeDeletedApps)
		{
			return invoke("GetPrintData", (dm, li) => new PrintManagementServer(this, li).GetPrintData(printPlanModeEnum, dateRefs, patientid, appointment, includeDeletedApps));
		}

		public PrintDataDef[] GetPrintDataForPatientSummary(DateTime startDate, DateTime endDate, string patientid, bool? includeDeletedApps)
		{
			return invoke("GetPrintDataForPatientSummary", (dm, li) => new PrintManagementServer(this, li).GetPrintDataForPatientSummary(startDate, endDate, patientid, includeDeletedApps));
		}

		public XmlElement RequestPlanPrintRemote(string compName, int aisUserId, DateSegmentRef[] dateRef, PrintPlanModeEnum printPlanMode, Appointment[] apps, string patientName)
		{
			return invoke("RequestPlanPrintRemote", (dm, li) => new PrintManagementServer(this, li).RequestPlanPrintRemote(compName, aisUserId, dateRef, printPlanMode, apps, patientName), aisUserId, compName);
		}

		public PrintTemplate[] GetPrintTemplates(PrintPlanModeEnum printPlanModeEnum)
		{
			return invoke("GetPrintTemplates", (dm, li) => dm.GetPrintTemplates(printPlanModeEnum));
		}

		public void SetPrintTemplate(PrintTemplate template, bool setTemplate, bool setFavourites)
		{
			invoke("SetPrintTemplate", dm => dm.SetPrintTemplate(template, setTemplate, setFavourites));
		}

		public void DeletePrintTemplate(Guid templateid)
		{
			invoke("DeletePrintTemplate", dm => dm.DeletePrintTemplate(templateid));
		}

		public Appointment[] GetAppointmentsByPatient(string patId)
		{
			return invoke("GetAppointmentsByPatient", (dm, li) => dm.GetAppointmentsByPatient(patId));
		}

		/// <summary>Blocked times (working-hours exceptions) of the segments as appointments, for the printed plans.</summary>
		public Appointment[] GetWHBlockedFakeAppointments(DateSegmentRef[] resultDateSegments)
		{
			// Null segments are treated as none.
			return invokeWH("GetWHBlockedFakeAppointments", (wh, dm) => wh.GetWHBlockedFakeAppointments(resultDateSegments ?? new DateSegmentRef[0]));
		}

		#endregion

		#region configuration

		public XmlElement GetConfig(string userId, string computerName)
		{
			return invoke("GetConfig", (dm, li) => dm.GetConfig(li.AisDbId, userId, computerName));
		}

		public object SetConfig(XmlElement config, string userId, string computerName, XmlElement originalConfig = null)
		{
			return invoke("SetConfig", (dm, li) => dm.SetConfig(config, userId, computerName, originalConfig));
		}

		/// <summary>Sets the given parts into the caller's configuration and returns the resulting configuration.</summary>
		public XmlElement SetConfigPart(ConfigPart[] confPart)
		{
			return invoke("SetConfigPart", (dm, li) =>
			{
				// The lock serializes the read-change-write of configurations within this service
				// instance, so two concurrent parts cannot overwrite each other's change.
				lock (configLock)
				{
					var userId = li.AisUserId.ToString(CultureInfo.InvariantCulture);
					// The configuration is keyed by the caller's user id as invariant text and by
					// the computer name of the call. A deep copy is changed, leaving the element
					// GetConfig returned as it was.
					var config = (XmlElement)dm.GetConfig(li.AisDbId, userId, li.CompName).CloneNode(true);
					var result = new ConfigSetter().SetConfigPart(confPart, config, li, out _);
					dm.SetConfig(result, userId, li.CompName);
					return result;
				}
			});
		}

		public XmlElement GetUserConfig()
		{
			return invokeG2("GetUserConfig", (dm, superior, adaptor) => adaptor.GetUserConfig(dm.LoginInfo.AisUserId, dm.LoginInfo.AisAuthUserId)?.DocumentElement);
		}

		public void SetPropertyValueInManifest(string propertyName, string value)
		{
			invoke<object>("SetPropertyValueInManifest", (dm, li) =>
			{
				dm.SetValueInManifest(propertyName, value);
				// The cached manifest value is dropped after the write, so later reads, such as
				// the wh_migrated check, see the new value.
				cache.RevokeManifestValue(li.AisDbId, propertyName);
				return null;
			});
		}

		#endregion

		#region eServices

		private object CommitPendingAppointment(OperationType operation, XmlElement appointmentXml)
		{
			return invokeG2("CommitPendingAppointment", (dm, superior, adaptor) =>
			{
				// As in SetAppointment, the shared notifier is given to the new data manager
				// before the commit.
				dm.DelayedG2ChangeNotifier = DelayedG2ChangeNotifier;
				return new EServicesServerImpl(dm.LoginInfo, dm, superior).CommitPendingAppointment(operation, new AppointmentRequest(appointmentXml));
			});
		}

		public XmlElement GetPendingAppointments(XmlElement pendingAppointments, int userId = 0, string compName = "", string clientId = null)
		{
			return invokeG2("GetPendingAppointments", (dm, superior, adaptor) =>
			{
				dm.DelayedG2ChangeNotifier = DelayedG2ChangeNotifier;
				var wh = new WHDataManagerServerImpl(dm, new DatabaseUsers(this, dm.LoginInfo));
				// The eServices manager gets the caller's connection id, the lock shared for
				// reading unsynchronized appointments, the cache and a working-hours manager.
				return new EServicesServerImpl(dm.LoginInfo, dm, superior).GetPendingAppointments(pendingAppointments, extractCON(), getUnsynchronizedAppointmentsLock, cache, wh);
			}, userId, compName, clientId);
		}

		public XmlElement GetEsAppointments(XmlElement pendingAppointments, int aisUserId, string compName, string clientId)
		{
			return invokeG2("GetEsAppointments", (dm, superior, adaptor) => new EServicesServerImpl(dm.LoginInfo, dm, superior).GetEsAppointments(pendingAppointments, aisUserId, compName, clientId), aisUserId, compName, clientId);
		}

		public XmlElement GetPendingAppointmentsServerResult()
		{
			traceIn("GetPendingAppointmentsServerResult");
			// Reads the result held by the eServices background job for the caller's database; no
			// connection is opened.
			var result = eservicesSynchronizerBackgroundJob.GetPendingAppointmentsServerResult(extractDBID());
			traceOut("GetPendingAppointmentsServerResult");
			return result;
		}

		public object PerformAppointmentRequestOperation(string Operation, XmlElement[] AppointmentXmls)
		{
			traceIn("PerformAppointmentRequestOperation", Operation);
			// The operation name is matched ignoring case, and an unknown name throws before the
			// job is called. A null list is passed on as no requests, and the job gets a clone of
			// this call's login info.
			var operation = (OperationType)Enum.Parse(typeof(OperationType), Operation, true);
			var requests = (AppointmentXmls ?? new XmlElement[0]).Select(x => new AppointmentRequest(x)).ToArray();
			var result = eservicesSynchronizerBackgroundJob.PerformAppointmentRequestOperation(operation, requests, cloneLoginInfo());
			traceOut("PerformAppointmentRequestOperation", Operation);
			return result;
		}

		public XmlElement GenerateEservicesCalendarDefinition(XmlElement parameters)
		{
			return invokeG2("GenerateEservicesCalendarDefinition", (dm, superior, adaptor) =>
				new EServicesServerImpl(dm.LoginInfo, dm, superior).GenerateEservicesCalendarDefinition(parameters, new WHDataManagerServerImpl(dm, new DatabaseUsers(this, dm.LoginInfo))));
		}

		public EServicesInfo GetEServicesInfo()
		{
			return invokeG2("GetEServicesInfo", (dm, superior, adaptor) => superior.GetEServicesInfo());
		}

		public bool EServicesIsOff()
		{
			return invoke("EServicesIsOff", (dm, li) => dm.EServicesIsOff());
		}

		public void EServicesTurnOff()
		{
			invoke("EServicesTurnOff", dm => dm.EServicesTurnOff());
		}

		public Appointment[] GetOverlappedEsAppointments(DateTime dateTimeFrom)
		{
			return invoke("GetOverlappedEsAppointments", (dm, li) => dm.GetOverlappedEsAppointments(dateTimeFrom));
		}

		public void RemapAllEservicesPatientIds()
		{
			invokeG2<object>("RemapAllEservicesPatientIds", (dm, superior, adaptor) => { dm.RemapAllEservicesPatientIds(adaptor); return null; });
		}

		public List<EbookingContract.ESERVICES.Holiday> GenerateRemoteHolidays(string vxInstitutionId = null, int defPeriodYears = 2)
		{
			return invokeG2("GenerateRemoteHolidays", (dm, superior, adaptor) =>
			{
				// An explicit institution id wins; otherwise the one from the eServices info is
				// used, which is null when there is no info.
				var vxId = string.IsNullOrEmpty(vxInstitutionId) ? superior.GetEServicesInfo()?.VxInstitutionId : vxInstitutionId;
				return new WHDataManagerServerImpl(dm, new DatabaseUsers(this, dm.LoginInfo)).GetHolidays(vxId, defPeriodYears);
			});
		}

		public void SaveHolidayToDb(EbookingContract.ESERVICES.Holiday svatek)
		{
			invoke("SaveHolidayToDb", dm => dm.SaveHolidayToDb(svatek));
		}

		CalendarWHDef IEServicesWHDataManager.GetCalendarWHDefinition(Guid calendarId)
		{
			// Goes through the public method, which runs its own invoke with a new connection.
			return GetCalendarWHDefinition(calendarId);
		}

		UserWHInfoDef[] IEServicesWHDataManager.GetUserWHInfo(User[] users)
		{
			// The users are given by the caller instead of being read from G2.
			return invokeWH("GetUserWHInfo", (wh, dm) => wh.GetUserWHInfo(users));
		}

		#endregion

		#region ClickDoc

		private T withClickDoc<T>(string operation, Func<ClickDocManager, DataManagerServerImpl, T> call)
		{
			return invoke(operation, (dm, li) =>
			{
				// The manager is built from the database's ClickDoc info and disposed before the
				// connection of the call is closed.
				using (var manager = new ClickDocManager(dm, dm.GetClickDocInfo(li.AisDbId), this, li))
				{
					return call(manager, dm);
				}
			});
		}

		public ClickDocInfo GetClickDocInfo()
		{
			return invoke("GetClickDocInfo", (dm, li) => dm.GetClickDocInfo(li.AisDbId));
		}

		public ClickDocCorrelators GetClickDocCorrelators()
		{
			return withClickDoc("GetClickDocCorrelators", (manager, dm) => manager.GetCorrelators());
		}

		/// <summary>Pending ClickDoc pre-appointments of all calendars synchronized with ClickDoc.</summary>
		public Appointment[] GetClickDocPendingPreAppointments()
		{
			// Correlator codes that are not GUIDs are dropped; the rest are the calendars whose
			// pending pre-appointments are read.
			return withClickDoc("GetClickDocPendingPreAppointments", (manager, dm) =>
				dm.GetClickDocPendingPreAppointments(manager.GetCorrelators().Agenda_dent_admin_code.Select(code => Guid.TryParse(code, out var id) ? id : Guid.Empty).Where(id => id != Guid.Empty).ToArray()));
		}

		public Appointment[] GetClickDocPendingPreAppointments2(Guid[] calendars)
		{
			return invoke("GetClickDocPendingPreAppointments2", (dm, li) => dm.GetClickDocPendingPreAppointments(calendars));
		}

		public void AcceptClickDocAppForApproval(Guid appId, int aisUserId, string compName, string clientId)
		{
			invoke<object>("AcceptClickDocAppForApproval", (dm, li) =>
			{
				// The shared notifier is assigned before the approval, as for other writes of
				// appointments.
				dm.DelayedG2ChangeNotifier = DelayedG2ChangeNotifier;
				using (var manager = new ClickDocManager(dm, dm.GetClickDocInfo(li.AisDbId), this, li))
				{
					manager.AcceptClickDocAppForApproval(appId);
				}
				return null;
			}, aisUserId, compName, clientId);
		}

		public void RejectClickDocAppForApproval(Guid appId, string reason, int aisUserId, string compName, string clientId)
		{
			invoke<object>("RejectClickDocAppForApproval", (dm, li) =>
			{
				dm.DelayedG2ChangeNotifier = DelayedG2ChangeNotifier;
				using (var manager = new ClickDocManager(dm, dm.GetClickDocInfo(li.AisDbId), this, li))
				{
					manager.RejectClickDocAppForApproval(appId, reason);
				}
				return null;
			}, aisUserId, compName, clientId);
		}

		/// <summary>Each calendar with whether it is an agenda synchronized with ClickDoc (its id among the agenda correlators).</summary>
		public ClickDocCalsWHInfoDef[] GetClickDocCalsWHInfo()
		{
			return withClickDoc("GetClickDocCalsWHInfo", (manager, dm) =>
			{
				var agendas = manager.GetCorrelators().Agenda_dent_admin_code;
				// A calendar counts as a ClickDoc agenda when its id is among the codes in either
				// the hyphenated or the 32-digit form.
				return dm.GetCalendars().Select(cal => new ClickDocCalsWHInfoDef(cal, agendas.Contains(cal.Id.ToString()) || agendas.Contains(cal.Id.ToString("N")))).ToArray();
			});
		}

		/// <summary>
		/// Link into the ClickDoc web agenda of the calendar; empty when ClickDoc is not set up or the calendar is no ClickDoc agenda
		/// (the client then offers the login page).
		/// </summary>
		public string GetClickDocWebCalUserLink(Guid calendarId, ClickDocLinkDestination linkDestination)
		{
			return withClickDoc("GetClickDocWebCalUserLink", (manager, dm) =>
			{
				var info = dm.GetClickDocInfo(dm.LoginInfo.AisDbId);
				// Without ClickDoc info, an implemented setup or a URL, the result is an empty
				// link, returned before any permission check.
				if (info == null || !info.IsImplemented() || string.IsNullOrEmpty(info.Url))
				{
					return string.Empty;
				}
				if (IsCheckUserPermissionsOn())
				{
					// A refused permission throws a FaultException rather than returning an empty
					// link.
					CheckPermissions(dm, PermissionRole.ClickDocWebCalContributor, null, null, calendarId, true);
				}
				// A smart-agenda link needs the calendar among the agenda codes, compared here
				// only in the hyphenated form.
				if (linkDestination == ClickDocLinkDestination.SMART_AGENDA && !manager.GetCorrelators().Agenda_dent_admin_code.Contains(calendarId.ToString()))
				{
					return string.Empty;
				}
				string path;
				switch (linkDestination)
				{
					// The calendar id is escaped into the query, and any other destination opens
					// the dashboard. Example: PENDING_APPOINTMENTS gives the ClickDoc URL followed
					// by /appointments/pending.
					case ClickDocLinkDestination.SMART_AGENDA: path = "agenda?local_agenda_id=" + Uri.EscapeDataString(calendarId.ToString()); break;
					case ClickDocLinkDestination.PENDING_APPOINTMENTS: path = "appointments/pending"; break;
					default: path = "dashboard"; break;
				}
				return info.Url + "/" + path;
			});
		}

		#endregion

		#region import from AIS, SMS, service

		public void ImportDataFromAIS(XmlElement g2Data, int aisUserId = 0, string compName = "", string clientId = null)
		{
			invoke<object>("ImportDataFromAIS", (dm, li) =>
			{
				// The import runs synchronously within the call, and the importer is disposed
				// before the connection closes.
				using (var importer = new G2AisImporter(li, dm, new DatabaseUsers(this, li)))
				{
					importer.ImportDataFromAIS(g2Data);
				}
				return null;
			}, aisUserId, compName, clientId);
		}

		/// <summary>Starts the import in the background; its state is read by GetImportDataFromAISStatus. One import at a time.</summary>
		public void ImportDataFromAISAsync(XmlElement g2Data)
		{
			var con = extractCON();
			traceIn("ImportDataFromAISAsync", con);
			// A second import is refused with a FaultException while the previous task is still
			// running; a finished or failed one does not block.
			if (importTask != null && !importTask.IsCompleted)
			{
				throw new FaultException("Import dat z AIS již probíhá.");
			}
			// The login info and connection id are taken on the calling thread, and the task opens
			// its own connection. Its exceptions are not rethrown to any caller and show only as
			// FAILED in the status.
			var loginInfoClone = cloneLoginInfo();
			importTask = Task.Factory.StartNew(() =>
			{
				using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(loginInfoClone.AisDbId), con, cache))
				{
					using (var importer = new G2AisImporter(loginInfoClone, createIDataManagerServer(db, loginInfoClone), new DatabaseUsers(this, loginInfoClone)))
					{
						importer.ImportDataFromAIS(g2Data);
					}
				}
			}, cts.Token);
			traceOut("ImportDataFromAISAsync", con);
		}

		public ImportDataStatus GetImportDataFromAISStatus()
		{
			// The task field is read once, so the checks below look at the same task. The status
			// is NONE until the first import of this instance; a faulted or canceled task is
			// FAILED, and any other completed one is DONE.
			var task = importTask;
			if (task == null)
			{
				return ImportDataStatus.NONE;
			}
			if (!task.IsCompleted)
			{
				return ImportDataStatus.RUNNING;
			}
			return task.IsFaulted || task.IsCanceled ? ImportDataStatus.FAILED : ImportDataStatus.DONE;
		}

		public Guid[] GetSmsForStatusCheckOnClient()
		{
			return invoke("GetSmsForStatusCheckOnClient", (dm, li) => dm.GetSmsForStatusCheckOnClient(li.AisDbId));
		}

		/// <summary>
		/// Delivery statuses the client got from its SMS component: one child element per message, the values (Id, Status, Date, UserId,
		/// ReplySmsId) as attributes or child elements.
		/// </summary>
		public void SetSmsStatusesOnClient(XmlElement xmlSmsData)
		{
			invoke<object>("SetSmsStatusesOnClient", (dm, li) =>
			{
				var docs = new List<EmessageEventDoc>();
				// A null document gives no statuses, but the data manager is still called, with an
				// empty array.
				foreach (var el in (xmlSmsData?.ChildNodes.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>()))
				{
					// A value is looked up first as an attribute, then as a child element, with
					// names compared ignoring case; it is null when neither exists.
					Func<string, string> value = name =>
						el.Attributes.OfType<XmlAttribute>().FirstOrDefault(a => string.Equals(a.LocalName, name, StringComparison.OrdinalIgnoreCase))?.Value
						?? el.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => string.Equals(c.LocalName, name, StringComparison.OrdinalIgnoreCase))?.InnerText;
					// An element without a parsable Id is skipped. The other values are optional
					// and stay unset when they do not parse; Date is parsed in invariant culture.
					if (!Guid.TryParse(value("Id"), out var id))
					{
						continue;
					}
					var doc = new EmessageEventDoc { Id = id, Status = value("Status") };
					if (DateTime.TryParse(value("Date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) doc.Date = date;
					if (int.TryParse(value("UserId"), out var userId)) doc.UserId = userId;
					if (Guid.TryParse(value("ReplySmsId"), out var replyId)) doc.ReplySmsId = replyId;
					docs.Add(doc);
				}
				dm.SetSmsStatusesOnClient(li.AisDbId, docs.ToArray());
				return null;
			});
		}

		/// <summary>
		/// Messages (SMS) of the appointments with patients from <paramref name="datumOd"/> to <paramref name="datumDo"/> in all calendars,
		/// as the SMS component's document.
		/// </summary>
		public XmlElement GetSchedulledMessages(string datumOd, string datumDo)
		{
			return invokeG2("GetSchedulledMessages", (dm, superior, adaptor) =>
			{
				// Both limits are days, and the end day is included.
				var from = parseDate(datumOd);
				var to = parseDate(datumDo);
				var segments = new List<DateSegmentRef>();
				// One segment per calendar and day. Example: 2 calendars over 3 days give 6
				// segments, while an end before the start gives none.
				foreach (var calendar in dm.GetCalendars())
				{
					for (var day = from; day <= to; day = day.AddDays(1))
					{
						segments.Add(new DateSegmentRef(calendar.Id, day));
					}
				}
				// Only appointments that are not canceled and have at least one patient get
				// messages.
				var apps = dm.GetAppointments(segments.ToArray(), dm.LoginInfo.AisUserId, false)
					.Where(a => !a.Canceled && a.Patients != null && a.Patients.Count > 0).ToArray();
				var toolbox = new SmsToolbox(new SmsToolboxParent(dm.LoginInfo, superior, dm), null);
				// The messages are built as for newly created appointments.
				return toolbox.BuildSmsXml(apps, SmsForActionTypeEnum.CreateApp, true).DocumentElement;
			});
		}

		private static DateTime parseDate(string value)
		{
			// Exact formats are tried first (compact digits, ISO with dashes, day.month.year).
			// Anything else goes to a general invariant parse, which throws FormatException when
			// the text is not a date. The time part is dropped.
			if (DateTime.TryParseExact(value, new[] { "yyyyMMdd", "yyyy-MM-dd", "d.M.yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
			{
				return date.Date;
			}
			return DateTime.Parse(value, CultureInfo.InvariantCulture).Date;
		}

		public void Ping()
		{
			// Does no work besides tracing, so it answers without touching the database.
			traceIn("Ping");
			traceOut("Ping");
		}

		public ServiceScript[] GetServiceScripts()
		{
			return invoke("GetServiceScripts", (dm, li) => dm.GetServiceScripts());
		}

		public int ExecuteServiceScript(ServiceScript script)
		{
			return invoke("ExecuteServiceScript", (dm, li) => dm.ExecuteServiceScript(script));
		}

		/// <summary>
		/// msql.svc: runs a routine of the service by name. Routines: "Ping" (result true), "GetValueFromManifest" (v1 property, value
		/// into v2), "SetValueInManifest" (v1 property, v2 value).
		/// </summary>
		public object NetDo(string routine, ref object v1, ref object v2, ref object v3, ref object v4, ref object v5, ref object v6, ref object v7, ref object v8,
			ref object v9, ref object v10, ref object v11, ref object v12, ref object v13, ref object v14, ref object v15, ref object v16)
		{
			traceIn("NetDo", routine);
			object result;
			switch (routine)
			{
				case "Ping":
					// Ping succeeds without a database connection.
					result = true;
					break;
				case "GetValueFromManifest":
					{
						var property = Convert.ToString(v1);
						// The value comes back through v2; v3 to v16 are never changed.
						v2 = invoke("NetDo.GetValueFromManifest", (dm, li) => dm.GetValueFromManifest(property, false));
						result = true;
					}
					break;
				case "SetValueInManifest":
					// Goes through the public method, so the cached manifest value is revoked as
					// well.
					SetPropertyValueInManifest(Convert.ToString(v1), Convert.ToString(v2));
					result = true;
					break;
				default:
					// Any other routine name is refused with a FaultException and is not traced
					// out.
					throw new FaultException(string.Format("Neznámá rutina '{0}'.", routine));
			}
			traceOut("NetDo", routine, result);
			return result;
		}

		#endregion

		#region background parents (calls without a client: the database is given)

		private T invokeDb<T>(string operation, Guid dbid, Func<DataManagerServerImpl, ILoginInfoServerSide2, T> call)
		{
			traceIn(operation, dbid);
			T result;
			// No client call stands behind these methods: the login info is built for the given
			// database, and each call gets a fresh random connection id.
			var li = backgroundLoginInfo(dbid);
			using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(dbid), Guid.NewGuid().ToString("N"), cache))
			{
				result = call(createIDataManagerServer(db, li), li);
			}
			traceOut(operation, dbid);
			return result;
		}

		public ClickDocPatient[] GetClickDocPatients(Guid dbid, string[] patAisIds)
		{
			return invokeDb("GetClickDocPatients", dbid, (dm, li) => dm.GetClickDocPatients(patAisIds));
		}

		public bool ClickDocActivePatientsExist(Guid dbid)
		{
			return invokeDb("ClickDocActivePatientsExist", dbid, (dm, li) => dm.ClickDocActivePatientsExist());
		}

		public Patient[] GetPatients(Guid dbid, string searchFragment, string lastPatientName, int number, bool direction)
		{
			// Both the data manager and G2 are bound to the given database, and the background
			// login info is passed to the adaptor.
			return invokeDb("GetPatients(db)", dbid, (dm, li) => withG2(dbid, li, dm, (superior, adaptor) => adaptor.GetPatients(searchFragment, lastPatientName, number, direction, li)));
		}

		public Patient[] GetPatientsInfoVector(Guid dbid, string[] patientId)
		{
			return invokeDb("GetPatientsInfoVector", dbid, (dm, li) => withG2(dbid, li, dm, (superior, adaptor) => adaptor.GetPatientsInfoVector(patientId, li)));
		}

		public Patient[] GetUpdatedPatients(Guid dbid, DateTime refDateTime, bool bypassG2CapabilitiesCache)
		{
			return invokeDb("GetUpdatedPatients", dbid, (dm, li) => withG2(dbid, li, dm, (superior, adaptor) => adaptor.GetUpdatedPatients(refDateTime, li, bypassG2CapabilitiesCache)));
		}

		public bool G2procIsAvailable(Guid dbid)
		{
			return invokeDb("G2procIsAvailable", dbid, (dm, li) => withG2(dbid, li, dm, (superior, adaptor) => adaptor.TryG2procIsAvailable(li)));
		}

		public string GetPatientIdByRc(Guid dbid, string patientRc)
		{
			return invokeDb("GetPatientIdByRc(db)", dbid, (dm, li) => withG2(dbid, li, dm, (superior, adaptor) => adaptor.GetPatientIdByRc(patientRc)));
		}

		#endregion
	}
}
