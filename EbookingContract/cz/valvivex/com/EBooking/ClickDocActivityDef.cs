/*
 * Links a GlobalActivityDef to an external string identifier with enabled and sync flags, and
 * flattens it into a database row in the column order GetTableDescription gives.
 */
using System;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ClickDocActivityDef
    {
        public ClickDocActivityDef()
        {

        }

        [DataMember]
        public string ClickDocID { get; set; }


        [DataMember]
        public GlobalActivityDef GlobalActivity { get; set; }

        /// <summary>
        /// This is not a data member: it is derived from GlobalActivity on each read and is null
        /// when no activity is attached, so it is never serialized separately from that object.
        /// </summary>
        public Guid? GlobalActivityID
        {
            get
            {
                Guid? guid = null;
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
        public bool IsEnabled { get; set; }

        [DataMember]
        public bool IsSync { get; set; }

        public static string[] GetTableDescription()
        {
            return new string[] { "id", "global_activity_id", "clickdoc_id", "is_enabled", "is_sync" };
        }

        /// <summary>
        /// Creates Database recors (row)
        /// </summary>
        /// <returns></returns>
        public object[] CreateDbRecord()
        {
            object[] arr = new object[GetTableDescription().Length];
            arr[0] = ID;
            // Stores a boxed null Guid? when no global activity is linked.
            arr[1] = GlobalActivityID;
            // A missing external id is written as an empty string instead of null.
            arr[2] = ClickDocID ?? string.Empty;

            arr[3] = IsEnabled;
            arr[4] = IsSync;

            return arr;
        }

        public override string ToString()
        {
            return ID.ToString();
        }
    }
}
