/*
 * Builds the information panel for a date header. The panel shows the capitalised weekday and
 * date, the name day, any national holiday and the week number. It also shows the calendar name
 * and a workload summary. The summary adds up appointment counts, appointment time and working
 * time over every segment in the header's group, and derives free time, a capacity percentage and
 * a bar width from these totals.
 */
namespace CalendarCntl
{
  using cz.valvivex.com.EBooking;
  using CxControls;
  using CxLibrary;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  public partial class InfoSegment : System.Windows.Controls.UserControl
  {
    private InfoSegment()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The private constructor runs first so that InitializeComponent creates the named XAML
    /// elements before they are filled in.
    /// </summary>
    internal InfoSegment(VisualDateHeader vh)
      : this()
    {
      System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

      VisualDateSegment seg = vh.VisualDateSegment;
      this.Background = seg.Base.HeaderBrush;

      DateTime d = seg.Date;

      string text = d.ToString("dddd  dd.MM.yyyy");
      // Uppercases only the first character of the culture's day name. The format string always
      // yields text, so Substring has at least one character to work on.
      text = text.Substring(0, 1).ToUpper() + text.Substring(1, text.Length - 1);

      this.Date.Text = text;
      this.NameDay.Text = DateTimeEx.NameDay(d);

      this.NationDay.Text = DateTimeEx.NationalDay(d);
      // An empty holiday text collapses the line so it takes no space.
      if (this.NationDay.Text == "")
        this.NationDay.Visibility = System.Windows.Visibility.Collapsed;

      // Counts weeks that start on Monday, with week 1 being the first week that has at least four
      // days in the new year.
      this.Week.Text = culture.Calendar.GetWeekOfYear(d, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) + ". týden";

      // Free days replace the header brush set earlier with the free-day brush and show the
      // holiday in orange-red.
      if (seg.IsFreeDay())
      {
        this.Background = seg.Base.FreeDaysBrush;
        this.NationDay.Foreground = System.Windows.Media.Brushes.OrangeRed;
      }
      
      if (seg.Base.Grouping == DateSegmentGrouping.DateOnly || vh is VisualHeaderGroup)
        this.CalenName.Visibility = System.Windows.Visibility.Collapsed;
      else
        this.CalenName.Text = seg.CalendarName;

      if (this.Picture.Source == null)
        this.Picture.Visibility = System.Windows.Visibility.Collapsed;

      double time_pour = 0;
      TimeSpan time_pour_app = new TimeSpan();
      TimeSpan time_pour_wtm = new TimeSpan();
      TimeSpan time_eight_hours = new TimeSpan();

      foreach (VisualDateSegment seg_var in vh.VisualDateSegment.Group)
      {
        // Each segment in the group adds 8 hours, which is used as the fallback working time.
        time_eight_hours = time_eight_hours.Add(TimeSpan.FromHours(8));

        foreach (var app in seg_var.VisualAppointments)
        {
          time_pour_app = time_pour_app.Add(app.Time);
          time_pour = time_pour + 1;
        }

        foreach (var wtm in seg_var.VisualWorkingTimes)
        {
          time_pour_wtm = time_pour_wtm.Add(wtm.Time);
        }
      }

      NumberApps.Text = time_pour.ToString();

      // With no working times, the fallback is 8 h per segment. For example, 3 segments give 24 h,
      // shown as "Neurčena (24h. )".
      if (time_pour_wtm.TotalMinutes == 0)
      {
        time_pour_wtm = time_eight_hours;
        WorkingHours.Text = "Neurčena (" + TimeSpanToHourMin(time_pour_wtm) + " )";
      }
      else
        WorkingHours.Text = TimeSpanToHourMin(time_pour_wtm);

      TimeSpan timespan_print_text = time_pour_wtm - time_pour_app;

      // When appointments exceed the working time, free time is clamped to zero instead of going
      // negative.
      timespan_print_text = (timespan_print_text.TotalMinutes < 0) ? new TimeSpan() : timespan_print_text;
      FreeTime.Text = TimeSpanToHourMin(timespan_print_text);

      // The ratio is rounded to two decimals. For example, 6 h of appointments in 8 h gives 0.75,
      // shown as "75 %".
      double percent = Math.Round(time_pour_app.TotalMinutes / time_pour_wtm.TotalMinutes, 2);
      Capacity.Text = (percent * 100).ToString() + " %";

      this.PercentBarFill.Fill = System.Windows.Media.Brushes.White;

      var temp_w = 0.0;

      // The fill width is proportional below 100 % and capped at the full bar width from 100 % up.
      if ( percent < 1)    
        temp_w = PercentBarBootom.Width * percent;    
      else    
        temp_w = PercentBarBootom.Width;

      temp_w = (temp_w < 0) ? 0.0 : temp_w;

      PercentBarFill.Width = temp_w;

      if (percent > 1)
         Capacity.Foreground = System.Windows.Media.Brushes.Crimson;

    }

    /// <summary>
    /// Truncates to whole hours and whole remaining minutes, and leaves out the minutes part when
    /// it is zero. For example, 90.5 min gives "1h. 30m." and 120 min gives "2h.".
    /// </summary>
    private string TimeSpanToHourMin(TimeSpan time)
    {
      double hours = (int) (time.TotalMinutes / 60);
      double minutes = (int) (time.TotalMinutes % 60);
      string text = hours.ToString() + "h.";

      if (minutes > 0)
        text = text + " " + minutes.ToString() + "m.";

      return text;
    }
  }
}
