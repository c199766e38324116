/*
 * Holds an activity with a label and an enabled flag, turns it into a database row in
 * GetTableDescription's column order, and defines identity by ID alone.
 */
using System;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class EsActivityDef
    {
        public EsActivityDef()
        {
        }
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public string Label { get; set; }

        public static string[] GetTableDescription()
        {
            return new string[] { "id", "label", "is_enabled" };
        }

        /// <summary>
        /// Creates Database recors (row)
        /// </summary>
        /// <returns></returns>
        public object[] CreateDbRecord()
        {
            object[] arr = new object[GetTableDescription().Length];
            arr[0] = ID;
            // A null label is stored as an empty string.
            arr[1] = Label ?? string.Empty;
            arr[2] = IsEnabled;

            return arr;
        }

        /// <summary>
        /// Two instances with the same ID are equal whatever their Label or IsEnabled. GetHashCode
        /// uses the same ID, so hash-based sets and dictionaries keep one entry per ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equals = false;
            var recObj = obj as EsActivityDef;
            if (recObj != null)
            {
                equals = this.ID.Equals(recObj.ID);
            }

            return equals;
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
