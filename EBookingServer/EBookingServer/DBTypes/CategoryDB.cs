/*
 * Maps a row of ebooking.categories, the colors and label of one appointment category, and
 * supplies the default set of categories. GetCategory converts a row into the contract Category.
 */
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.categories")]
    public class CategoryDB
    {
        public CategoryDB()
        {
        }

        public string app_bckgr_color { get; set; }
        public string app_frame_color { get; set; }
        public string app_text_color { get; set; }
        public int id { get; set; }
        public string label { get; set; }

        public static List<CategoryDB> GetDefaultCateries(bool extendOnly)
        {
            // Builds default rows with empty colors. Unless extendOnly is set, ids 0..29 are
            // labelled "Vyšetření", then "Vyšetření 1" up to "Vyšetření 29"; ids 100..129 with
            // empty labels are always added. So false gives 60 rows and true gives 30.
            List<CategoryDB> res = new List<CategoryDB>();
            if (!extendOnly)
            {
                for (int i = 0; i < 30; i++)
                {
                    CategoryDB newCat = new CategoryDB();
                    newCat.id = i;
                    newCat.label = "Vyšetření";
                    if (i > 0)
                    {
                        newCat.label = newCat.label + " " + i.ToString();
                    }
                    newCat.app_bckgr_color = "";
                    newCat.app_frame_color = "";
                    newCat.app_text_color = "";
                    res.Add(newCat);
                }
            }
            for (int j = 100; j < 130; j++)
            {
                CategoryDB newCat = new CategoryDB();
                newCat.id = j;
                newCat.label = "";
                newCat.app_bckgr_color = "";
                newCat.app_frame_color = "";
                newCat.app_text_color = "";
                res.Add(newCat);
            }

            return res;
        }

        public static string[] GetTableDescription()
        {
            return new[] { "id", "app_bckgr_color", "app_frame_color", "app_text_color", "label" };
        }

        public cz.valvivex.com.EBooking.Category GetCategory()
        {
            // Maps the snake_case columns onto the contract names, e.g. app_bckgr_color to
            // AppointmentBackgroundColor.
            return new cz.valvivex.com.EBooking.Category
            {
                AppointmentBackgroundColor = app_bckgr_color,
                AppointmentFrameColor = app_frame_color,
                AppointmentTextColor = app_text_color,
                Id = id,
                Label = label,
            };
        }

        public override string ToString()
        {
            return id.ToString() + " " + label;
        }
    }
}
