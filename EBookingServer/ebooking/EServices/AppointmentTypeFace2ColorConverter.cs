/*
 * Maps each TimeSegmentFace value to a hex colour string through one switch: the actual face and
 * the eight appointment faces each get their own string, and blocked shares its string with the
 * default branch, so any face not listed still gets a colour rather than an exception.
 */
using EBooking.EServices;
using System;

namespace EBooking.EServices
{
  public class AppointmentTypeFace2ColorConverter
  {
    /// <summary>
    /// Builds no state and needs no setup, so one instance can be reused for any number of faces;
    /// the returned strings are fixed literals.
    /// </summary>
    public string Convert(cz.valvivex.com.EBooking.TimeSegmentFace face)
    {
      string ret;
      switch (face)
      {
        case cz.valvivex.com.EBooking.TimeSegmentFace.actual:
          ret = "0x000000";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt1:
          ret = "0xFF1D2C41";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt2:
          ret = "0xFF314A6C";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt3:
          ret = "0xFF456898";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt4:
          ret = "0xFF6F91BF";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt5:
          ret = "0xFF89A5CB";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt6:
          ret = "0xFFD0DBEA";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt7:
          ret = "0xFFE3EAF2";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.appt8:
          ret = "0xFFEFF2F8";
          break;
        case cz.valvivex.com.EBooking.TimeSegmentFace.blocked:
          ret = "0xffffff";
          break;
        // Catches every face not named above, giving it the same string as blocked.
        default:
          ret = "0xffffff";
          break;
      }
      return ret;
    }
  }
}
