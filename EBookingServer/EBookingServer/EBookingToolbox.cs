using System;

namespace EBookingServer
{
    public class EBookingToolbox
    {
        //!!! Specifikace pro pokyn k nenačítání kalendáře pro výstupní kanály "e-booking"
        public const string CALENDAR_NO_OWNER_MAGIC = "4242";
        /// <summary>
        ///Ověří, zda se jedná o kalendář EBooking nativní nebo na doktorovým strojem
        ///</summary>
        ///<param name="calendarOwner">identifikátor ownera kalendáře</param>
        ///<returns>Pokud je kalendář nativní z EBooking, pak true</returns>
        public static Boolean IsEbookingNativeCalendar(String calendarOwner)
        {
            var fromdoctor = calendarOwner.Split('_');
            bool isNative = true;
            if (fromdoctor.Length > 1)
            {
                isNative = calendarOwner.Split('_')[1] == CALENDAR_NO_OWNER_MAGIC;
            }
            return isNative;
        }
    }
}
