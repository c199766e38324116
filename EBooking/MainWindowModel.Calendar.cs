/*
 * Turns a calendar navigation command into a new cursor date, the first day of the displayed range
 * and the list of day segments to show. CalendarNavigation first settles a cursor, defaulting to
 * today within the configured visible hours. It then adapts the command to the current display
 * range, moves the start date, and decides how many days to build and where the range begins. It
 * builds one segment per day and selected calendar, ordered calendar-first or day-first depending
 * on GroupByCalen, and publishes the list through a field, a subject and the event args together.
 * The TRACE define keeps the Trace calls compiled in; they still write only while ssIntf.Enabled
 * is set.
 */
#define TRACE

using CalendarCntl.Contract;
using valvivex.lib;
using CxLibrary;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;

namespace EBooking
{
    public partial class MainWindowModel
    {
        public void CalendarNavigation(NavigationCommandEventArgs e)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]+CalendarNavigation|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            // This cursor object is changed at the end and handed back through e.CursorRef, so a
            // caller that passed a cursor gets the same instance back, moved to the new date.
            DateTimeSegmentRef curRef = e.CursorRef;
            var navCmd = e.NavCommand;

            // Without a cursor, one is placed on today. The view top defaults to 07:00 and the
            // span to 8 hours unless Config overrides them. With the defaults, 10:20 stays 10:20,
            // 06:30 moves up to 07:00, and 16:10 moves back to 15:00, the end of the visible span.
            if (curRef == null)
            {
                // jestli se neposlaly zde default datum tak radeji pouzit pro inicializaci datum dnesni
                TimeSpan viewTopTime = new TimeSpan(7, 0, 0);
                if (Config.ViewTopTime != null)
                {
                    viewTopTime = Config.ViewTopTime.Value;
                }
                int hourPerView = 8;
                if (Config.HoursPerView != null)
                {
                    hourPerView = Config.HoursPerView.Value;
                }
                TimeSpan actualTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);
                TimeSpan tsBottom = viewTopTime;
                TimeSpan tsTop = viewTopTime.Add(new TimeSpan(hourPerView, 0, 0));

                if (viewTopTime <= actualTime && tsTop >= actualTime)
                {
                    curRef = new DateTimeSegmentRef(Guid.Empty, DateTime.Today + new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0));
                }
                else if (actualTime < tsBottom)
                {
                    curRef = new DateTimeSegmentRef(Guid.Empty, DateTime.Today + viewTopTime);
                }
                else
                {
                    curRef = new DateTimeSegmentRef(Guid.Empty, DateTime.Today + tsTop);
                }
            }

            // A day view has no page unit, so the page keys step one day, the same as Next and
            // Prev.
            if (DisplayRangeEx == DisplayRangeTypeEx.Day)
            {
                if (navCmd == NavigationCommand.NextPage) navCmd = NavigationCommand.Next;
                if (navCmd == NavigationCommand.PreviousPage) navCmd = NavigationCommand.Previous;
            }

            var startDate = curRef.Date;

            // Direct navigation takes its date from NavDateSegment and is then handled exactly
            // like Up, so the range is rebuilt around that date without any further move.
            if (navCmd == NavigationCommand.DirectNavigation || navCmd == NavigationCommand.DirectNavigationAppend)
            {
                startDate = e.NavDateSegment.Date;
                navCmd = NavigationCommand.Up;
            }

            // In working-day ranges the start steps back over days for which IsWeekendDay is true,
            // so a Sunday start becomes the Friday before.
            if (navCmd == NavigationCommand.Up && isDisplayRangeTypeExWorkingDaysOnly(DisplayRangeEx))
            {
                while (startDate.IsWeekendDay()) startDate = startDate.AddDays(-1);
            }

            // Next and Prev move by one step through moveDate, which decides the step size.
            if (navCmd == NavigationCommand.Next)
            {
                startDate = moveDate(startDate, 1);
            }
            else if (navCmd == NavigationCommand.Previous)
            {
                startDate = moveDate(startDate, -1);
            }
            else if (navCmd == NavigationCommand.NextPage)
            {
                // Week and two-week ranges both page by seven days; the two-week layout is set
                // later through firstDayForRange.
                if (isDisplayRangeTypeExWeek(DisplayRangeEx))
                {
                    startDate = startDate.AddDays(7);
                }
                else if (DisplayRangeEx == DisplayRangeTypeEx.TwoWeeks)
                {
                    startDate = startDate.AddDays(7);
                }
                else if (DisplayRangeEx == DisplayRangeTypeEx.Month)
                {
                    // Early in the month (day 1 to 4), and still in the same month as
                    // NavDateSegment, the start is first pulled back to the last day of the
                    // previous month before moveMonth runs. For example, 3 March becomes 28 or 29
                    // February. This step also drops the time of day.
                    if (startDate.Day < 5)
                    {
                        if (startDate.Month == e.NavDateSegment.Date.Month)
                        {
                            startDate = new DateTime(startDate.Year, startDate.Month, 1);
                            startDate = startDate.AddDays(-1);
                        }
                    }

                    startDate = moveMonth(startDate, 1);
                }
            }
            else if (navCmd == NavigationCommand.PreviousPage)
            {
                if (isDisplayRangeTypeExWeek(DisplayRangeEx))
                {
                    startDate = startDate.AddDays(-7);
                }
                else if (DisplayRangeEx == DisplayRangeTypeEx.TwoWeeks)
                {
                    startDate = startDate.AddDays(-7);
                }
                else if (DisplayRangeEx == DisplayRangeTypeEx.Month)
                {
                    // When paging back, the same early-month adjustment applies only if the
                    // start's month number is greater than the month of NavDateSegment.
                    if (startDate.Day < 5)
                    {
                        if (startDate.Month > e.NavDateSegment.Date.Month)
                        {
                            startDate = new DateTime(startDate.Year, startDate.Month, 1);
                            startDate = startDate.AddDays(-1);
                        }
                    }

                    startDate = moveMonth(startDate, -1);
                }
            }

            // pocet dni ktere se maji zobrazit
            var presetCount = 1;

            if (DisplayRangeEx == DisplayRangeTypeEx.Day)
            {
                presetCount = 1;
            }
            else if (isDisplayRangeTypeExWorkingDaysOnly(DisplayRangeEx))
            {
                if (isDisplayRangeTypeExWeek(DisplayRangeEx)) presetCount = 5;
                if (DisplayRangeEx == DisplayRangeTypeEx.TwoWeeks) presetCount = 5 * 2;
                if (DisplayRangeEx == DisplayRangeTypeEx.Month) presetCount = 5 * 4 + 3;
            }
            else if (isDisplayRangeTypeExWeek(DisplayRangeEx)) presetCount = 7;
            else if (DisplayRangeEx == DisplayRangeTypeEx.TwoWeeks) presetCount = 7 * 2;
            else if (DisplayRangeEx == DisplayRangeTypeEx.Month) presetCount = 31;

            var firstDayForRange = startDate.Date;

            // Multi-day ranges are anchored: weeks to beginOfWeek, months to day 1, and two weeks
            // to a week start chosen by the command. Next anchors on the day before startDate,
            // PageUp on the day before NavDateSegment, and PageDown on NavDateSegment itself. A
            // day view keeps startDate.
            if (presetCount > 1)
            {
                if (isDisplayRangeTypeExWeek(DisplayRangeEx))
                {
                    firstDayForRange = beginOfWeek(firstDayForRange);
                }
                else if (DisplayRangeEx == DisplayRangeTypeEx.TwoWeeks)
                {
                    if (navCmd == NavigationCommand.Up) firstDayForRange = beginOfWeek(startDate);
                    if (navCmd == NavigationCommand.Previous) firstDayForRange = beginOfWeek(startDate);
                    if (navCmd == NavigationCommand.Next) firstDayForRange = beginOfWeek(startDate.AddDays(-1));
                    if (navCmd == NavigationCommand.PreviousPage) firstDayForRange = beginOfWeek(e.NavDateSegment.Date.AddDays(-1));
                    if (navCmd == NavigationCommand.NextPage) firstDayForRange = beginOfWeek(e.NavDateSegment.Date);
                }
                else if (DisplayRangeEx == DisplayRangeTypeEx.Month)
                {
                    firstDayForRange = new DateTime(firstDayForRange.Year, firstDayForRange.Month, 1);
                }
            }

            // When Next or Prev arrives while the cursor and NavDateSegment are on different days,
            // the count drops to 0 and an empty segment list is published, but the cursor still
            // moves.
            if (navCmd == NavigationCommand.Next || navCmd == NavigationCommand.Previous)
            {
                if (curRef.Date.Date != e.NavDateSegment.Date.Date)
                {
                    presetCount = 0;
                }
            }

            var descriptions = new List<DateSegmentDescription>();

            var calensToLoad = new List<cz.valvivex.com.EBooking.Calendar>();

            // SelCalens is read once into a local so both loops see the same selection.
            var selCalens = SelCalens;

            foreach (var calen in selCalens)
                calensToLoad.Add(calen);

            // The loops add a day before each use, so the date starts one day before the range.
            var date = firstDayForRange.AddDays(-1);

            // Calendar-first layout: each calendar gets its own run of presetCount days, and its
            // first and last built days are flagged as group edges. Two calendars over a
            // working-day week give 10 segments: Mon to Fri for the first calendar, then Mon to
            // Fri for the second.
            if (selCalens.Length > 0 && this.GroupByCalen)
            {
                foreach (var calen in calensToLoad)
                {
                    date = firstDayForRange.AddDays(-1);

                    // ii counts only the days that are built; weekend days skipped in working-day
                    // modes move the date on without raising ii.
                    for (var ii = 0; ii < presetCount;)
                    {
                        date = date.AddDays(1);
                        if (isDisplayRangeTypeExWorkingDaysOnly(DisplayRangeEx) && date.IsWeekendDay())
                        {
                            //nenecham to jit do description
                        }
                        else
                        {
                            var newDescription = createDateSegment(date, calen);
                            newDescription.IsFirstInGroup = false;
                            newDescription.IsLastInGroup = false;

                            if (ii == 0)
                                newDescription.IsFirstInGroup = true;

                            if (ii == presetCount - 1)
                                newDescription.IsLastInGroup = true;

                            descriptions.Add(newDescription);
                            ii++;
                        }
                    }
                }
            }
            else
            {
                // Day-first layout: each built day holds one segment per calendar, and the first
                // and last calendar mark the group edges. With no selected calendars the days
                // still advance but nothing is added, so the list comes out empty.
                for (var ii = 0; ii < presetCount;)
                {
                    date = date.AddDays(1);
                    if (isDisplayRangeTypeExWorkingDaysOnly(DisplayRangeEx) && date.IsWeekendDay())
                    {

                    }
                    else
                    {
                        for (int jj = 0; jj < calensToLoad.Count; jj++)
                        {
                            var calen = calensToLoad[jj];

                            var newDescription = createDateSegment(date, calen);
                            newDescription.IsFirstInGroup = false;
                            newDescription.IsLastInGroup = false;

                            if (jj == 0)
                                newDescription.IsFirstInGroup = true;

                            if (jj == calensToLoad.Count - 1)
                                newDescription.IsLastInGroup = true;

                            descriptions.Add(newDescription);
                        }
                        ii++;
                    }
                }
            }

            // The same list is stored as the visible set, pushed to subscribers of
            // dateSegmentsDescriptionsSubject and returned in the args, so all three hold the same
            // result.
            visibleDateSegmentDescriptions = descriptions;
            dateSegmentsDescriptionsSubject.OnNext(descriptions);

            e.ReturnDateSegments = descriptions;

            // The cursor takes the moved start date, while FirstDayForDisplayRange holds the
            // anchored range start. In a week view the two differ unless the start already falls
            // on the first day of the week.
            curRef.Date = startDate;

            FirstDayForDisplayRange = firstDayForRange;

            e.CursorRef = curRef;

            OnPropertyChanged("CalendarNavigation", true);

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]-CalendarNavigation|{1}|cmd:{2}|cursorDate:{3}|dateSegmentsCount:{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), e.NavCommand, curRef.Date, descriptions.Count));
        }
    }
}
