/*
 * Defines an activity with two display colors, a recommended duration, a state and an optional
 * EsActivityDef link, and flattens it into a database row. ToString returns Label, which
 * ActivityGroup uses when joining its activities into text. GlobalActivityDefIDComparer lets
 * collections match definitions by ID alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    /// <summary>
    /// Provides activity definition
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class GlobalActivityDef
    {
        public GlobalActivityDef()
        {

        }

        [DataMember]
        public AppointmentFace Color { get; set; }

        [DataMember]
        public AppointmentFace ColorEvent { get; set; }

        [DataMember]
        public EsActivityDef EsActivity { get; set; }

        [DataMember]
        public Guid ID { get; set; }

        /// <summary>
        /// Returns eServices enabled attribute.
        /// </summary>
        public bool IsEservicesEnabled
        {
            get
            {
                // Gives false when no EsActivityDef is attached, otherwise that object's
                // IsEnabled. Because this is not a data member, it is recomputed on each side
                // rather than sent.
                var eservicEnabled = false;
                if (EsActivity != null)
                {
                    eservicEnabled = EsActivity.IsEnabled;
                }

                return eservicEnabled;
            }
        }

        [DataMember]
        public bool IsNoPatEvent { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public int RecommendedDuration { get; set; }

        [DataMember]
        public ActivityState State { get; set; }

        public static string[] GetTableDescription()
        {
            return new string[] { "id", "label", "recommended_duration", "note", "state", "color", "isevent", "colorevent" };
        }

        /// <summary>
        /// Creates Database recors (row)
        /// </summary>
        /// <returns></returns>
        public object[] CreateDbRecord()
        {
            // EsActivity is not part of the row; only the eight listed columns are filled, in
            // GetTableDescription's order.
            var arr = new object[GetTableDescription().Length];

            arr[0] = ID;
            // Trailing whitespace is trimmed, so "Checkup  " is stored as "Checkup", and a null
            // label becomes an empty string.
            arr[1] = Label == null ? string.Empty : Label.TrimEnd();
            arr[2] = RecommendedDuration;
            arr[3] = Note ?? string.Empty;
            arr[4] = State;

            // Both colors are stored as their ToString text rather than as AppointmentFace values.
            arr[5] = Color.ToString();
            arr[6] = IsNoPatEvent;

            arr[7] = ColorEvent.ToString();

            return arr;
        }

        public override string ToString()
        {
            return Label;
        }
    }


    public class GlobalActivityDefIDComparer : IEqualityComparer<GlobalActivityDef>
    {
        public bool Equals(GlobalActivityDef x, GlobalActivityDef y)
        {
            // Matches by ID only, so two definitions with different labels but the same ID count
            // as one.
            return x.ID == y.ID;
        }

        public int GetHashCode(GlobalActivityDef obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}
