/*
 * Holds display values for one appointment row, copied from an AppointmentCli and its Calendar at
 * construction. The bindable properties are plain fields with no change notification. The
 * historical and absence flags are computed from the stored date and presence state each time they
 * are read.
 */
using cz.valvivex.com.EBooking;
using System;
using System.ComponentModel;

namespace EBooking
{
  public class AppDetail
  {
    PresenceState presenceState;

    #region ConstrDestr

      public AppDetail(AppointmentCli app, Calendar cal)
      {
        // A null calendar yields an empty calendar name instead of throwing; app itself must not
        // be null.
        if (cal != null)
          this.CalendarName = cal.Name;
        else
          this.CalendarName = string.Empty;

        this.Date = app.Date;
        this.FormattedTime = getFormattedTime(app);
        this.Activity = app.Activity;
        this.Appointment = app;
        PresenceState = app.PresenceState;
      }

    #endregion ConstrDestr

    #region Methods

    private static string getFormattedTime(AppointmentCli app)
    {
      // Start and end are shown as two-digit hours and minutes, for example 8:05 to 9:30 gives
      // "08.05 - 09.30".
      return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:00}.{1:00} - {2:00}.{3:00}",
                                  app.BeginTime.Hours,
                                  app.BeginTime.Minutes,
                                  app.EndTime.Hours,
                                  app.EndTime.Minutes);
    }

    #endregion Methods

    #region Properties

    [Bindable(true)]
    public string Activity
    {
      get { return _activity; }
      set { _activity = value; }
    }

    public AppointmentCli Appointment
    {
      get { return _apppointment; }
      set { _apppointment = value; }
    }

    [Bindable(true)]
    public string CalendarName
    {
      get { return _calendarName; }
      set { _calendarName = value; }
    }

    [Bindable(true)]
    public System.DateTime Date
    {
      get { return _date; }
      set { _date = value; }
    }

    [Bindable(true)]
    public string FormattedTime
    {
      get { return _formattedTime; }
      set { _formattedTime = value; }
    }

    [Bindable(true)]
    public bool IsHistoricalAppointment
    {
      get
      {
        DateTime today = DateTime.Now;
        // True only when Date falls before today's date; an appointment today or later is not
        // historical.
        int comparison = today.Date.CompareTo(this.Date);
        return (0 < comparison);
      }
    }

    [Bindable(true)]
    public bool IsMarkedNotPresButExcAbsence
    {
      get
      {
        bool isSetState = false;
        // The two absence flags exclude each other; this one is true only for
        // NotPresentedButExcused.
        if (!this.IsMarkedNotPresNotExcAbsence)
        {
          isSetState = this.presenceState == PresenceState.NotPresentedButExcused;
        }

        return isSetState;
      }
    }

    [Bindable(true)]
    public bool IsMarkedNotPresNotExcAbsence
    {
      get { return this.presenceState == PresenceState.NotPresentedNotExcused; }
    }

    /// <summary>
    /// Setting this updates both absence flags on their next read, but no change event is raised.
    /// </summary>
    public PresenceState PresenceState { get => presenceState; set => presenceState = value; }

    #endregion Properties

    #region nondables

    private string _activity;
    private AppointmentCli _apppointment;
    private string _calendarName;
    private System.DateTime _date;
    private string _formattedTime;

    #endregion nondables
  }
}
