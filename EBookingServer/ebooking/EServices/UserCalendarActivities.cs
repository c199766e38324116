/*
 * Holds, for one user and one calendar, the array of global activity definitions.
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBooking.EServices
{
  class UserCalendarActivities
  {
    public GlobalActivityDef[] Activities { get; set; }

    public Guid CalendarId { get; set; }

    public string UserId { get; set; }
  }
}
