/*
 * Finds free gaps inside a time window that are at least a given number of minutes long, by
 * sweeping the sorted appointments with a cursor. Both methods run the same sweep; the second
 * takes its minutes from ActivityInfo.Duration and yields nothing when the activity is null. Both
 * are iterators, so nothing is computed until the result is enumerated.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EbookingContract
{
    public class TimeSegmentHelper
    {
        public static IEnumerable<Tuple<TimeSpan, TimeSpan>> GetHightlightFreeTime(int duration,
            Appointment[] appointmentsInDateRef, TimeSpan tsBeginTime, TimeSpan tsEndTime)
        {
            // Keeps appointments that overlap the window; one ending exactly at the window start
            // is dropped, one starting exactly at its end is kept.
            IOrderedEnumerable<Appointment> apps = appointmentsInDateRef.Where(
                delegate (Appointment app)
                {
                    return !(app.EndTime <= tsBeginTime || app.BeginTime > tsEndTime);
                }).OrderBy(a => a.BeginTime);

            // The cursor marks the end of the busy time seen so far. Example: window 8:00–12:00,
            // duration 30, appointments 8:30–9:00, 8:45–10:00 and 11:50–12:30 yield 8:00–8:30 and
            // 10:00–11:50, and no trailing gap.
            var prevAppEndTime = tsBeginTime;
            foreach (Appointment app in apps)
            {
                if (prevAppEndTime >= tsEndTime) break;
                // A gap exists only when the appointment starts after the cursor; the cursor then
                // jumps to that appointment's end.
                if (app.BeginTime > prevAppEndTime)
                {
                    if (duration <= (app.BeginTime - prevAppEndTime).TotalMinutes)
                    {
                        yield return Tuple.Create(prevAppEndTime, app.BeginTime);
                    }
                    prevAppEndTime = app.EndTime;
                }
                else
                {
                    // An overlapping or adjacent appointment only pushes the cursor forward when
                    // it ends later.
                    if (app.BeginTime <= prevAppEndTime)
                    {
                        prevAppEndTime = app.EndTime > prevAppEndTime ? app.EndTime : prevAppEndTime;
                    }
                }

            }
            // Trailing gap from the last busy end to the window end.
            if (prevAppEndTime < tsEndTime)
            {
                if (duration <= (tsEndTime - prevAppEndTime).TotalMinutes)
                {
                    yield return Tuple.Create(prevAppEndTime, tsEndTime);
                }

            }
        }

        /// <summary>
        /// Same sweep as GetHightlightFreeTime, with the minimum length taken from
        /// activity.Duration.
        /// </summary>
        public static IEnumerable<Tuple<TimeSpan, TimeSpan>> GetHightlightTimes(ActivityInfo activity
            , Appointment[] appointmentsInDateRef, TimeSpan tsBeginTime, TimeSpan tsEndTime)
        {
            if (activity != null)
            {
                
                IOrderedEnumerable<Appointment> apps = appointmentsInDateRef.Where(
                    delegate (Appointment app)
                    {
                        return !(app.EndTime <= tsBeginTime || app.BeginTime > tsEndTime);
                    }).OrderBy(a => a.BeginTime);

                   

                

                var prevAppEndTime = tsBeginTime;
                foreach (Appointment app in apps)
                {
                    if (prevAppEndTime >= tsEndTime) break;
                    if (app.BeginTime > prevAppEndTime)
                    {
                        if (activity.Duration <= (app.BeginTime - prevAppEndTime).TotalMinutes) 
                        {
                            
                            yield return Tuple.Create(prevAppEndTime, app.BeginTime);
                        }
                        prevAppEndTime = app.EndTime;
                    }
                    else
                    {
                        if (app.BeginTime <= prevAppEndTime)
                        {
                            prevAppEndTime = app.EndTime > prevAppEndTime ? app.EndTime : prevAppEndTime;
                        }
                    }

                }
                if (prevAppEndTime < tsEndTime)
                {
                    if (activity.Duration <= (tsEndTime-prevAppEndTime).TotalMinutes)
                    {
                        yield return Tuple.Create(prevAppEndTime, tsEndTime);
                    }

                }
            }
        }

    }
}
