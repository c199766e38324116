using CalendarCntl.Contract;
using System;
using System.Collections.Generic;

namespace EBooking
{
  public class CalendarDataToLoadRequest
  {
    /// <summary>
    /// Appointments loaded from server.
    /// </summary>
    public readonly cz.valvivex.com.EBooking.AppointmentCli[] Appointments;
    
    /// <summary>
    /// Requested date range.
    /// </summary>
    public readonly IEnumerable<IDateSegmentRef> RequestedCalenSegments;
    
    /// <summary>
    /// Request ID
    /// </summary>
    public readonly Guid RequestID;

    /// <summary>
    /// Time segments windows loaded for date range.
    /// </summary>
    public readonly cz.valvivex.com.EBooking.TimeSegment[] TimeSegments;

    /// <summary>
    /// Create new instance.
    /// </summary>
    /// <param name="appointments">Appointments</param>
    /// <param name="requestID">Load request ID</param>
    /// <param name="requestedCalenSegments">Range of dates for which the data are loaded</param>
    /// <param name="timeSegments">Time segment windows</param>
    public CalendarDataToLoadRequest(cz.valvivex.com.EBooking.AppointmentCli[] appointments, Guid requestID,
      IEnumerable<IDateSegmentRef> requestedCalenSegments, cz.valvivex.com.EBooking.TimeSegment[] timeSegments)
    {
      if (null == appointments)
      {
        this.Appointments = new cz.valvivex.com.EBooking.AppointmentCli[0];
      }
      else
      {
        this.Appointments = appointments;
      }
      this.RequestID = requestID;
      this.RequestedCalenSegments = requestedCalenSegments;
      this.TimeSegments = timeSegments;
    }
  }
}
