/*
 * Declares the host services a working-hours data manager relies on: cache and login, plus reads
 * and writes for calendars, working-hour rules and exceptions, and user working-hours info. It
 * also covers activities at user, global, eServices and ClickDoc level, activity groups, holidays,
 * manifest values and appointments. Several getters come in pairs, one taking an array of related
 * definitions and one taking none.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace EBookingServer
{
  public interface IWHDataManagerParent
	{
		IEBookingCache Cache { get; }
		valvivex.lib.service.ILoginInfoServerSide2 LoginInfo { get; }
		void AddCalendarToUserCalendars(string userid, Guid calenid);
		/// <summary>
		/// Builds a rule from one calendar, user, start date and rule type, and returns it.
		/// </summary>
		WHRuleDef CreateWHRule(Guid calenidarID, string userID, DateTime startDate, WHRuleType type);
		void DeleteActivityGroup(Guid groupid);
		void DeleteEsActivity(Guid esActivityID);
		void DeleteGlobalActivity(Guid globalActivityID);
		void DeleteUserActivity(Guid activityID);
		/// <summary>
		/// Takes the planning sources next to the exception, as SetWHException does.
		/// </summary>
		void DeleteWHException(WHExceptionDef wHExceptionDef, PlanningSource[] sources);
		void DeleteWholeWorkingHours();
		void DeleteWHRule(Guid ruleId);
		ActivityType[] GetActivityTypes(Guid calenId, bool noPatActivity);
		TimeSegmentDef[] GetAllActiveTimeSegmentsFromAllCalendars();
		ActivityType[] GetAllActivityTypes(bool noPatActivities);
		/// <summary>
		/// includeDeletedApps is a nullable bool, so it has three states: true, false and null.
		/// </summary>
		Appointment[] GetAppointments(DateSegmentRef[] dateSegments, int aisUserId, bool? includeDeletedApps);
		Calendar[] GetCalendars(Guid dbid);
		CalendarWHDef GetCalendarWHDefinition(Guid calendarId);
		Guid[] GetCalendarWHDefinitionIDsByUser(string userid);
		ClickDocActivityDef[] GetClickDocActivities(GlobalActivityDef[] globalActivities);
		ClickDocActivityDef[] GetClickDocActivities();
		EsActivityDef[] GetEsActivities();
		GlobalActivityDef[] GetGlobalActivities(EsActivityDef[] esActivities);
		GlobalActivityDef[] GetGlobalActivities();
		GlobalActivityDef[] GetGlobalActivitiesByEsActivity(EsActivityDef esActivity);
		ActivityGroup[] GetGlobalActivityGroups(GlobalActivityDef[] globalactivities);
		List<EbookingContract.ESERVICES.Holiday> GetHolidaysFromDb(string vxinstitutionId);
		UserActivityDef[] GetUserActivities(string userid, GlobalActivityDef[] globalActivities);
		UserActivityDef[] GetUserActivitiesByGlobalActivity(Guid globalActId);
		UserWHInfoDef[] GetUserWHInfo(User[] users);
		string GetValueFromManifest(string name, bool usecache);
		/// <summary>
		/// The sources dictionary is keyed by string.
		/// </summary>
		WHExceptionDef[] GetWHExceptions(Guid sourceID, Dictionary<string, PlanningSource> sources);
		WHRuleDef GetWHRule(Guid ruleid);
		/// <summary>
		/// Returns nothing; segments are written into the caller's Queue&lt;TimeSegment&gt;, so the
		/// caller supplies and owns the queue.
		/// </summary>
		void GetWorkingHoursForDateSegmentRef(DateSegmentRef ds, Queue<TimeSegment> result);
		void RemoveCalendarFromUserCalendars(string userid, Guid calenid);
		ActivityGroup SetActivityGroup(ActivityGroup userActivity);
		void SetClickDocActivity(ClickDocActivityDef clickDocActivity);
		void SetEsActivity(EsActivityDef esActivity);
		void SetGlobalActivity(GlobalActivityDef activity);
		void SetUserActivity(UserActivityDef uadefs);
		void SetUserWHInfo(UserWHInfoDef userinfo);
		void SetValueInManifest(string propertyname, string value);
		void SetWHException(WHExceptionDef whexception, PlanningSource[] sources);
		/// <summary>
		/// Takes both the original and the new rule, in the same way SetWorkingHoursDefs takes new
		/// and original definition lists.
		/// </summary>
		void SetWHRule(WHRuleDef origRule, WHRuleDef newRule);
		/// <summary>
		/// Passes the AIS database id, AIS user id, compName and clientId together with the two
		/// lists.
		/// </summary>
		void SetWorkingHoursDefs(List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs, Guid aisDbId, int aisUserId, string compName, string clientId);

	}
}
