/*
 * Maps an integer appointment face index to an HTML color string for display.
 * GetAppointmentHtmlColor switches on the index and returns one of the public static color fields
 * below. It reads the field at call time, so reassigning a field changes every later result.
 * Indexes 0 to 29 map to the field with the same number, 30 maps to AppointmentColor_99, and -1 or
 * any other value falls back to AppointmentColor_0.
 */
namespace CxLibrary
{
    /// <summary>
    /// Summary description for AppointmentColors.
    /// </summary>
    public class AppointmentColors
    {
        /// <summary>
        /// The class has only static members, so an instance carries no state and is not needed to
        /// call GetAppointmentHtmlColor.
        /// </summary>
        public AppointmentColors()
        {
        }

        /// <summary>
        /// Never throws for any int input. For example, 7 returns the value of AppointmentColor_7,
        /// 30 returns AppointmentColor_99, and 31 or -5 return AppointmentColor_0.
        /// </summary>
        public static string GetAppointmentHtmlColor(int appFace)
        {
            // Starts at the fallback color, although every branch of the switch assigns res again.
            var res = AppointmentColor_0;

            // Each index has its own case instead of an array lookup. A new color needs both a new
            // field and a matching case here, or its index falls into default.
            switch (appFace)
            {
                case 0:
                    res = AppointmentColor_0;
                    break;
                case 1:
                    res = AppointmentColor_1;
                    break;
                case 2:
                    res = AppointmentColor_2;
                    break;
                case 3:
                    res = AppointmentColor_3;
                    break;
                case 4:
                    res = AppointmentColor_4;
                    break;
                case 5:
                    res = AppointmentColor_5;
                    break;
                case 6:
                    res = AppointmentColor_6;
                    break;
                case 7:
                    res = AppointmentColor_7;
                    break;
                case 8:
                    res = AppointmentColor_8;
                    break;
                case 9:
                    res = AppointmentColor_9;
                    break;
                case 10:
                    res = AppointmentColor_10;
                    break;
                case 11:
                    res = AppointmentColor_11;
                    break;
                case 12:
                    res = AppointmentColor_12;
                    break;
                case 13:
                    res = AppointmentColor_13;
                    break;
                case 14:
                    res = AppointmentColor_14;
                    break;
                case 15:
                    res = AppointmentColor_15;
                    break;
                case 16:
                    res = AppointmentColor_16;
                    break;
                case 17:
                    res = AppointmentColor_17;
                    break;
                case 18:
                    res = AppointmentColor_18;
                    break;
                case 19:
                    res = AppointmentColor_19;
                    break;
                case 20:
                    res = AppointmentColor_20;
                    break;
                case 21:
                    res = AppointmentColor_21;
                    break;
                case 22:
                    res = AppointmentColor_22;
                    break;
                case 23:
                    res = AppointmentColor_23;
                    break;
                case 24:
                    res = AppointmentColor_24;
                    break;
                case 25:
                    res = AppointmentColor_25;
                    break;
                case 26:
                    res = AppointmentColor_26;
                    break;
                case 27:
                    res = AppointmentColor_27;
                    break;
                case 28:
                    res = AppointmentColor_28;
                    break;
                case 29:
                    res = AppointmentColor_29;
                    break;
                case 30:
                    // This is the one case whose field number differs from its index. It returns
                    // the named color in AppointmentColor_99 rather than a hex code.
                    res = AppointmentColor_99;
                    break;

                // -1 is listed on its own but gives the same fallback as default.
                case -1:
                    res = AppointmentColor_0;
                    break;
                default:
                    res = AppointmentColor_0;
                    break;
            }

            return res;
        }

        #region Custom colors

        /// <summary>
        /// These fields are public, static and writable. Each holds a "#RRGGBB" hex string except
        /// AppointmentColor_99, which holds a color name, so consumers must accept both forms.
        /// </summary>
        public static string AppointmentColor_0 = "#B0C4DE";
        public static string AppointmentColor_1 = "#FFDE6A";
        public static string AppointmentColor_2 = "#3E6395";
        public static string AppointmentColor_3 = "#FFA500";
        public static string AppointmentColor_4 = "#B5E61D";
        public static string AppointmentColor_5 = "#309675";
        public static string AppointmentColor_6 = "#6495ED";
        public static string AppointmentColor_7 = "#DC143C";
        public static string AppointmentColor_8 = "#DDA0DD";
        public static string AppointmentColor_9 = "#008B8B";
        public static string AppointmentColor_10 = "#9BD4FF";
        public static string AppointmentColor_11 = "#00DD7D";
        public static string AppointmentColor_12 = "#FFFF96";
        public static string AppointmentColor_13 = "#90BDBD";
        public static string AppointmentColor_14 = "#83008A";
        public static string AppointmentColor_15 = "#A95465";
        public static string AppointmentColor_16 = "#E37E81";
        public static string AppointmentColor_17 = "#D39C7B";
        public static string AppointmentColor_18 = "#9D7FD0";
        public static string AppointmentColor_19 = "#9EA336";
        public static string AppointmentColor_20 = "#C8E7FF";
        public static string AppointmentColor_21 = "#CCFFCC";
        public static string AppointmentColor_22 = "#FFFFCC";
        public static string AppointmentColor_23 = "#F1ECFE";
        public static string AppointmentColor_24 = "#D7C2F8";
        public static string AppointmentColor_25 = "#CCD184";
        public static string AppointmentColor_26 = "#FFB2B2";
        public static string AppointmentColor_27 = "#FF7373";
        public static string AppointmentColor_28 = "#FF4040";
        public static string AppointmentColor_29 = "#434343";
        public static string AppointmentColor_99 = "Gray";

        #endregion
    }
}
