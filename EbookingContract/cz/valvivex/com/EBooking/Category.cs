/*
 * Holds an appointment category, made of an integer id, a label and three color strings, as a data
 * contract. The record constructor reads a row laid out as GetTableDescription lists it.
 * CreateDbRecord writes a row back in that order, with nulls turned into empty strings.
 * CrearteChangeRec logs the fields that differ from an earlier copy, and GetDefaultCateries
 * produces the starting set of categories.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class Category
    {
        public Category() { }

        public Category(object[] rec)
            : this()
        {
            // The id is parsed from the slot's text, so an int or a numeric string both work. Any
            // other text throws FormatException.
            Id = int.Parse(rec[(int)E_REC.ID].ToString());
            AppointmentBackgroundColor = rec[(int)E_REC.APP_BACKGROUND_COLOR].ToString();
            AppointmentFrameColor = rec[(int)E_REC.APP_FRAME_COLOR].ToString();
            AppointmentTextColor = rec[(int)E_REC.APP_TEXT_COLOR].ToString();
            Label = rec[(int)E_REC.LABEL].ToString();
        }

        public Category(Category categ)
            : this()
        {
            Id = categ.Id;
            AppointmentBackgroundColor = categ.AppointmentBackgroundColor;
            AppointmentFrameColor = categ.AppointmentFrameColor;
            AppointmentTextColor = categ.AppointmentTextColor;
            Label = categ.Label;
        }

        [DataMember()]
        public string AppointmentBackgroundColor { get; set; }

        [DataMember()]
        public string AppointmentFrameColor { get; set; }

        [DataMember()]
        public string AppointmentTextColor { get; set; }

        [DataMember()]
        public int Id { get; set; }

        [DataMember()]
        public string Label { get; set; }

        /// <summary>
        /// With extendOnly false, returns ids 0 to 29 with the base label, where id 0 has the bare
        /// word and id 5 has the word plus " 5". These are followed by ids 100 to 129 with empty
        /// labels, 60 entries in all. With extendOnly true, only the 30 blank ids from 100 appear.
        /// Every color is an empty string.
        /// </summary>
        public static List<Category> GetDefaultCateries(bool extendOnly)
        {
            List<Category> retval = new List<Category>();
            if (!extendOnly)
            {
                for (int i = 0; i < 30; i++)
                {
                    Category newcat = new Category();
                    newcat.Id = i;
                    newcat.Label = "Vyšetření";
                    if (i > 0)
                        newcat.Label += " " + i;
                    newcat.AppointmentBackgroundColor = "";
                    newcat.AppointmentFrameColor = "";
                    newcat.AppointmentTextColor = "";
                    retval.Add(newcat);
                }
            }

            for (int i = 100; i < 130; i++)
            {
                Category newcat = new Category();
                newcat.Id = i;
                newcat.Label = "";
                newcat.AppointmentBackgroundColor = "";
                newcat.AppointmentFrameColor = "";
                newcat.AppointmentTextColor = "";
                retval.Add(newcat);
            }

            return retval;
        }


        public static string[] GetTableDescription()
        {
            return (new string[] {
                                    "id",
                                    "app_bckgr_color",
                                    "app_frame_color",
                                    "app_text_color",
                                    "label"});
        }

        /// <summary>
        /// Appends "Field=value|" for each color or label that differs, writing prev's value. For
        /// example, Label "X" here and "Y" in prev gives "Label=Y|". Id is not compared, and
        /// matching objects give an empty string.
        /// </summary>
        public string CrearteChangeRec(Category prev)
        {
            string retval = "";
            if (AppointmentBackgroundColor != prev.AppointmentBackgroundColor) retval += "AppointmentBackgroundColor=" + prev.AppointmentBackgroundColor + "|";
            if (AppointmentFrameColor != prev.AppointmentFrameColor) retval += "AppointmentFrameColor=" + prev.AppointmentFrameColor + "|";
            if (AppointmentTextColor != prev.AppointmentTextColor) retval += "AppointmentTextColor=" + prev.AppointmentTextColor + "|";
            if (Label != prev.Label) retval += "Label=" + prev.Label + "|";

            return retval;

        }

        public object[] CreateDbRecord()
        {
            // Nulls become empty strings so that every column gets a value, and Id is written as
            // text.
            return (new object[] { 
                                    this.Id.ToString(),
                                    this.AppointmentBackgroundColor == null ? "" : this.AppointmentBackgroundColor,
                                    this.AppointmentFrameColor == null ? "" : this.AppointmentFrameColor,
                                    this.AppointmentTextColor == null ? "" : this.AppointmentTextColor,
                                    this.Label == null ? "" : this.Label });
        }

        /// <summary>
        /// Gives the id and label joined by a space, for example "100 " for a blank default
        /// category.
        /// </summary>
        public override string ToString()
        {
            return Id.ToString() + " " + Label;
        }

        /// <summary>
        /// These are record positions in GetTableDescription's column order.
        /// </summary>
        private enum E_REC
        {
            ID = 0,
            APP_BACKGROUND_COLOR,
            APP_FRAME_COLOR,
            APP_TEXT_COLOR,
            LABEL
        }

    }
}
