/*
 * Identifies an appointment type allowed on a calendar by a composite Id string, and bases both
 * equality and hashing on that string. For example, type Id A and calendar Id B give Id "A|B".
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBooking.EServices
{
  class appointmenttypeallowance : IEquatable<appointmenttypeallowance>
  {
    public appointmenttypeallowance(EsAppointmentType esAppointmentType, Calendar calendar)
    {
      this.AppointmentType = esAppointmentType;
      this.Calendar = calendar;
    }

    public EsAppointmentType AppointmentType { get; private set; }
    public Calendar Calendar { get; private set; }
    /// <summary>
    /// Built on each read from the current properties, so it needs both AppointmentType and
    /// Calendar to be set.
    /// </summary>
    public string Id
    {
      get
      {
        return $"{this.AppointmentType.Id}|{this.Calendar.Id}";
      }
    }

    public bool Equals(appointmenttypeallowance other)
    {
      return Id.Equals(other.Id);
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }

    
  }
}
