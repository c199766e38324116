/*
 * Fills a calendar header panel with the date, week number, name day, holiday, calendar name and a
 * workload summary for one day segment or for a group of segments. The public constructor picks
 * one of three initializers by header kind. Each one fills the text blocks and then passes totals
 * to SetAvailability, which writes the appointment count, hours, free time, capacity percent and
 * the width of the fill bar. The view model arrives later through the data context and is started
 * on the dispatcher, and Dispose hands it back.
 */
namespace EBooking.UserControls {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Globalization;
    using System.Windows.Threading;
    using CalendarCntl;
    using CxControls;
    using CxLibrary;

    /// <summary>
    /// Interaction logic for InfoSegment.xaml
    /// </summary>
    public partial class InfoSegment : UserControl, IDisposable {
        /// <summary>
        /// Group headers are routed by content type. A group with any other content type gets only
        /// the background, and its text blocks keep their markup defaults.
        /// </summary>
        public InfoSegment(VisualDateHeader vh) : this() {
            this.Background = DrawingEx.ToSolidBrush("#FF7092BE");
            if (vh is VisualHeaderGroup) {
                VisualHeaderGroup gvh = vh as VisualHeaderGroup;
                if (gvh.DateHeaderContentType == VisualDateHeader.HeaderDateContentType.CalendarName) {
                    this.InitHeaderGroupedByCalendar(vh);
                } else if (gvh.DateHeaderContentType == VisualDateHeader.HeaderDateContentType.Date) {
                    this.InitHeaderGroupedByDate(vh);
                }
            } else {
                this.InitDateHeader(vh);
            }
        }
        /// <summary>
        /// Shared setup that the public constructor reaches through this(). Every data context
        /// change queues Init at DataBind priority and gives the new model this control's
        /// dispatcher.
        /// </summary>
        private InfoSegment() {
            InitializeComponent();

            this.DataContextChanged += (s, e) => {
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => {
                    InfoSegmentModel model = this.DataContext as InfoSegmentModel;
                    if (model != null) {
                        model.Init(Dispatcher);
                    }
                }));
            };
        }
        /// <summary>
        /// Disposes only the model currently in the data context; a null or different data context
        /// is ignored.
        /// </summary>
        public void Dispose() {
            InfoSegmentModel model = this.DataContext as InfoSegmentModel;
            if (model != null) {
                model.Dispose();
            }
        }
        /// <summary>
        /// Upper-cases only the first character of the culture's day name and keeps the rest of the
        /// text as formatted.
        /// </summary>
        private static string GetDateString(VisualDateSegment vs) {
            string date = vs.Date.ToString("dddd  dd.MM.yyyy");
            date = date.Substring(0, 1).ToUpper() + date.Substring(1, date.Length - 1);
            return date;
        }
        /// <summary>
        /// Appointment time sums every appointment, but the count includes only appointments whose
        /// MaxPatientNum is above zero. A day with no working times contributes eight default hours
        /// instead.
        /// </summary>
        private void InitDateHeader(VisualDateHeader vh) {
            VisualDateSegment vs = vh.VisualDateSegment;
            DateTime adate = vs.Date;
            string date = adate.ToString("dddd  dd.MM.yyyy");
            date = date.Substring(0, 1).ToUpper() + date.Substring(1, date.Length - 1);
            this.Date.Text = date;
            this.NameDay.Text = adate.NameDay();
            this.NationDay.Text = adate.NationalDay();
            if (this.NationDay.Text == "") {
                this.NationDay.Visibility = Visibility.Collapsed;
            }
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Weeks start on Monday, and week one is the first week with at least four days in the
            // year.
            this.Week.Text = ci.Calendar.GetWeekOfYear(adate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) + ". týden";
            this.SetFreeDay(vs);

            if (vs.Base.Grouping == DateSegmentGrouping.ByDate || vh is VisualHeaderGroup) {
                this.CalenName.Visibility = Visibility.Collapsed;
            } else {

                this.CalenName.Text = vs.CalendarName;
            }
            int numapps = 0;
            TimeSpan apptime = new TimeSpan();
            TimeSpan worktime = new TimeSpan();
            TimeSpan deftime = new TimeSpan();
            foreach (VisualAppointment vapp in vs.VisualAppointments) {
                apptime = apptime.Add(vapp.Time);
                if (vapp.MaxPatientNum > 0) {
                    numapps++;
                }
            }
            if (vs.VisualWorkingTimes.Count() > 0) {
                foreach (var wt in vs.VisualWorkingTimes) {
                    worktime = worktime.Add(wt.Time);
                }
            } else {
                deftime = deftime.Add(TimeSpan.FromHours(8));
            }
            this.SetAvailability(numapps, apptime, worktime, deftime);
        }
        /// <summary>
        /// The group's first and last segments are found by their flags, not by their position in
        /// the list.
        /// </summary>
        private void InitHeaderGroupedByCalendar(VisualDateHeader vh) {
            VisualDateSegment vs = vh.VisualDateSegment; //group day
            //datum
            string date = string.Empty;
            VisualDateSegment first = vs.Group.FirstOrDefault(v => v.IsFirstInGroup);
            VisualDateSegment last = vs.Group.FirstOrDefault(v => v.IsLastInGroup);
            // A group running from the 1st of a month to that month's last day shows only the
            // capitalized month and year. Otherwise it shows the first date, and adds " - " and
            // the last date when they differ. A group spanning two months always gets the range
            // form, because dmax comes from the first date's month.
            if (first != null && last != null) {
                DateTime dmin = new DateTime(first.Date.Year, first.Date.Month, 1);
                DateTime dmax = dmin.AddMonths(1).AddDays(-1);
                if (first.Date.Day == 1 && last.Date == dmax) {
                    string month = first.Date.ToString("MMMM yyyy");
                    month = month.Substring(0, 1).ToUpper() + month.Substring(1, month.Length - 1);
                    date = month;
                } else {
                    date = InfoSegment.GetDateString(first);
                    if (first != last) {
                        string sdate = InfoSegment.GetDateString(last);
                        date = date + " - " + sdate;
                    }
                }
            }
            Date.Text = date;
            //tyden
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            first = first ?? vs;
            last = last ?? vs;
            DateTime adate = first.Date;
            Week.Text = ci.Calendar.GetWeekOfYear(adate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) + ". týden";

            // Name day, holiday and free-day styling appear only for a one-day group. For longer
            // groups the week number is also hidden once the span exceeds seven days, for example
            // when the last date falls eight days after the first.
            if (first == last) {
                NameDay.Text = adate.NameDay();
                NationDay.Text = adate.NationalDay();
                if (NationDay.Text == "") {
                    NationDay.Visibility = Visibility.Collapsed;
                }
                SetFreeDay(first);
            } else {
                NameDay.Visibility = Visibility.Collapsed;
                NationDay.Visibility = Visibility.Collapsed;
                if ((last.Date - first.Date).TotalDays > 7) {
                    Week.Visibility = Visibility.Collapsed;
                } else {
                    Week.Visibility = Visibility.Visible;
                }
            }
            CalenName.Text = vs.CalendarName;
            this.SetAvailabilityGroupedHeader(vh);
        }
        /// <summary>
        /// The calendar name is shown only when the group holds exactly one segment.
        /// </summary>
        private void InitHeaderGroupedByDate(VisualDateHeader vh) {
            VisualDateSegment vs = vh.VisualDateSegment; //group day
                                                         //datum
            DateTime adate = vs.Date;
            string date = adate.ToString("dddd  dd.MM.yyyy");
            date = date.Substring(0, 1).ToUpper() + date.Substring(1, date.Length - 1);
            Date.Text = date;
            // tyden
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            Week.Text = ci.Calendar.GetWeekOfYear(adate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) + ". týden";
            NameDay.Text = adate.NameDay();
            NationDay.Text = adate.NationalDay();
            if (NationDay.Text == "") {
                NationDay.Visibility = Visibility.Collapsed;
            }
            SetFreeDay(vs);
            if (vs.Group.Count() == 1) {
                VisualDateSegment vsx = vs.Group.FirstOrDefault();
                if (vsx != null) {
                    this.CalenName.Text = vsx.CalendarName;
                }
            } else {
                this.CalenName.Visibility = Visibility.Collapsed;
            }
            this.SetAvailabilityGroupedHeader(vh);
        }
        /// <summary>
        /// A worktime of zero means no working times were found, so the default hours take its
        /// place and are labelled as unspecified. Example: no working times and 6 h of appointments
        /// give 8h. of default time, 2h. free, a ratio of 0.75, "75 %" and a bar 75 of 100 units
        /// wide.
        /// </summary>
        private void SetAvailability(int numapps, TimeSpan apptime, TimeSpan worktime, TimeSpan deftime) {
            this.NumberApps.Text = numapps.ToString();
            if (worktime.TotalMinutes == 0) {
                worktime = deftime;
                this.WorkingHours.Text = "Neurčena (" + TimeSpanToHourMin(worktime) + " )";
            } else {
                string stext = TimeSpanToHourMin(worktime + deftime);
                worktime = worktime + deftime;
                if (deftime.TotalMinutes > 0) {
                    stext = stext + " (Neurčena " + TimeSpanToHourMin(deftime) + " )";
                }
                this.WorkingHours.Text = stext;
            }
            // Free time is clamped at zero when appointments exceed working time.
            TimeSpan free = worktime - apptime;
            if (free.TotalMinutes < 0) {
                free = new TimeSpan();
            }
            this.FreeTime.Text = TimeSpanToHourMin(free);
            // The ratio is rounded to two decimals before scaling, and the bar is capped at full
            // width. For example, 10 h booked against 8 h shows "125 %" in crimson with a full
            // bar.
            double percents = Math.Round(apptime.TotalMinutes / worktime.TotalMinutes, 2);
            this.Capacity.Text = (percents * 100).ToString() + " %";
            this.PercentBarFill.Fill = Brushes.White;
            double width = 0;
            if (percents < 1) {
                width = this.PercentBarBootom.Width * percents;
            } else {
                width = this.PercentBarBootom.Width;
            }
            if (width < 0) width = 0;
            this.PercentBarFill.Width = width;
            if (percents > 1) {
                this.Capacity.Foreground = Brushes.Crimson;
            }
        }
        /// <summary>
        /// Sums the same totals as InitDateHeader over every segment in the group. Each segment
        /// without working times adds eight default hours, so three such segments give 24 h.
        /// </summary>
        private void SetAvailabilityGroupedHeader(VisualDateHeader vh) {
            int numapps = 0;
            TimeSpan apptime = new TimeSpan();
            TimeSpan worktime = new TimeSpan();
            TimeSpan deftime = new TimeSpan();
            foreach (VisualDateSegment vs in vh.VisualDateSegment.Group) {
                foreach (VisualAppointment vapp in vs.VisualAppointments) {
                    apptime = apptime.Add(vapp.Time);
                    if (vapp.MaxPatientNum > 0) {
                        numapps++;
                    }
                }
                if (vs.VisualWorkingTimes.Count() > 0) {
                    foreach (var wt in vs.VisualWorkingTimes) {
                        worktime = worktime.Add(wt.Time);
                    }
                } else {
                    deftime = deftime.Add(TimeSpan.FromHours(8));
                }
            }
            this.SetAvailability(numapps, apptime, worktime, deftime);
        }
        /// <summary>
        /// On a free day, swaps in a second background brush and colors the holiday text; other
        /// days keep the constructor's brush.
        /// </summary>
        private void SetFreeDay(VisualDateSegment vs) {
            if (vs.IsFreeDay()) {
                this.Background = DrawingEx.ToSolidBrush("#FF456898");
                this.NationDay.Foreground = Brushes.OrangeRed;
            }
        }
        /// <summary>
        /// Splits total minutes into whole hours and leftover minutes and drops seconds. For
        /// example, 90 minutes gives "1h. 30m." and 120 minutes gives "2h.", because zero minutes
        /// are left out.
        /// </summary>
        private string TimeSpanToHourMin(TimeSpan time) {
            int hr = (int)(time.TotalMinutes / 60);
            int m = (int)(time.TotalMinutes % 60);
            string result = hr.ToString() + "h.";
            if (m > 0) {
                result = result + " " + m.ToString() + "m.";
            }
            return result;
        }
    }
}
