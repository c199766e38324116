/*
 * Expands a print request into the (calendar, day) pairs that should be printed. Callers set the
 * properties first and then call GetDateSegmentsToPrint. PrintPlanMode decides which days are
 * used: Date alone, the Monday-based week around Date, the whole month of Date, or every day from
 * Date to EndDate. Each day is then paired with Calendar alone, or with every calendar in the
 * chosen set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class PrintWorkload
    {
        public Guid[] AllCals { set; get; }
        public Guid Calendar { get; set; }
        public DateTime Date { get; set; }
        public DateTime EndDate { get; set; }
        public AppointmentCli[] PatientAppointments { get; set; }
        public DateSegmentRef[] PatientDateRefs { get; set; }
        public string PatientID { get; set; }
        public PrintPlanModeEnum PrintPlanMode { get; set; }
        public Guid[] SelectedCals { get; set; }

        /// <summary>
        /// allcalendars picks the calendar set: false pairs every day with Calendar only, true uses
        /// SelectedCals, or AllCals in PATIENT and CUSTOM mode when it is set.
        /// </summary>
        public DateSegmentRef[] GetDateSegmentsToPrint(bool allcalendars)
        {
            switch (PrintPlanMode)
            {
                case PrintPlanModeEnum.LIST:
                    if (allcalendars)
                    {
                        List<DateSegmentRef> drc = new List<DateSegmentRef>();
                        if (SelectedCals != null)
                        {
                            foreach (var cal in SelectedCals)
                            {
                                drc.Add(new DateSegmentRef(cal, Date));
                            }
                        }
                        // A null SelectedCals gives an empty array; Distinct drops repeated pairs
                        // according to DateSegmentRef's own equality.
                        return drc.Distinct().ToArray();
                    }
                    else
                    {
                        return new[] { new DateSegmentRef() { CalendarId = Calendar, Date = Date } };
                    }
                case PrintPlanModeEnum.week:
                    List<DateSegmentRef> wl = new List<DateSegmentRef>();
                    // Converts DayOfWeek (Sunday = 0) to days since Monday: Wednesday 3 gives (3 +
                    // 6) % 7 = 2, so i - 2 starts the week on Monday; Sunday 0 gives 6, stepping
                    // back to the preceding Monday.
                    int weekOffset = ((int)Date.DayOfWeek + 6) % 7;
                    if (allcalendars)
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            // Days form the outer loop, so the result is ordered by day and then
                            // by calendar.
                            foreach(var cal in SelectedCals ?? new Guid[0])
                            {
                                wl.Add(new DateSegmentRef() { Date = Date.AddDays(i - weekOffset), CalendarId = cal });
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            wl.Add(new DateSegmentRef() { Date = Date.AddDays(i - weekOffset), CalendarId = Calendar });
                        }
                    }
                    return wl.ToArray();
                case PrintPlanModeEnum.month:
                    List<DateSegmentRef> ml = new List<DateSegmentRef>();
                    // d is the first of Date's month and DaysInMonth gives the count, so a 30-day
                    // month yields 30 entries per calendar regardless of Date's day.
                    DateTime d = new DateTime(Date.Year, Date.Month, 1);
                    if (allcalendars)
                    {
                        for (int i = 0; i < DateTime.DaysInMonth(Date.Year, Date.Month); i++)
                        {
                            DateTime dn = d.AddDays(i);
                            foreach (var cal in SelectedCals ?? new Guid[0])
                            {
                                ml.Add(new DateSegmentRef() { Date = dn, CalendarId = cal });
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < DateTime.DaysInMonth(Date.Year, Date.Month); i++)
                        {
                            ml.Add(new DateSegmentRef() { Date = d.AddDays(i), CalendarId = Calendar });
                        }
                    }
                    return ml.ToArray();
                case PrintPlanModeEnum.patientSummary:
                case PrintPlanModeEnum.CUSTOM:
                    List<DateSegmentRef> cl = new List<DateSegmentRef>();
                    Guid[] calendars = allcalendars ? SelectedCals ?? new Guid[0] : new[] { Calendar };
                    // AllCals replaces SelectedCals only when both allcalendars is true and
                    // AllCals is not null.
                    if (allcalendars && AllCals != null)
                    {
                        calendars = AllCals;
                    }
                    // The range is inclusive. Date on the 1st and EndDate on the 3rd give Days = 2
                    // and i = 0..2, which is three days. An EndDate before Date yields no days,
                    // and partial days in the difference are truncated.
                    for (int i = 0; i <= (EndDate - Date).Days; i++)
                    {
                        DateTime cdn = Date.AddDays(i);
                        foreach (var cal in calendars)
                        {
                            cl.Add(new DateSegmentRef() { Date = cdn, CalendarId = cal });
                        }
                    }
                    return cl.ToArray();
                // Any other mode prints just Date for Calendar, the same as single-calendar LIST.
                default:
                    return new[] { new DateSegmentRef() { CalendarId = Calendar, Date = Date } };
            }

        }
    }
}
