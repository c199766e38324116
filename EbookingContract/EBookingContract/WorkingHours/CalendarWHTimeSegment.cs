/*
 * Ties a calendar id to a TimeSegmentFace colour as a data contract. It also offers a static
 * parser that turns a colour name into the matching enum value. The parser is a switch written by
 * hand: each recognised string maps to the enum member with the same name, and every other input
 * yields Default.
 */
using System;
using System.Runtime.Serialization;

using cz.valvivex.com.EBooking;

namespace EbookingContract.WorkingHours
    {
    /// <summary>
    /// Uses the same contract namespace as the other contracts here, so serialized instances share
    /// one XML namespace.
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    /// <summary>
    /// WCalendarWHTimeSegment
    /// </summary>
    public class CalendarWHTimeSegment
    {
        #region Public Properties

        /// <summary>
        /// Identifies the calendar that this colour setting belongs to.
        /// </summary>
        [DataMember]
        public Guid CalendarId { get; set; }

        /// <summary>
        /// Serialized through the data contract together with CalendarId.
        /// </summary>
        [DataMember]
        public TimeSegmentFace Color { get; set; }
        #endregion Public Properties

        /// <summary>
        /// Matching is exact and case-sensitive: "Face3" gives Face3, while "face3", "Face31", "3"
        /// and null all give Default. Unlike Enum.Parse, numeric strings are not accepted. A new
        /// TimeSegmentFace member needs its own case here; without one it parses as Default.
        /// </summary>
        public static TimeSegmentFace GetTimeSegmentFaceEnumFromString(string faceStr)
        {
            TimeSegmentFace retval;
            switch (faceStr)
            {
                // "Default" is listed explicitly, although the fallback branch returns the same
                // value.
                case "Default":
                    retval = TimeSegmentFace.Default;
                    break;
                case "Face0":
                    retval = TimeSegmentFace.Face0;
                    break;
                case "Face1":
                    retval = TimeSegmentFace.Face1;
                    break;
                case "Face2":
                    retval = TimeSegmentFace.Face2;
                    break;
                case "Face3":
                    retval = TimeSegmentFace.Face3;
                    break;
                case "Face4":
                    retval = TimeSegmentFace.Face4;
                    break;
                case "Face5":
                    retval = TimeSegmentFace.Face5;
                    break;
                case "Face6":
                    retval = TimeSegmentFace.Face6;
                    break;
                case "Face7":
                    retval = TimeSegmentFace.Face7;
                    break;
                case "Face8":
                    retval = TimeSegmentFace.Face8;
                    break;
                case "Face9":
                    retval = TimeSegmentFace.Face9;
                    break;
                case "Face10":
                    retval = TimeSegmentFace.Face10;
                    break;
                case "Face11":
                    retval = TimeSegmentFace.Face11;
                    break;
                case "Face12":
                    retval = TimeSegmentFace.Face12;
                    break;
                case "Face13":
                    retval = TimeSegmentFace.Face13;
                    break;
                case "Face14":
                    retval = TimeSegmentFace.Face14;
                    break;
                case "Face15":
                    retval = TimeSegmentFace.Face15;
                    break;
                case "Face16":
                    retval = TimeSegmentFace.Face16;
                    break;
                case "Face17":
                    retval = TimeSegmentFace.Face17;
                    break;
                case "Face18":
                    retval = TimeSegmentFace.Face18;
                    break;
                case "Face19":
                    retval = TimeSegmentFace.Face19;
                    break;
                case "Face20":
                    retval = TimeSegmentFace.Face20;
                    break;
                case "Face21":
                    retval = TimeSegmentFace.Face21;
                    break;
                case "Face22":
                    retval = TimeSegmentFace.Face22;
                    break;
                case "Face23":
                    retval = TimeSegmentFace.Face23;
                    break;
                case "Face24":
                    retval = TimeSegmentFace.Face24;
                    break;
                case "Face25":
                    retval = TimeSegmentFace.Face25;
                    break;
                case "Face26":
                    retval = TimeSegmentFace.Face26;
                    break;
                case "Face27":
                    retval = TimeSegmentFace.Face27;
                    break;
                case "Face28":
                    retval = TimeSegmentFace.Face28;
                    break;
                case "Face29":
                    retval = TimeSegmentFace.Face29;
                    break;
                case "Face30":
                    retval= TimeSegmentFace.Face30;
                    break;
                // A null faceStr also ends up here, because a switch on a null string matches no
                // case label.
                default:
                    retval = TimeSegmentFace.Default;
                    break;
            }
            return retval;
        }

    }
    }
