/*
 * Translates a numeric appointment face into color strings and back, using a fixed 30-by-4 table
 * filled once in the constructor. The row index is the face's integer value. The four columns hold
 * the background, border, text and a dark-or-light foreground color. The forward lookups each read
 * one column and fall back to row 0 when the index is outside 0–29 or the checked cell is empty.
 * The reverse lookup scans the background column for an exact match and returns that row as a
 * face, or null.
 */
using System;

namespace EBooking.ClickDoc
{
    public class AppointmentTypeFaceConverter
    {
        /// <summary>
        /// Every lookup below hard-codes its column number, so adding or reordering a column means
        /// changing each method as well as the constructor.
        /// </summary>
        private readonly string[,] Defs = new string[30, 4];

        private const String clickDocFakeDarkColor = "#1F1F1F";
        private const String clickDocFakeLightColor = "#F1F1F1";

        /// <summary>
        /// Every cell of all 30 rows is filled, so for any index 0–29 the emptiness checks in the
        /// lookups pass. A face beyond 29 needs a larger array, otherwise the assignment throws
        /// IndexOutOfRangeException. Column 3 only ever holds one of the two constants above.
        /// </summary>
        public AppointmentTypeFaceConverter()
        {
            Defs[0, 0] = "#B0C4DE"; // BackgroundColor
            Defs[0, 1] = "#8AA7CE"; // BorderColor
            Defs[0, 2] = "#263E5E"; // TextColor
            Defs[0, 3] = clickDocFakeDarkColor; // ForegroundColor

            Defs[1, 0] = "#FFDE6A";
            Defs[1, 1] = "#FFC706";
            Defs[1, 2] = "#8B0000";
            Defs[1, 3] = clickDocFakeDarkColor;

            Defs[2, 0] = "#3E6395";
            Defs[2, 1] = "#304D74";
            Defs[2, 2] = "#CFDBEB";
            Defs[2, 3] = clickDocFakeLightColor;

            Defs[3, 0] = "#FFA500";
            Defs[3, 1] = "#EA9800";
            Defs[3, 2] = "#462E00";
            Defs[3, 3] = clickDocFakeDarkColor;

            Defs[4, 0] = "#B5E61D";
            Defs[4, 1] = "#98C415";
            Defs[4, 2] = "#3F5109";
            Defs[4, 3] = clickDocFakeDarkColor;

            Defs[5, 0] = "#309675";
            Defs[5, 1] = "#2D8A6B";
            Defs[5, 2] = "#FEF3F5";
            Defs[5, 3] = clickDocFakeLightColor;

            Defs[6, 0] = "#6495ED";
            Defs[6, 1] = "#447EEA";
            Defs[6, 2] = "#FEF3F5";
            Defs[6, 3] = clickDocFakeLightColor;

            Defs[7, 0] = "#990000";
            Defs[7, 1] = "#990E2A";
            Defs[7, 2] = "#FEF3F5";
            Defs[7, 3] = clickDocFakeLightColor;

            Defs[8, 0] = "#8E4585";
            Defs[8, 1] = "#9B6F9A";
            Defs[8, 2] = "#FEF3F5";
            Defs[8, 3] = clickDocFakeLightColor;

            Defs[9, 0] = "#008B8B";
            Defs[9, 1] = "#006161";
            Defs[9, 2] = "#CFFFFE";
            Defs[9, 3] = clickDocFakeLightColor;

            Defs[10, 0] = "#9BD4FF";
            Defs[10, 1] = "#2F81F1";
            Defs[10, 2] = "#263E5E";
            Defs[10, 3] = clickDocFakeDarkColor;

            Defs[11, 0] = "#00DD7D";
            Defs[11, 1] = "#00BA61";
            Defs[11, 2] = "#263E5E";
            Defs[11, 3] = clickDocFakeDarkColor;

            Defs[12, 0] = "#FFFF96";
            Defs[12, 1] = "#FFEB3C";
            Defs[12, 2] = "#263E5E";
            Defs[12, 3] = clickDocFakeDarkColor;

            Defs[13, 0] = "#90BDBD";
            Defs[13, 1] = "#78AFAF";
            Defs[13, 2] = "#263E5E";
            Defs[13, 3] = clickDocFakeDarkColor;

            Defs[14, 0] = "#83008A";
            Defs[14, 1] = "#66006C";
            Defs[14, 2] = "#FEF3F5";
            Defs[14, 3] = clickDocFakeLightColor;

            Defs[15, 0] = "#A95465";
            Defs[15, 1] = "#8C515D";
            Defs[15, 2] = "#FEF3F5";
            Defs[15, 3] = clickDocFakeLightColor;

            Defs[16, 0] = "#E37E81";
            Defs[16, 1] = "#DE6568";
            Defs[16, 2] = "#FEF3F5";
            Defs[16, 3] = clickDocFakeLightColor;

            Defs[17, 0] = "#D39C7B";
            Defs[17, 1] = "#AC6539";
            Defs[17, 2] = "#FEF3F5";
            Defs[17, 3] = clickDocFakeLightColor;

            Defs[18, 0] = "#9D7FD0";
            Defs[18, 1] = "#8468B5";
            Defs[18, 2] = "#FEF3F5";
            Defs[18, 3] = clickDocFakeLightColor;

            Defs[19, 0] = "#9EA336";
            Defs[19, 1] = "#6E7126";
            Defs[19, 2] = "#FEF3F5";
            Defs[19, 3] = clickDocFakeLightColor;

            Defs[20, 0] = "#C8E7FF";
            Defs[20, 1] = "#9BD4FF";
            Defs[20, 2] = "#263E5E";
            Defs[20, 3] = clickDocFakeDarkColor;

            Defs[21, 0] = "#CCFFCC";
            Defs[21, 1] = "#CCFF66";
            Defs[21, 2] = "#263E5E";
            Defs[21, 3] = clickDocFakeDarkColor;

            Defs[22, 0] = "#FFFFCC";
            Defs[22, 1] = "#FFFF96";
            Defs[22, 2] = "#263E5E";
            Defs[22, 3] = clickDocFakeDarkColor;

            Defs[23, 0] = "#F1ECFE";
            Defs[23, 1] = "#D7C2F8";
            Defs[23, 2] = "#5A2F9C";
            Defs[23, 3] = clickDocFakeDarkColor;

            Defs[24, 0] = "#D7C2F8";
            Defs[24, 1] = "#9D7FD0";
            Defs[24, 2] = "#5A2F9C";
            Defs[24, 3] = clickDocFakeDarkColor;

            Defs[25, 0] = "#CCD184";
            Defs[25, 1] = "#6E7126";
            Defs[25, 2] = "#434343";
            Defs[25, 3] = clickDocFakeDarkColor;

            Defs[26, 0] = "#FFB2B2";
            Defs[26, 1] = "#FF7373";
            Defs[26, 2] = "#8B0000";
            Defs[26, 3] = clickDocFakeDarkColor;

            Defs[27, 0] = "#FF7373";
            Defs[27, 1] = "#FF4040";
            Defs[27, 2] = "#E0FFFF";
            Defs[27, 3] = clickDocFakeLightColor;

            Defs[28, 0] = "#FF4040";
            Defs[28, 1] = "#FF0000";
            Defs[28, 2] = "#E0FFFF";
            Defs[28, 3] = clickDocFakeLightColor;

            Defs[29, 0] = "#434343";
            Defs[29, 1] = "#000000";
            Defs[29, 2] = "#F0F0F0";
            Defs[29, 3] = clickDocFakeLightColor;
        }

        /// <summary>
        /// Casts the face to its integer value and delegates, so an enum value without a table row
        /// gets the row 0 default instead of an error.
        /// </summary>
        public string GetClickDocColorByEBAppColor(cz.valvivex.com.EBooking.AppointmentFace color)
        {
            return GetClickDocColorByEBAppColor((int)color);
        }

        /// <summary>
        /// Row 0 is the default and is replaced only when the index is in range and the cell is
        /// filled. For example, 3 returns row 3's background, while -1 or 30 return row 0's
        /// background.
        /// </summary>
        public string GetClickDocColorByEBAppColor(int colorId)
        {
            string res = this.Defs[0, 0];
            if (colorId >= 0
                && colorId < Defs.GetLength(0)
                && !String.IsNullOrEmpty(this.Defs[colorId, 0]))
            {
                res = this.Defs[colorId, 0];
            }
            return res;
        }

        public string GetClickDocColorByEBAppTextColor(cz.valvivex.com.EBooking.AppointmentFace color)
        {
            return GetClickDocColorByEBAppTextColor((int)color);
        }

        /// <summary>
        /// Same bounds and emptiness rules as the background lookup, applied to column 2; an
        /// out-of-range index returns row 0's text color.
        /// </summary>
        public string GetClickDocColorByEBAppTextColor(int colorId)
        {
            string res = this.Defs[0, 2];
            if (colorId >= 0
                && colorId < Defs.GetLength(0)
                && !String.IsNullOrEmpty(this.Defs[colorId, 2]))
            {
                res = this.Defs[colorId, 2];
            }
            return res;
        }

        public string GetClickDocFakeColorByEBAppTextColor(cz.valvivex.com.EBooking.AppointmentFace color)
        {
            return GetClickDocFakeColorByEBAppTextColor((int)color);
        }

        /// <summary>
        /// A row is accepted when its text-color cell is filled, and then its column 3 is returned.
        /// The constructor fills both columns in every row, so any index 0–29 yields its own
        /// foreground value and anything else yields row 0's.
        /// </summary>
        public string GetClickDocFakeColorByEBAppTextColor(int colorId)
        {
            string res = this.Defs[0, 3];
            if (colorId >= 0
                && colorId < Defs.GetLength(0)
                && !String.IsNullOrEmpty(this.Defs[colorId, 2]))
            {
                res = this.Defs[colorId, 3];
            }
            return res;
        }

        /// <summary>
        /// String equality here is ordinal and case-sensitive, so "#FFA500" finds row 3 but
        /// "#ffa500" finds nothing. All 30 background values differ, so a match identifies exactly
        /// one row. Null or unknown input returns null.
        /// </summary>
        public cz.valvivex.com.EBooking.AppointmentFace? GetEBAppColorByClickDocColor(string color)
        {
            cz.valvivex.com.EBooking.AppointmentFace? res = null;
            for (int i = 0; i < this.Defs.GetLength(0); i++)
            {
                if (this.Defs[i, 0] == color)
                {
                    cz.valvivex.com.EBooking.AppointmentFace res2;
                    // The row index becomes the enum by parsing its decimal text, so row 3 becomes
                    // the face whose numeric value is 3. If parsing fails the loop stops and null
                    // is returned.
                    if (!Enum.TryParse<cz.valvivex.com.EBooking.AppointmentFace>(i.ToString(), out res2))
                    {
                        break;
                    }
                    res = res2;
                    break;
                }
            }
            return res;
        }
    }
}
