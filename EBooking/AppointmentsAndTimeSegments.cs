using cz.valvivex.com.EBooking;
using EbookingContract;

namespace EBooking
{ 
  /// <summary>
  /// Array of appointments and timesegments
  /// </summary>
  public class AppointmentsAndTimeSegments
  {
    /// <summary>
    /// Array of appointments.
    /// </summary>
    public AppointmentCli[] Appointments;
    /// <summary>
    /// Array of day notes.
    /// </summary>
    public DayNote[] DayNotes;
    /// <summary>
    /// Array of DateSegments.
    /// </summary>
    public DateSegmentRef[] RqCalenSegments;
    /// <summary>
    /// Array of timesegments.
    /// </summary>
    public TimeSegment[] TimeSegments;
  };
}
