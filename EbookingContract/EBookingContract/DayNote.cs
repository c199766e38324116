/*
 * A serializable note for one calendar day that converts to and from database row arrays ordered
 * like GetTableDescription's columns.
 */
using System;
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DayNote
    {

        public DayNote() { }
               
        /// <summary>
        /// Needs at least two elements: rec[0] is parsed by DateTime.Parse in the current culture
        /// and rec[1] becomes the note. A null element throws.
        /// </summary>
        public DayNote(object[] rec):this()
        {
            Date = DateTime.Parse(rec[0].ToString());
            Note = rec[1].ToString();
        }
                
        public DayNote(DayNote dayNote):this()
        {
            this.Date = dayNote.Date;
            this.Note = dayNote.Note;
        }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string Note { get; set; }

        public static string[] GetTableDescription()
        {
            return new string[]
            {
                "date",
                "note",
                "active"
            };
        }

        /// <summary>
        /// Values line up with GetTableDescription. Date.Date drops the time part, and the third
        /// column is always true.
        /// </summary>
        public object[] CreateDbRecord()
        {
            return new object[]
            {
                Date.Date,
                Note,
                true
            };
        }

        public override string ToString()
        {
            return string.Format(@"DayNote:{0},{1}", Date, Note);
        }
    }
}
