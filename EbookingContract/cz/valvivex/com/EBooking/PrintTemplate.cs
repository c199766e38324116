/*
 * Stores a print template with its label, owner, print mode and text. It goes out as a data
 * contract and is stored as a five-column database row.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PrintTemplate
    {
        public const string DEFAULT_TEMPLATE_LABEL = "VALVIVEX šablona";

        public PrintTemplate()
        {
        }

        [DataMember()]
        public Guid ID { get; set; }

        [DataMember()]
        public bool IsFavouriteGlobally { get; set; }

        [DataMember()]
        public bool IsFavouriteOnComputer { get; set; }

        [DataMember()]
        public string Label { get; set; }

        [DataMember()]
        public string OwnerID { get; set; }

        [DataMember()]
        public string Template { get; set; }

        [DataMember()]
        public PrintPlanModeEnum Type { get; set; }

        public static string[] GetTableDescription()
        {
            return (new string[] {
                                    "id",
                                    "userid",
                                    "label",
                                    "print_type",
                                    "template"});
        }

        /// <summary>
        /// The array length follows GetTableDescription, but the positions are filled by hand and
        /// must match its order. ID and Type go in as a boxed Guid and a boxed enum, and neither
        /// favourite flag has a column.
        /// </summary>
        public object[] CreateDbRecord()
        {
            object[] rec = new object[GetTableDescription().Length];

            rec[0] = this.ID;
            rec[1] = this.OwnerID;
            rec[2] = this.Label;
            rec[3] = this.Type;
            rec[4] = this.Template;

            return rec;
        }

        /// <summary>
        /// Serializes every public property to JSON with Newtonsoft.Json, including the full
        /// template text.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

    }
}
