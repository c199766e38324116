/*
 * Holds a user's own activity, serialized as a WCF data contract and flattened into a row for the
 * calendar cache database. It can be seeded from a GlobalActivityDef, copying its recommended
 * duration, label and note, and it keeps a reference to that definition whose ID becomes the
 * global_activity_id column. GetTableDescription names the seven columns, and CreateDbRecord fills
 * an array of the same length in the same order.
 */
using System;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class UserActivityDef
    {
        public UserActivityDef()
        {

        }

        /// <summary>
        /// With a null globalAct every member keeps its default, so Duration is 0 and
        /// GlobalActivityID is Guid.Empty; ID is never set here.
        /// </summary>
        public UserActivityDef(GlobalActivityDef globalAct)
        {
            if (globalAct != null)
            {
                GlobalActivity = globalAct;

                Duration = globalAct.RecommendedDuration;
                Label = globalAct.Label;
                Note = globalAct.Note;
            }
        }

        #region Domain object

        [DataMember]
        public int Duration { get; set; }
        [DataMember]
        public GlobalActivityDef GlobalActivity { get; set; }
        /// <summary>
        /// Not a DataMember; it is derived on each read and is Guid.Empty when no global activity
        /// is linked.
        /// </summary>
        public Guid GlobalActivityID
        {
            get
            {
                Guid guid = Guid.Empty;
                if (GlobalActivity != null)
                {
                    guid = GlobalActivity.ID;
                }
                return guid;
            }
        }
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public string Label { get; set; }
        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public string OwnerUserID { get; set; }
        [DataMember]
        public ActivityState State { get; set; }

        #endregion

        #region CalendarContainerCache DB support

        public static string[] GetTableDescription()
        {
            return new string[]
                {                
                    "id",
                    "global_activity_id",
                    "user_id",
                    "label",
                    "duration",
                    "note",
                    "state"
                };
        }

        /// <summary>
        /// Positions 0 to 6 must follow GetTableDescription's column order. A null Label or Note
        /// becomes an empty string, while OwnerUserID is written as it is, null included.
        /// </summary>
        public object[] CreateDbRecord()
        {
            object[] dbRecord = new object[GetTableDescription().Length];

            dbRecord[0] = this.ID;
            dbRecord[1] = this.GlobalActivityID;
            dbRecord[2] = this.OwnerUserID;
            dbRecord[3] = this.Label ?? string.Empty;
            dbRecord[4] = this.Duration;
            dbRecord[5] = this.Note ?? string.Empty;
            dbRecord[6] = this.State;

            return dbRecord;
        }
        #endregion

        public override string ToString()
        {
            return Label;
        }
    }
}
