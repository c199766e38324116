/*
 * Pushes a server-sent CalendarControlCommand into a CalendarCntl one setting at a time. Nullable
 * settings left null keep the control's current value. Most properties are written only when they
 * differ from what the control already holds. The appointment drop style is rebuilt from the
 * WorkingTimeOnly and Overlap pair whenever WorkingTimeOnly is present. When the trace switch is
 * on, each read and write of a control property is logged with the switch name, the calling stack
 * frame and a round-trip timestamp.
 */
using CalendarCntl;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EBooking
{
    public class CalendarCntlExtensions
    {
        /// <summary>
        /// Trace switch named after MainWindow in lower case and shared by every call. Its default
        /// value "1" turns logging on unless the application configuration sets the switch
        /// otherwise. Each trace line joins, with pipes, the bracketed switch name,
        /// CALENDARCONTROL, the property with get or set, the stack frame and the time.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(MainWindow).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(MainWindow).ToString(), "1");


        /// <summary>
        /// The command must not be null, since every block below reads its members without checking
        /// the command itself. Sending the same command twice rewrites the text size and the drop
        /// style, but leaves the other properties as they are because they are compared first.
        /// </summary>
        public static void ApplycalendarControlCommand(CalendarCntl.CalendarCntl calendarControl, CalendarControlCommand calendarControlCommand)
        {
            if (calendarControlCommand.StyleTextSize != null)
            {
                // There is no comparison with the current font here: the size code becomes a font
                // string only inside applyTextSize, so the font is replaced every time a size code
                // is present.
                applyTextSize(calendarControl, calendarControlCommand);
            }
            // Once this write has happened, the later CellsPerHour block normally finds the values
            // equal and only logs the read.
            if (calendarControlCommand.CellsPerHour != null && calendarControl.UnitsPerHour != calendarControlCommand.CellsPerHour.Value)
            {
                calendarControl.UnitsPerHour = calendarControlCommand.CellsPerHour.Value;
            }
            if (calendarControlCommand.HoursPerView != null && calendarControl.HoursPerView != calendarControlCommand.HoursPerView.Value)
            {
                calendarControl.HoursPerView = calendarControlCommand.HoursPerView.Value;
            }

            // Logged as a read of Face because the check below goes through Face.AppointmentFont.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|Face.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
            // Both text-size blocks go through applyTextSize, so whichever one runs, the font
            // string comes from the same size-code table.
            if (calendarControlCommand.StyleTextSize != null && !calendarControl.Face.AppointmentFont.Equals(calendarControlCommand.StyleTextSize))
            {
                applyTextSize(calendarControl, calendarControlCommand);
            }
            if (calendarControlCommand.CellsPerHour != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|UnitsPerHour.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                if (calendarControl.UnitsPerHour != calendarControlCommand.CellsPerHour.Value)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|UnitsPerHour.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                    calendarControl.UnitsPerHour = calendarControlCommand.CellsPerHour.Value;
                }
            }
            // Inside the null check, GetValueOrDefault and Value give the same value. A null
            // ViewTopTime leaves the control's top time untouched.
            if (calendarControlCommand.ViewTopTime != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ViewTopTime.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                if (calendarControl.ViewTopTime != calendarControlCommand.ViewTopTime.GetValueOrDefault())
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ViewTopTime.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                    calendarControl.ViewTopTime = calendarControlCommand.ViewTopTime.Value;                    
                }
            }
            // Unlike the settings around them, the scroll and drop animation times have no null
            // check. Every command's values are therefore compared and, if different, copied to
            // the control.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ScrollAnimationTime.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
            if (calendarControl.ScrollAnimationTime != calendarControlCommand.AnimationScrollTime)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ScrollAnimationTime.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                calendarControl.ScrollAnimationTime = calendarControlCommand.AnimationScrollTime;
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|DropAnimationTime.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
            if (calendarControl.DropAnimationTime != calendarControlCommand.AnimationDropTime)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|DropAnimationTime.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                calendarControl.DropAnimationTime = calendarControlCommand.AnimationDropTime;
            }


            // ViewHourMin and ViewHourMax are set in separate steps, so for a moment the control
            // holds the new minimum with the old maximum. For example, moving from 8–16 to 17–22
            // passes through 17–16.
            if (calendarControlCommand.ViewHourMin != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ViewHourMin.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                // The value is known to be non-null here, so the lifted nullable comparison acts
                // as a plain value comparison.
                if (calendarControl.ViewHourMin != calendarControlCommand.ViewHourMin)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ViewHourMin.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                    calendarControl.ViewHourMin = calendarControlCommand.ViewHourMin.Value;
                }
            }
            if (calendarControlCommand.ViewHourMax != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ViewHourMax.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                if (calendarControl.ViewHourMax != calendarControlCommand.ViewHourMax)
                {
                    // Unlike the earlier set traces, this one and the two below also log the new
                    // value as a fourth field.
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|ViewHourMax.set|{1}|{2}|{3}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o"), calendarControlCommand.ViewHourMax.Value));
                    calendarControl.ViewHourMax = calendarControlCommand.ViewHourMax.Value;                   
                }
            }
            if (calendarControlCommand.DontViewAppInCalendarCenter != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|DontViewAppInCalendarCenter.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                if (calendarControl.DontViewAppInCalendarCenter != calendarControlCommand.DontViewAppInCalendarCenter)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|DontViewAppInCalendarCenter.set|{1}|{2}|{3}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o"), calendarControlCommand.DontViewAppInCalendarCenter.Value));
                    calendarControl.DontViewAppInCalendarCenter = calendarControlCommand.DontViewAppInCalendarCenter.Value;                   
                }
            }
            if (calendarControlCommand.DontViewCurrentTime != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|DontViewCurrentTime.get|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                if (calendarControl.DontViewCurrentTime != calendarControlCommand.DontViewCurrentTime)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|DontViewCurrentTime.set|{1}|{2}|{3}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o"), calendarControlCommand.DontViewCurrentTime.Value));
                    calendarControl.DontViewCurrentTime = calendarControlCommand.DontViewCurrentTime.Value;
                }
            }
            // WorkingTimeOnly chooses between snapping to working time and placing by mouse, and
            // Overlap chooses whether drops may overlap; a null Overlap counts as false. For
            // example, WorkingTimeOnly true with Overlap null gives
            // SnapToWorkingTimeWithoutOverlap, and WorkingTimeOnly false with Overlap true gives
            // ByMouseWithOverlap. When WorkingTimeOnly is null the drop style is left alone, even
            // if Overlap is set. The style is assigned without comparing it to the current one.
            if (calendarControlCommand.WorkingTimeOnly != null)
            { 
                if (calendarControlCommand.WorkingTimeOnly.Value)
                {
                    if (calendarControlCommand.Overlap != null && calendarControlCommand.Overlap.Value)
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|AppointmentDropStyle.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                        calendarControl.AppointmentDropStyle = AppointmentDropStyle.SnapToWorkingTimeWithOverlap;
                    }
                    else
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|AppointmentDropStyle.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                        calendarControl.AppointmentDropStyle = AppointmentDropStyle.SnapToWorkingTimeWithoutOverlap;
                    }
                }
                else if (calendarControlCommand.Overlap != null && calendarControlCommand.Overlap.Value)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|AppointmentDropStyle.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                    calendarControl.AppointmentDropStyle = AppointmentDropStyle.ByMouseWithOverlap;
                }
                else
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CALENDARCONTROL|AppointmentDropStyle.set|{1}|{2}", ssIntf.DisplayName, new StackFrame(true).ToString().Trim(), DateTime.Now.ToString("o")));
                    calendarControl.AppointmentDropStyle = AppointmentDropStyle.ByMouseWithoutOverlap;
                }

            }
        }

        /// <summary>
        /// Maps StyleTextSize to a font descriptor string and stores it in the control's Face. Code
        /// 0 gives size 11, 1 gives 14 and 2 gives 17; any other code, such as 5 or -1, falls back
        /// to 11. StyleTextSize must be non-null because Value is read directly, and both callers
        /// check this first.
        /// </summary>
        private static void applyTextSize(CalendarCntl.CalendarCntl calendarControl, CalendarControlCommand machineSetup)
        {
            string fontType = "Calibri;11;;Bold;";
            switch (machineSetup.StyleTextSize.Value)
            {
                case 0:
                    fontType = "Calibri;11;;Bold;";
                    break;
                case 1:
                    fontType = "Calibri;14;;Bold;";
                    break;
                case 2:
                    fontType = "Calibri;17;;Bold;";
                    break;
                default:
                    fontType = "Calibri;11;;Bold;";
                    break;
            }
            // Face is read into a local, changed and assigned back. If CalendarFace is a value
            // type the change would be lost without the assignment, and either way the control
            // receives the new face through its setter.
            CalendarFace face = calendarControl.Face;
            face.AppointmentFont = fontType;
            calendarControl.Face = face;
        }
    }
}
