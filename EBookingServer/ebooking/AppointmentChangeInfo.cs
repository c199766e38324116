/*
 * Holds the before and after state of one appointment change together with the login that made it,
 * and renders all of it as JSON.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;
using Newtonsoft.Json;
using System;
using valvivex.lib.service;

namespace EBooking
{
    public class AppointmentChangeInfo
    {
        public AppointmentChangeInfo(ILoginInfo loginInfo)
        {
            this.loginInfo = loginInfo;
        }

        ILoginInfo loginInfo;

        public ActionType ActionType;
        public cz.valvivex.com.EBooking.Appointment oldAppointment;
        public cz.valvivex.com.EBooking.Appointment newAppointment;
        public DateTime? oldTimestamp;
        public DateTime currentTimestamp;
        public int? oldUserId;
        /// <summary>
        /// Read from the login on each access rather than stored in a field.
        /// </summary>
        public int currentUserId
        {
            get
            {
                return loginInfo.AisUserId;
            }
        }
        public int? authorUserId;
        public string OldCalendarOwnerAisId;
        public string NewCalendarOwnerAisId;
        public string OldCalendarEbName;
        public string NewCalendarEbName;

        public ILoginInfo LoginInfo { get { return loginInfo; } }

        public string ClientId
        {
            get
            {
                return loginInfo.ClientId;
            }
        }

        public string G2ExtendedInfo
        {
            get
            {
                return loginInfo.G2ExtendedInfo;
            }
        }

        /// <summary>
        /// Json.NET writes the public fields and properties, including LoginInfo, currentUserId,
        /// ClientId and G2ExtendedInfo; the private loginInfo field itself is left out.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
