using System;
using System.Collections.Generic;

namespace EBooking.EServices
{
  /// <summary>
  /// Treats two calendars as equal when their Id values are equal, and hashes by Id, so equal
  /// calendars always hash alike.
  /// </summary>
  class CalendarCmp : IEqualityComparer<cz.valvivex.com.EBooking.Calendar>
  {
    public bool Equals(cz.valvivex.com.EBooking.Calendar x, cz.valvivex.com.EBooking.Calendar y)
    {
      // Object.Equals returns true when both Ids are null.
      return Object.Equals(x.Id, y.Id);
    }

    public int GetHashCode(cz.valvivex.com.EBooking.Calendar obj)
    {
      return obj.Id.GetHashCode();
    }
  }
}
