using System ;
using System.Collections ;
using System.Collections.Generic ;
using System.ServiceModel ;
using System.ServiceModel.Web ;
using System.Xml ;
using System.Xml.Linq ;
using System.Web ;
using System.Linq ;
using System.Collections.Concurrent ;

using cz.valvivex.com.EBooking ;
using EBooking.EServices ;

namespace EBookingServer {
    public partial class WHDataManagerServerImpl : IEServicesWHDataManager {
        // Decompiler closure fragments (gk, gt) referring to members and the anonymous type "an" that exist nowhere: kept out of the build.
#if WHMANAGER_DECOMPILED_CLOSURES
        #region avh
         
        
        private sealed partial class gk {
            	internal DaySegmentDef avh(TimeSegmentDef ts) {
                	GlobalActivityDef globalActivityByTimeSegmnet = avd.avb.ava.GetGlobalActivityByTimeSegmnet(avd.avb.oldWHActivities, ts);
                	IEnumerable<GlobalActivityDef> enumerable = ((globalActivityByTimeSegmnet == null) ? new GlobalActivityDef[0] : new GlobalActivityDef[1]
                	{
                    		globalActivityByTimeSegmnet
                	});
                	enumerable = enumerable.Union(currentCalendarActs);
                	return new DaySegmentDef(Guid.NewGuid(), ts.BeginTime, ts.EndTime, ts.Type, ts.Color)
                	{
                    		PrimaryActivityGroup = new ActivityGroup(Guid.NewGuid(), string.Empty, enumerable.ToArray())
                	};
            	}
		}

        #endregion avh
        #region an
        private sealed class gt {
            public WHRuleDef whRuleToUpdate;

            internal IEnumerable<an<string, Guid, Guid, DayOfWeekInIdentifier, Guid, TimeSpan, TimeSpan>> avx(DayDefinition dd) {
                return from ds in dd.DaySegments
                       select new an<string, Guid, Guid, DayOfWeekInIdentifier, Guid, TimeSpan, TimeSpan>(whRuleToUpdate.UserID, whRuleToUpdate.CalendarId, dd.ID, dd.DayOfWeek, ds.ID, ds.StartTime, ds.EndTime);
            }
        }
        #endregion an
#endif
    }
    class WHExceptionEqualityComparer : IEqualityComparer<WHExceptionDef> {

#region IEqualityComparer< WHExceptionDef > Members

public bool Equals( WHExceptionDef x, WHExceptionDef y ) {
  var ret = false;
  if (null != x && null != y) {
    ret = x.Id == y.Id;
  }
  
  return ret;
}

public int GetHashCode( WHExceptionDef obj ) {
  return obj.Id.GetHashCode();
}

#endregion
	}
    public class WHHelper {
        /// <summary>
        /// TN WH aktivit skupin aktivit.
        /// </summary>
        public const string ActivityGroupsActivities_TableName = "wh_activity_groups_global_activities";

        /// <summary>
        /// TN skupin aktivit
        /// </summary>
        public const string ActivityGroups_TableName = "wh_activity_groups";
        /// <summary>
        /// TN clickdoc atributu aktivit
        /// </summary>
        public const string ClickDocActivities_TableName = "wh_clickdoc_activities";
        public const string ClickDocAppointments_TableName = "appointment_clickdoc";
        public const string ClickDocHolidays_TableName = "holidays_clickdoc";
        public const string ClickDocInfo_TableName = "clickdoc_info";
        public const string ClickDocPatients_TableName = "clickdoc_patients";

        /// <summary>
        /// TN Definice dne
        /// </summary>
        public const string DayDefinitions_TableName = "wh_day_definitions";
        /// <summary>
        /// TN segmentu dne
        /// </summary>
        public const string DaySegments_TableName = "wh_day_segments";

        /// <summary>
        /// TN ES aktivit
        /// </summary>
        public const string EsActivities_TableName = "wh_es_activities";
        /// <summary>
        /// TN WH aktivit globalnich a ES aktivit.
        /// </summary>
        public const string GlobalActivitiesEsActivities_TableName = "wh_global_activities_es_activities";


        /// <summary>
        /// TN Globalnich aktivit
        /// </summary>
        public const string GlobalActivities_TableName = "wh_global_activities";

        /// <summary>
        /// TN Pracovni doby
        /// </summary>
        public const string Rules_TableName = "wh_rules";

        /// <summary>
        /// TN uzivatelskych aktivit
        /// </summary>
        public const string UserActivities_TableName = "wh_user_activities";

        /// <summary>
        /// TN Kalendaru
        /// </summary>
        public const string UsersCalendars_TableName = "wh_users_calendars";

        /// <summary>
        /// TN zdroju pro okruhy uzivatelskych vyjimek
        /// </summary>
        public const string WHExceptionSources_TableName = "wh_exceptions_sources";
        /// <summary>
        /// TN okruhu uzivatelskych vyjimek.
        /// </summary>
        public const string WHExceptions_TableName = "wh_exceptions";

        /// <summary>
        /// informace o potvrzeni provadějícího v rámci eSexu
        /// </summary>
        public const string ParticipationConfirmed_TableName = "participat_confirm";

    }

    /// <summary>
    /// Comparer pro porovnava ES aktivit.
    /// </summary>
    public class XElementActivityComaparer : IEqualityComparer<System.Xml.Linq.XElement> {
        #region IEqualityComparer<XElement> Members

        public bool Equals( XElement x, XElement y ) {
            return x.Element( "label" ).Value == y.Element( "label" ).Value &&
                x.Element( "duration" ).Value == y.Element( "duration" ).Value &&
                x.Element( "color" ).Value == y.Element( "color" ).Value ;
        }

        public int GetHashCode( XElement obj ) {
            return (obj.Element( "label" ).Value +
                obj.Element( "duration" ).Value +
                obj.Element( "color" ).Value).GetHashCode() ;
        }

        #endregion
    }


}
