/*
 * Holds the calendar's default look as public string fields and contains no logic. Colors are
 * written either as WPF named colors or as #AARRGGBB hex, and fonts as semicolon-separated text.
 * Most colors come in indexed families with the suffixes _0 to _29 plus _99, 31 fields per family,
 * listed in text order (_0, _1, _10 …) rather than numeric order. Because these are plain fields
 * rather than properties, any holder of an instance can overwrite a value directly, and nothing is
 * notified when it does.
 */
using System.Windows;

namespace CalendarCntl
{
    /// <summary>
    /// Vzhled kalendáře
    /// </summary>
    public class CalendarFace
    {
        #region Tvz

        /// <summary>
        /// Every numbered appointment background from _0 to _29 is LightSteelBlue, so this family
        /// differs only at _99. Each family in this class has exactly the suffixes _0 to _29 and
        /// _99. A suffix added to one family has no partner in the others unless it is added to all
        /// of them.
        /// </summary>
        public string AppointmentColor_0 = "LightSteelBlue";
        public string AppointmentColor_1 = "LightSteelBlue";
        public string AppointmentColor_10 = "LightSteelBlue";
        public string AppointmentColor_11 = "LightSteelBlue";
        public string AppointmentColor_12 = "LightSteelBlue";
        public string AppointmentColor_13 = "LightSteelBlue";
        public string AppointmentColor_14 = "LightSteelBlue";
        public string AppointmentColor_15 = "LightSteelBlue";
        public string AppointmentColor_16 = "LightSteelBlue";
        public string AppointmentColor_17 = "LightSteelBlue";
        public string AppointmentColor_18 = "LightSteelBlue";
        public string AppointmentColor_19 = "LightSteelBlue";
        public string AppointmentColor_2 = "LightSteelBlue";
        public string AppointmentColor_20 = "LightSteelBlue";
        public string AppointmentColor_21 = "LightSteelBlue";
        public string AppointmentColor_22 = "LightSteelBlue";
        public string AppointmentColor_23 = "LightSteelBlue";
        public string AppointmentColor_24 = "LightSteelBlue";
        public string AppointmentColor_25 = "LightSteelBlue";
        public string AppointmentColor_26 = "LightSteelBlue";
        public string AppointmentColor_27 = "LightSteelBlue";
        public string AppointmentColor_28 = "LightSteelBlue";
        public string AppointmentColor_29 = "LightSteelBlue";
        public string AppointmentColor_3 = "LightSteelBlue";
        public string AppointmentColor_4 = "LightSteelBlue";
        public string AppointmentColor_5 = "LightSteelBlue";
        public string AppointmentColor_6 = "LightSteelBlue";
        public string AppointmentColor_7 = "LightSteelBlue";
        public string AppointmentColor_8 = "LightSteelBlue";
        public string AppointmentColor_9 = "LightSteelBlue";
        /// <summary>
        /// The _99 entry stands apart from the 0–29 run. In this family it is the only background
        /// that is not LightSteelBlue.
        /// </summary>
        public string AppointmentColor_99 = "White";
        /// <summary>
        /// Font text is split by semicolons. Here there are four parts, with the third left empty
        /// and the last set to Bold. HeaderFont fills all four parts and SubHeaderFont gives only
        /// two, so these strings do not share a fixed part count.
        /// </summary>
        public string AppointmentFont = "Calibri;11;;Bold";
        /// <summary>
        /// Every frame entry, _99 included, is Gray. Each is still a separate field, so changing
        /// one index changes only that index.
        /// </summary>
        public string AppointmentFrameColor_0 = "Gray";
        public string AppointmentFrameColor_1 = "Gray";
        public string AppointmentFrameColor_10 = "Gray";
        public string AppointmentFrameColor_11 = "Gray";
        public string AppointmentFrameColor_12 = "Gray";
        public string AppointmentFrameColor_13 = "Gray";
        public string AppointmentFrameColor_14 = "Gray";
        public string AppointmentFrameColor_15 = "Gray";
        public string AppointmentFrameColor_16 = "Gray";
        public string AppointmentFrameColor_17 = "Gray";
        public string AppointmentFrameColor_18 = "Gray";
        public string AppointmentFrameColor_19 = "Gray";
        public string AppointmentFrameColor_2 = "Gray";
        public string AppointmentFrameColor_20 = "Gray";
        public string AppointmentFrameColor_21 = "Gray";
        public string AppointmentFrameColor_22 = "Gray";
        public string AppointmentFrameColor_23 = "Gray";
        public string AppointmentFrameColor_24 = "Gray";
        public string AppointmentFrameColor_25 = "Gray";
        public string AppointmentFrameColor_26 = "Gray";
        public string AppointmentFrameColor_27 = "Gray";
        public string AppointmentFrameColor_28 = "Gray";
        public string AppointmentFrameColor_29 = "Gray";
        public string AppointmentFrameColor_3 = "Gray";
        public string AppointmentFrameColor_4 = "Gray";
        public string AppointmentFrameColor_5 = "Gray";
        public string AppointmentFrameColor_6 = "Gray";
        public string AppointmentFrameColor_7 = "Gray";
        public string AppointmentFrameColor_8 = "Gray";
        public string AppointmentFrameColor_9 = "Gray";
        public string AppointmentFrameColor_99 = "Gray";
        /// <summary>
        /// All free-appointment entries share #FFC9DBE4, the same value as GridColor,
        /// GridFreeDaysColor and AppointmentUnitDividerColor. They are independent strings, so
        /// changing the grid color does not carry over to them.
        /// </summary>
        public string AppointmentFreeColor_0 = "#FFC9DBE4";
        public string AppointmentFreeColor_1 = "#FFC9DBE4";
        public string AppointmentFreeColor_10 = "#FFC9DBE4";
        public string AppointmentFreeColor_11 = "#FFC9DBE4";
        public string AppointmentFreeColor_12 = "#FFC9DBE4";
        public string AppointmentFreeColor_13 = "#FFC9DBE4";
        public string AppointmentFreeColor_14 = "#FFC9DBE4";
        public string AppointmentFreeColor_15 = "#FFC9DBE4";
        public string AppointmentFreeColor_16 = "#FFC9DBE4";
        public string AppointmentFreeColor_17 = "#FFC9DBE4";
        public string AppointmentFreeColor_18 = "#FFC9DBE4";
        public string AppointmentFreeColor_19 = "#FFC9DBE4";
        public string AppointmentFreeColor_2 = "#FFC9DBE4";
        public string AppointmentFreeColor_20 = "#FFC9DBE4";
        public string AppointmentFreeColor_21 = "#FFC9DBE4";
        public string AppointmentFreeColor_22 = "#FFC9DBE4";
        public string AppointmentFreeColor_23 = "#FFC9DBE4";
        public string AppointmentFreeColor_24 = "#FFC9DBE4";
        public string AppointmentFreeColor_25 = "#FFC9DBE4";
        public string AppointmentFreeColor_26 = "#FFC9DBE4";
        public string AppointmentFreeColor_27 = "#FFC9DBE4";
        public string AppointmentFreeColor_28 = "#FFC9DBE4";
        public string AppointmentFreeColor_29 = "#FFC9DBE4";
        public string AppointmentFreeColor_3 = "#FFC9DBE4";
        public string AppointmentFreeColor_4 = "#FFC9DBE4";
        public string AppointmentFreeColor_5 = "#FFC9DBE4";
        public string AppointmentFreeColor_6 = "#FFC9DBE4";
        public string AppointmentFreeColor_7 = "#FFC9DBE4";
        public string AppointmentFreeColor_8 = "#FFC9DBE4";
        public string AppointmentFreeColor_9 = "#FFC9DBE4";
        public string AppointmentFreeColor_99 = "#FFC9DBE4";

        /// <summary>
        /// Same family and size as AppointmentFont. The last part is Normal instead of Bold.
        /// </summary>
        public string AppointmentPopupFont = "Calibri;11;;Normal";
        public string AppointmentSurroundColor = "White";
        /// <summary>
        /// All appointment text colors, _99 included, are Black. The contrast against the
        /// LightSteelBlue and White backgrounds above depends on this pairing.
        /// </summary>
        public string AppointmentTextColor_0 = "Black";
        public string AppointmentTextColor_1 = "Black";
        public string AppointmentTextColor_10 = "Black";
        public string AppointmentTextColor_11 = "Black";
        public string AppointmentTextColor_12 = "Black";
        public string AppointmentTextColor_13 = "Black";
        public string AppointmentTextColor_14 = "Black";
        public string AppointmentTextColor_15 = "Black";
        public string AppointmentTextColor_16 = "Black";
        public string AppointmentTextColor_17 = "Black";
        public string AppointmentTextColor_18 = "Black";
        public string AppointmentTextColor_19 = "Black";
        public string AppointmentTextColor_2 = "Black";
        public string AppointmentTextColor_20 = "Black";
        public string AppointmentTextColor_21 = "Black";
        public string AppointmentTextColor_22 = "Black";
        public string AppointmentTextColor_23 = "Black";
        public string AppointmentTextColor_24 = "Black";
        public string AppointmentTextColor_25 = "Black";
        public string AppointmentTextColor_26 = "Black";
        public string AppointmentTextColor_27 = "Black";
        public string AppointmentTextColor_28 = "Black";
        public string AppointmentTextColor_29 = "Black";
        public string AppointmentTextColor_3 = "Black";
        public string AppointmentTextColor_4 = "Black";
        public string AppointmentTextColor_5 = "Black";
        public string AppointmentTextColor_6 = "Black";
        public string AppointmentTextColor_7 = "Black";
        public string AppointmentTextColor_8 = "Black";
        public string AppointmentTextColor_9 = "Black";
        public string AppointmentTextColor_99 = "Black";

        /// <summary>
        /// Same value as every AppointmentFreeColor entry and GridColor.
        /// </summary>
        public string AppointmentUnitDividerColor = "#FFC9DBE4";
        /// <summary>
        /// Transparent is the named color with alpha 0, so whatever lies behind the control shows
        /// through.
        /// </summary>
        public string BackColor = "Transparent";
        /// <summary>
        /// An opaque pure red: alpha FF, red FF, green 00, blue 00.
        /// </summary>
        public string CTIndicatorColor = "#FFFF0000";
        /// <summary>
        /// The cursor uses the same RGB as HeaderColor (7092BE) but with alpha AA, which is 170 of
        /// 255 or about two thirds opaque, so cells under the cursor stay visible.
        /// </summary>
        public string CursorColor = "#AA7092BE";
        public string CursorXColor = "White";
        public string CursorYColor = "White";
        /// <summary>
        /// The same value as WeekEndColor and SegmentBarGraphColor. Each is a separate field, so
        /// changing one leaves the others as they are.
        /// </summary>
        public string FreeDaysColor = "#FF456898";
        public string FreeDaysTextColor = "#FFFF5050";
        /// <summary>
        /// GridColor and GridFreeDaysColor are identical, so free days get no separate grid color
        /// unless one of them is changed.
        /// </summary>
        public string GridColor = "#FFC9DBE4";
        /// <summary>
        /// The only grid color that differs from #FFC9DBE4.
        /// </summary>
        public string GridColorNot = "#FFFFDDDD";
        public string GridFreeDaysColor = "#FFC9DBE4";
        public string HeaderColor = "#FF7092BE";
        /// <summary>
        /// The only font string whose third part is filled (Normal), against the empty third part
        /// in AppointmentFont and TimeSegmentFont.
        /// </summary>
        public string HeaderFont = "Calibri;14;Normal;Normal";
        public string HeaderTextColor = "White";
        public string ScrollBtnColor = " Transparent ";
        /// <summary>
        /// The scroll button has plain, _pointed and _pressed states for both background and text.
        /// The pressed background #FF6F91BF equals the plain text color, and the pointed background
        /// #FF314A6C is darker than either.
        /// </summary>
        public string ScrollBtnColor_pointed = "#FF314A6C";
        public string ScrollBtnColor_pressed = "#FF6F91BF";
        public string ScrollBtnTextColor = "#FF6F91BF";
        public string ScrollBtnTextColor_pointed = "#FFE3EAF2";
        public string ScrollBtnTextColor_pressed = "White";
        /// <summary>
        /// The bar background is LightSteelBlue, like the numbered appointment backgrounds, while
        /// the graph uses #FF456898, shared with FreeDaysColor and WeekEndColor.
        /// </summary>
        public string SegmentBarColor = "LightSteelBlue";
        public string SegmentBarGraphColor = "#FF456898";
        /// <summary>
        /// Only two parts are given (family and size), fewer than the four used by the other font
        /// strings.
        /// </summary>
        public string SubHeaderFont = "Calibri;12";








        /// <summary>
        /// Every time segment background from _0 to _29 and _99 is White, so segments are told
        /// apart only by the frame, text and divider families below.
        /// </summary>
        public string TimeSegmentColor_0 = "White";
        public string TimeSegmentColor_1 = "White";
        public string TimeSegmentColor_10 = "White";
        public string TimeSegmentColor_11 = "White";
        public string TimeSegmentColor_12 = "White";
        public string TimeSegmentColor_13 = "White";
        public string TimeSegmentColor_14 = "White";
        public string TimeSegmentColor_15 = "White";
        public string TimeSegmentColor_16 = "White";
        public string TimeSegmentColor_17 = "White";
        public string TimeSegmentColor_18 = "White";
        public string TimeSegmentColor_19 = "White";
        public string TimeSegmentColor_2 = "White";
        public string TimeSegmentColor_20 = "White";
        public string TimeSegmentColor_21 = "White";
        public string TimeSegmentColor_22 = "White";
        public string TimeSegmentColor_23 = "White";
        public string TimeSegmentColor_24 = "White";
        public string TimeSegmentColor_25 = "White";
        public string TimeSegmentColor_26 = "White";
        public string TimeSegmentColor_27 = "White";
        public string TimeSegmentColor_28 = "White";
        public string TimeSegmentColor_29 = "White";
        public string TimeSegmentColor_3 = "White";
        public string TimeSegmentColor_4 = "White";
        public string TimeSegmentColor_5 = "White";
        public string TimeSegmentColor_6 = "White";
        public string TimeSegmentColor_7 = "White";
        public string TimeSegmentColor_8 = "White";
        public string TimeSegmentColor_9 = "White";
        public string TimeSegmentColor_99 = "White";



        /// <summary>
        /// Bold like AppointmentFont, but the second part is 10 instead of 11.
        /// </summary>
        public string TimeSegmentFont = "Calibri;10;;Bold";
        /// <summary>
        /// Unlike the appointment families, each index here has its own frame color, mixing named
        /// colors and hex. Some values repeat across indexes: _10 and _20 are both #FF9BD4FF, _12
        /// and _22 both #FFFFFF96, and _18 and _24 both #FF9D7FD0.
        /// </summary>
        public string TimeSegmentFrameColor_0 = "LightSteelBlue";
        public string TimeSegmentFrameColor_1 = "#FFFFDE6A";
        public string TimeSegmentFrameColor_10 = "#FF9BD4FF";
        public string TimeSegmentFrameColor_11 = "#FF00DD7D";
        public string TimeSegmentFrameColor_12 = "#FFFFFF96";
        public string TimeSegmentFrameColor_13 = "#FF90BDBD";
        public string TimeSegmentFrameColor_14 = "#FF83008A";
        public string TimeSegmentFrameColor_15 = "#FFA95465";
        public string TimeSegmentFrameColor_16 = "#FFE37E81";
        public string TimeSegmentFrameColor_17 = "#FFD39C7B";
        public string TimeSegmentFrameColor_18 = "#FF9D7FD0";
        public string TimeSegmentFrameColor_19 = "#FF9EA336";
        public string TimeSegmentFrameColor_2 = "#FF3E6395";
        public string TimeSegmentFrameColor_20 = "#FF9BD4FF";
        public string TimeSegmentFrameColor_21 = "#FFCCFF66";
        public string TimeSegmentFrameColor_22 = "#FFFFFF96";
        public string TimeSegmentFrameColor_23 = "#FFD7C2F8";
        public string TimeSegmentFrameColor_24 = "#FF9D7FD0";
        public string TimeSegmentFrameColor_25 = "#FF6E7126";
        public string TimeSegmentFrameColor_26 = "#FFFF7373";
        public string TimeSegmentFrameColor_27 = "#FFFF4040";
        public string TimeSegmentFrameColor_28 = "#FFFF0000";
        public string TimeSegmentFrameColor_29 = "#FF000000";
        public string TimeSegmentFrameColor_3 ="Orange";
        public string TimeSegmentFrameColor_4 = "#FFB5E61D";
        public string TimeSegmentFrameColor_5 = "#FF309675";
        public string TimeSegmentFrameColor_6 ="CornflowerBlue";
        public string TimeSegmentFrameColor_7 ="Crimson";
        public string TimeSegmentFrameColor_8 = "Plum";
        public string TimeSegmentFrameColor_9 = "DarkCyan";
        public string TimeSegmentFrameColor_99 ="Black";


        /// <summary>
        /// For _0 to _19 each text color equals the frame color at the same index. For _20 to _29
        /// and _99 the text differs, for example _28 frame #FFFF0000 against text #FFFF4040, _29
        /// frame #FF000000 against text #FF434343, and _99 Black against Gray. Keeping the pairs in
        /// step for 0–19 means editing both families together.
        /// </summary>
        public string TimeSegmentTextColor_0 = "LightSteelBlue";
        public string TimeSegmentTextColor_1 = "#FFFFDE6A";
        public string TimeSegmentTextColor_10 = "#FF9BD4FF";
        public string TimeSegmentTextColor_11 = "#FF00DD7D";
        public string TimeSegmentTextColor_12 = "#FFFFFF96";
        public string TimeSegmentTextColor_13 = "#FF90BDBD";
        public string TimeSegmentTextColor_14 = "#FF83008A";
        public string TimeSegmentTextColor_15 = "#FFA95465";
        public string TimeSegmentTextColor_16 = "#FFE37E81";
        public string TimeSegmentTextColor_17 = "#FFD39C7B";
        public string TimeSegmentTextColor_18 = "#FF9D7FD0";
        public string TimeSegmentTextColor_19 = "#FF9EA336";
        public string TimeSegmentTextColor_2 = "#FF3E6395";
        public string TimeSegmentTextColor_20 = "#FFC8E7FF";
        public string TimeSegmentTextColor_21 = "#FFFFFF96";
        public string TimeSegmentTextColor_22 = "#FFFFFFCC";
        public string TimeSegmentTextColor_23 = "#FFF1ECFE";
        public string TimeSegmentTextColor_24 = "#FFD7C2F8";
        public string TimeSegmentTextColor_25 = "#FFCCD184";
        public string TimeSegmentTextColor_26 = "#FFFFB2B2";
        public string TimeSegmentTextColor_27 = "#FFFF7373";
        public string TimeSegmentTextColor_28 = "#FFFF4040";
        public string TimeSegmentTextColor_29 = "#FF434343";
        public string TimeSegmentTextColor_3 = "Orange";
        public string TimeSegmentTextColor_4 = "#FFB5E61D";
        public string TimeSegmentTextColor_5 = "#FF309675";
        public string TimeSegmentTextColor_6 = "CornflowerBlue";
        public string TimeSegmentTextColor_7 = "Crimson";
        public string TimeSegmentTextColor_8 = "Plum";
        public string TimeSegmentTextColor_9 = "DarkCyan";
        public string TimeSegmentTextColor_99 = "Gray";

        /// <summary>
        /// For _10 to _29 each divider color copies the TimeSegmentTextColor at the same index. _3
        /// to _9 all share #FFC9DBE4, and _1 and _2 are both LightCoral. _0 has alpha 88, which is
        /// 136 of 255 or about half opaque.
        /// </summary>
        public string TimeSegmentUnitDividerColor_0 = "#88B3C4DE";
        public string TimeSegmentUnitDividerColor_1 = "LightCoral";
        public string TimeSegmentUnitDividerColor_10 = "#FF9BD4FF";
        public string TimeSegmentUnitDividerColor_11 = "#FF00DD7D";
        public string TimeSegmentUnitDividerColor_12 = "#FFFFFF96";
        public string TimeSegmentUnitDividerColor_13 = "#FF90BDBD";
        public string TimeSegmentUnitDividerColor_14 = "#FF83008A";
        public string TimeSegmentUnitDividerColor_15 = "#FFA95465";
        public string TimeSegmentUnitDividerColor_16 = "#FFE37E81";
        public string TimeSegmentUnitDividerColor_17 = "#FFD39C7B";
        public string TimeSegmentUnitDividerColor_18 = "#FF9D7FD0";
        public string TimeSegmentUnitDividerColor_19 = "#FF9EA336";
        public string TimeSegmentUnitDividerColor_2 = "LightCoral";
        public string TimeSegmentUnitDividerColor_20 = "#FFC8E7FF";
        public string TimeSegmentUnitDividerColor_21 = "#FFFFFF96";
        public string TimeSegmentUnitDividerColor_22 = "#FFFFFFCC";
        public string TimeSegmentUnitDividerColor_23 = "#FFF1ECFE";
        public string TimeSegmentUnitDividerColor_24 = "#FFD7C2F8";
        public string TimeSegmentUnitDividerColor_25 = "#FFCCD184";
        public string TimeSegmentUnitDividerColor_26 = "#FFFFB2B2";
        public string TimeSegmentUnitDividerColor_27 = "#FFFF7373";
        public string TimeSegmentUnitDividerColor_28 = "#FFFF4040";
        public string TimeSegmentUnitDividerColor_29 = "#FF434343";
        public string TimeSegmentUnitDividerColor_3 = "#FFC9DBE4";
        public string TimeSegmentUnitDividerColor_4 = "#FFC9DBE4";
        public string TimeSegmentUnitDividerColor_5 = "#FFC9DBE4";
        public string TimeSegmentUnitDividerColor_6 = "#FFC9DBE4";
        public string TimeSegmentUnitDividerColor_7 = "#FFC9DBE4";
        public string TimeSegmentUnitDividerColor_8 = "#FFC9DBE4";
        public string TimeSegmentUnitDividerColor_9 = "#FFC9DBE4";
        /// <summary>
        /// #FF808080 sets all three channels to 128, the same color as WPF's named Gray used by
        /// TimeSegmentTextColor_99.
        /// </summary>
        public string TimeSegmentUnitDividerColor_99 = "#FF808080";


        /// <summary>
        /// The plain and pressed arrow colors are both #FF7092BE, the same as HeaderColor, so
        /// pressing shows no change from the plain state. The pointed state keeps that RGB at alpha
        /// AA, and _notview uses #FFFF5050, shared with FreeDaysTextColor.
        /// </summary>
        public string ViewArrowColor = "#FF7092BE";
        public string ViewArrowColor_notview = "#FFFF5050";
        public string ViewArrowColor_pointed = "#AA7092BE";
        public string ViewArrowColor_pressed = "#FF7092BE";
        /// <summary>
        /// The same fill as FreeDaysColor. However, weekend text is White while free-day text is
        /// #FFFF5050.
        /// </summary>
        public string WeekEndColor = "#FF456898";
        public string WeekEndTextColor = "White";
        #endregion
    }
}
