using CalendarCntl.Contract;
using CalendarCntlTypes;
using cz.valvivex.com.EBooking;
using EbookingContract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EBooking
{
  public class Workload
  {
    /// <summary>
    /// Najde pole obsazenosti pro poozadavky uvedene data
    /// </summary>
    public static IEnumerable<WorkLoadSegment> GetWorkload(IEnumerable<IAppointment> appointments, IEnumerable<TimeSegment> timeSegments, IEnumerable<IDateSegmentRef> datesRq)
    {
      return GetWorkload(appointments, timeSegments, datesRq, null);
    }

    /// <summary>
    /// Najde pole obsazenosti pro poozadavky uvedene data
    /// </summary>
    public static IEnumerable<WorkLoadSegment> GetWorkload(IEnumerable<IAppointment> appointments, IEnumerable<TimeSegment> timeSegments, IEnumerable<IDateSegmentRef> datesRq,
      IEnumerable<DayNote> dayNotes)
    {
      Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetWorkload|{System.DateTime.Now.ToString("o")}|Dates: {datesRq.FirstOrDefault()} - {datesRq.LastOrDefault()}");

      var result = new List<WorkLoadSegment>();

      var minutesOfDay = new List<MinuteOfDay>();

      //Protoze se urcuje pracovni doba jako reference na nejaky useru - neni pro tuto metodu 
      //zadavana.naplni se pokud pro pozadovane datum je pracovni doba zadana
      //pokud neni, vratis se na 8h napevno

      var foundedWorkTime = true;

      foreach (var dateRq in datesRq)
      {
        minutesOfDay.Clear();

        for (var counter = 0; counter < 1440; counter++)
        {
          minutesOfDay.Add(new MinuteOfDay(counter));
        }

        //vraceni hodnot pracovni doby
        var pracovniDobaCalendarTimeSegments = timeSegments.Where(x => x.Date == dateRq.Date);

        //Z time segmentu udelame plnou pracovni dobu s navazujii minutou
        foreach (var timeSegment in pracovniDobaCalendarTimeSegments)
        {
          var _beginMin = timeSegment.BeginTime.TotalMinutes;
          var _endMin = timeSegment.EndTime.TotalMinutes;

          for (var counter = _beginMin; counter <= _endMin; counter++)
          {
            var mod = minutesOfDay.Where(x => x.minute == counter).FirstOrDefault();
            if (mod != null)
            {
              mod.isWorkTime = true;
            }
          }
        }

        //overime, ze jestli je to pracovni doba (z appointmentu pro dany den)
        var pracovniDobaAppointments = appointments.Where(app => app.Source == AppointmentSource.WhException && app.Date.Date == dateRq.Date).ToArray();

        var hasAppointments = pracovniDobaAppointments.Any();

        //pokud existuje
        if (hasAppointments)
        {
          foreach (var app in pracovniDobaAppointments)
          {
            var _beginMin = app.BeginTime.TotalMinutes;
            var _endMin = app.EndTime.TotalMinutes;

            for (var counter = _beginMin; counter <= _endMin; counter++)
            {
              var mod = minutesOfDay.Where(x => x.minute == counter).FirstOrDefault();
              if (mod != null)
              {
                mod.isWorkTime = true;
              }
            }
          }
        }

        var minutesOfDayFiltred = minutesOfDay.Where(x => x.isWorkTime);

        if (minutesOfDayFiltred.Count() == 0)
        {
          foundedWorkTime = false;
          minutesOfDayFiltred = minutesOfDay;
        }
        else
        {
          foundedWorkTime = true;
        }

        //ted se budou rpohledavat vsechny a jinou segment MUSE
        foreach (var app in appointments.Where(x => x.FreeAppointment == false && x.Date == dateRq.Date))
        {
          var _beginMin = app.BeginTime.TotalMinutes;
          var _endMin = app.EndTime.TotalMinutes;
          
          //jdem v intervalech
          for (var counter = _beginMin; counter <= _endMin; counter++)
          {
            var mod = minutesOfDayFiltred.Where(x => x.minute == counter).FirstOrDefault();
            if (mod != null)
            {
              mod.isUsed = true;
            }
          }
        }

        //ted jeste vemu jine useraky z pole, ktere se kresli jinym barvou
        var otherUserAppointments = appointments.Where(x => x.FreeAppointment == true && (x.Date == dateRq.Date));

        var counting = 0;
        foreach (var app in otherUserAppointments)
        {
          //ted si vemu segment, ktere odpovida dane poutave
          var a = timeSegments.Where(x =>
            x.Date == dateRq.Date &&
            x.BeginTime == app.BeginTime &&
            x.EndTime == app.EndTime);

          if (a.Count() > 0)
          {
            counting += a.First().UnitTime;
          }
          else
          {
            counting += 15;
          }          
        }        

        int sumAll = 0 ;
        int sumUsed = 0;

        if (foundedWorkTime)
        {
          sumAll = minutesOfDayFiltred.Where(x => x.isWorkTime).Sum(x => 1);
        }
        else
        {
          sumAll = 60 * 8;
        }

        sumUsed = minutesOfDayFiltred.Where(x => x.isUsed).Sum(x => 1);        

        if(sumUsed == 0)
        {
          if (appointments.Where(x => x.Date == dateRq.Date).Count() > 0)
          {
            sumUsed = 1;
          }
        }

        //Je nutny pridat dodatecny pocitadlo, ktere si naroduje pocet minut pro priojekan pizadavky z denni
        sumUsed += counting;

        var val = (100f / sumAll * sumUsed);

        //pokud je hodnota mezi 0 a 1
        if (val > 0f && val < 1f)
        {
          val = 1f;
        }

        int workLoad = (int)val;

        checkAndSetWHHoliday(appointments, dateRq, out bool isWholeDayHoliday, out bool isPartDayHoliday, out string wholeDayHolidayColor, out string partDayHolidayColor);

        if (null != dayNotes)
        {
          var dayNoteExists = Convert.ToBoolean(dayNotes.ToArray().Where(d => d.Date.Equals(dateRq.Date)).Count());
          result.Add(new WorkLoadSegment(dateRq.Date, workLoad, isWholeDayHoliday, dayNoteExists, wholeDayHolidayColor, isPartDayHoliday, partDayHolidayColor));
        }
        else
        {
          result.Add(new WorkLoadSegment(dateRq.Date, workLoad, isWholeDayHoliday, false, wholeDayHolidayColor, isPartDayHoliday, partDayHolidayColor));
        }

      }

      Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetWorkload|{System.DateTime.Now.ToString("o")}|Dates: {datesRq.FirstOrDefault()} - {datesRq.LastOrDefault()}");

      return result;
    }

    /// <summary>
    /// Provides details needed to paint holiday parts of Workload.
    /// </summary>
    /// <param name="appointments">Appointments need to get the holidays.</param>
    /// <param name="dateRq">Date of current WorkloadSegment.</param>
    /// <param name="isWholeDayHoliday">True, if the holiday appointment is whole-day one.</param>
    /// <param name="isPartDayHoliday">True, if there is a part-day holiday and no whole-day one.</param>
    /// <param name="wholeDayHolidayColor">Contains the color of whole-day holiday, if the present. Otherwise empty.</param>
    /// <param name="partDayHolidayColor">Contains the color of part-day holiday, if the present. Otherwise empty.</param>
    private static void checkAndSetWHHoliday(IEnumerable<IAppointment> appointments, IDateSegmentRef dateRq, out bool isWholeDayHoliday,
      out bool isPartDayHoliday, out string wholeDayHolidayColor, out string partDayHolidayColor)
    {
      isWholeDayHoliday = HolidayHelper.IsWholeDayHoliday(appointments, dateRq);
      isPartDayHoliday = false;
      if (!isWholeDayHoliday)
      {
        isPartDayHoliday = HolidayHelper.IsPartDayHoliday(appointments, dateRq);
      }      

      wholeDayHolidayColor = string.Empty;
      if (isWholeDayHoliday)
      {
        var holiday = appointments.Where(
          app => app.Source == AppointmentSource.WhException && (app.Duration == 1439 || (app.EndTime - app.BeginTime).TotalSeconds == 86399) && app.Date == dateRq.Date)
            .FirstOrDefault();
        if (null != holiday)
        {
          wholeDayHolidayColor = holiday.Color.ToString();
        }
      }

      partDayHolidayColor = string.Empty;
      if (isPartDayHoliday)
      {
        var holiday = appointments.Where(
          app => app.Source == AppointmentSource.WhException && app.Date == dateRq.Date)
            .FirstOrDefault();
        if (null != holiday)
        {
          partDayHolidayColor = holiday.Color.ToString();
        }
      }
    }

    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(Workload).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(Workload).ToString()}", "1");

    /// <summary>
    /// Class umoznujici reprezentovat vlastnne zalozky EBooking/Workload a pracovni doby
    /// Aby to slo jednodusse vyuzit jsou tam minuty hodinziden pridane
    /// </summary>
    class MinuteOfDay
    {
      public bool isUsed = false;

      public bool isWorkTime = false;

      public int minute;

      public MinuteOfDay(int minute)
      {
        this.minute = minute;
      }
    }
  }
}
