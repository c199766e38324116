/*
 * Copies the owner id, activity id and duration from an activity definition into settable
 * properties.
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBooking
{
    public class UserActivity
    {
        public UserActivity(UserActivityDef userAct) {
            UserID = userAct.OwnerUserID;
            UserActivityID = userAct.ID;
            UserDuration = userAct.Duration;
        }

        public Guid UserActivityID { get; set; }
        
        public int UserDuration { get; set; }

        public string UserID { get; set; }
    }
}
