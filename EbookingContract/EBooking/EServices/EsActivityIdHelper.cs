/*
 * Builds and splits composite ids made of an activity id, an underscore and a user id.
 */
using System;
using cz.valvivex.com.EBooking;

namespace EBooking.EServices
{
    public static class EsActivityIdHelper
    {
        public static Guid GetActivityGuid(string esActivityComplexId)
        {
            Guid res = Guid.Empty;
            if (! string.IsNullOrWhiteSpace(esActivityComplexId))
            {
                // A missing or non-GUID first part leaves Guid.Empty.
                Guid.TryParse(esActivityComplexId.Split('_')[0], out res);
            }
            
            return res;
        }

        public static string GetActivityUserId(string esActivityComplexId)
        {
            // Null throws; "g_u" gives "u", but no underscore or a second underscore gives an
            // empty string.
            return esActivityComplexId.Split('_').Length == 2
                ? esActivityComplexId.Split('_')[1]
                : string.Empty;
        }

        public static string GetEsActivityId(GlobalActivityDef activity, string userId)
        {
            return $"{activity.ID}_{userId}";
        }
    }
}
