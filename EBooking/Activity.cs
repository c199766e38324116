/*
 * Combines a global activity definition with an optional user definition. The global values are
 * copied at construction; the user definition, when given, is wrapped in a UserActivity that
 * GetDuration consults.
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBooking
{
    public class Activity
    {
        public Activity(GlobalActivityDef globalAct, UserActivityDef userAct)
        {
            this.ID = globalAct.ID;
            this.Label = globalAct.Label;
            this.Color = globalAct.Color;
            this.IsNoPatEvent = globalAct.IsNoPatEvent;
            this.ColorEvent = globalAct.ColorEvent;
            this.Note = globalAct.Note;
            this.RecommendedDuration = globalAct.RecommendedDuration;

            if (userAct != null)
            {
                this.UserActivityOverload = new UserActivity(userAct);
            }
        }

        public AppointmentFace Color { get; set; }

        public AppointmentFace ColorEvent { get; set; }

        public Guid ID { get; set; }

        public bool IsNoPatEvent { get; set; }

        public string Label { get; set; }

        public string Note { get; set; }

        public int RecommendedDuration { get; set; }

        public UserActivity UserActivityOverload { get; set; }

        /// <summary>
        /// A UserDuration of zero or more replaces RecommendedDuration, and a negative one keeps
        /// it. For example, RecommendedDuration 30 with UserDuration 15 gives 15, with -1 gives 30,
        /// and with 0 gives 0.
        /// </summary>
        public int GetDuration()
        {
            var d = RecommendedDuration;
            if (this.UserActivityOverload != null && this.UserActivityOverload.UserDuration >= 0)
            {
                d = this.UserActivityOverload.UserDuration;
            }
            return d;
        }
    }
}
