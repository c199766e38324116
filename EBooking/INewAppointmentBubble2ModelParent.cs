/*
 * Parent of the new-appointment bubble, extending the activity type search parent. It provides
 * display flags, ClickDoc calendars and the active activity. It also offers activity, calendar,
 * category and appointment lookups, plus two calls that write global activities.
 */
namespace EBooking {
    public interface INewAppointmentBubble2ModelParent : EBooking.IActivityTypesSearchModelParent {
        EBooking.Activity ActiveActivity { get; }
        System.Nullable<bool> DisplayOnlySelActionWH { get; }
        bool SearchInCtlCategory { get; }
        System.Nullable<bool> ShowActivityByCategory { get; }
        bool ShowPatientActivityCount { get; }
        bool ShowAppNotifyByClickDoc { get; }
        System.Guid[] ClickDocCalendars { get; }
        /// <summary>
        /// Adds a global activity to a rule day segment identified by calendar, rule id, user, date
        /// and begin time.
        /// </summary>
        void AddGlobalActivityToRuleDaysegment(System.Guid calendarid, System.Guid ruleid, string userid, System.DateTime dateTime, System.TimeSpan begintime, cz.valvivex.com.EBooking.GlobalActivityDef globalact);
        EBooking.Activity[] GetActivities(System.Guid[] activityIDs, string userid);
        System.IObservable<cz.valvivex.com.EBooking.AppointmentCli[]> GetAppointmentsByXmlObservable(System.Xml.XmlElement xmlParam);
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Calendar> GetCalendars(bool activeOnly);
        System.Collections.Generic.List<cz.valvivex.com.EBooking.Category> GetCategories();
        void SetGlobalActivity(cz.valvivex.com.EBooking.GlobalActivityDef globalAct);
    }
}
