/*
 * One row of the activity search list: an activity with the context it was offered in (time
 * segment, free time block, ...). The list tells whether the row ends a group of one context.
 */
using cz.valvivex.com.EBooking;

namespace EBooking.UserControls
{
    public class ActivityWrapper
    {
        private readonly IActivityWrapperParent parent;

        public ActivityWrapper(Activity activity, ActivityContextType contextType, IActivityWrapperParent parent)
        {
            this.Activity = activity;
            this.ContextType = contextType;
            this.parent = parent;
        }

        public Activity Activity { get; }

        public ActivityContextType ContextType { get; }

        public System.Guid ID => Activity.ID;

        public string Label => Activity.Label;

        public AppointmentFace Color => Activity.Color;

        /// <summary>The row is the last one of its context group (a separator follows it).</summary>
        public bool IsLastInGroup => parent != null && parent.IsActivityLastInGroup(this);
    }
}
