/*
 * Holds a labelled group of GlobalActivityDef items and turns it into display text or a database
 * row. Both text members rely on GlobalActivityDef.ToString, which returns each activity's Label.
 * A group holding activities labelled A and B therefore yields A and B on separate lines from
 * ActivitiesLabel, and "Činnosti: A, B" from ToString. With no activities, both give an empty
 * string.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    /// <summary>
    /// Represents list of activities
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ActivityGroup
    {
        public ActivityGroup()
        {
            // Starts with an empty array rather than null, but the three-argument constructor can
            // still store null, so the readers below check for both null and empty.
            Activities = new GlobalActivityDef[] { };
        }

        public ActivityGroup(Guid id, string label, GlobalActivityDef[] activities)
        {
            GroupID = id;
            Label = label;
            Activities = activities;
        }

        [DataMember]
        public GlobalActivityDef[] Activities { get; set; }

        /// <summary>
        /// Returns labels of activities
        /// </summary>
        public string ActivitiesLabel
        {
            get
            {
                string act = string.Empty;
                if (Activities != null && Activities.Count() > 0)
                {
                    // string.Join calls ToString on each activity, so every line is that
                    // activity's Label.
                    act = string.Join(Environment.NewLine, Activities.ToList());
                }

                return act;
            }
        }

        [DataMember]
        public Guid GroupID { get; set; }

        [Bindable(true)]
        [DataMember]
        public string Label { get; set; }

        public static string[] GetTableDescription()
        {
            // The column order matches the indexes CreateDbRecord fills.
            return new string[] { "id", "user_id", "label" };
        }

        public ActivityGroup Copy(bool emptyGuid)
        {
            // The copy holds the same Activities array reference, so replacing an element through
            // one group shows in the other; emptyGuid gives the copy Guid.Empty as its id.
            return new ActivityGroup(emptyGuid ? Guid.Empty : GroupID, Label, Activities);
        }

        /// <summary>
        /// Creates Database recors (row)
        /// </summary>
        /// <returns></returns>
        public object[] CreateDbRecord()
        {
            var arr = new object[GetTableDescription().Length];

            // Index 1, the user_id column, is left null here.
            arr[0] = GroupID;
            arr[2] = Label;

            return arr;
        }

        public override string ToString()
        {
            var activity = string.Empty;
            if (Activities != null && Activities.Count() > 0)
            {
                if (Activities != null && Activities.Count() > 0)
                {
                    activity = "Činnosti: " + string.Join(", ", Activities.ToList());
                }
            }

            return activity;
        }
    }
}
