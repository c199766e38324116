/*
 * Builds an iCalendar VALARM block that displays a reminder at a fixed offset from the event
 * start; VEvent.ToString writes this block inside the event.
 */
using System;
using System.Linq;
using System.Text;

namespace dorvodor
{
    public class VAlarm
    {
        /// <summary>
        /// Defaults to BEFORE_START, so the trigger duration is negative and fires before the event
        /// starts.
        /// </summary>
        public VAlarm()
        {
            this.AlarmType = VAlarmType.BEFORE_START;
        }

        public VAlarm(TimeSpan alarmTime, string summary, string description)
            : this()
        {
            this.AlarmTime = alarmTime;
            this.Description = description;
            this.Summary = summary;
        }

        /// <summary>
        /// Čas alarmu před událostí.
        /// </summary>
        public TimeSpan AlarmTime { get; set; }

        /// <summary>
        /// Typ alarmu.
        /// </summary>
        public VAlarmType AlarmType { get; set; }

        /// <summary>
        /// Popis alarmu.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// "Summary" alarmu.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// The closing END line has no line break; VEvent adds one when it appends this block.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("BEGIN:VALARM");
            sb.AppendLine("TRIGGER:" + getAlarmTime());
            sb.AppendLine("ACTION:DISPLAY");
            sb.AppendLine("SUMMARY:" + Summary);
            sb.AppendLine("DESCRIPTION:" + Description);
            sb.Append("END:VALARM");

            return sb.ToString();
        }

        /// <summary>
        /// Writes value followed by its unit letter only when value is positive.
        /// </summary>
        private void appendIfNeeded(StringBuilder sb, string key, int value)
        {
            if (value > 0)
            {
                sb.Append(value.ToString() + key);
            }
        }

        /// <summary>
        /// Formats AlarmTime as an iCalendar duration: a minus sign for BEFORE_START, then whole
        /// weeks when nothing else remains, otherwise whole days from TotalDays, then a T section
        /// only when hours, minutes or seconds are non-zero, with zero parts skipped; a zero offset
        /// is written as T0S. For 9 days 1 hour 30 minutes, TotalDays is 9.0625, giving 9 days, so
        /// the result is -P9DT1H30M.
        /// </summary>
        private string getAlarmTime()
        {
            StringBuilder sb = new StringBuilder();

            if (this.AlarmType == VAlarmType.BEFORE_START)
            {
                sb.Append("-P");
            }
            else
            {
                sb.Append("P");
            }

            int weekCount = (int)(AlarmTime.TotalDays / 7);
            int dayCount = (int)(AlarmTime.TotalDays - (weekCount * 7));
            int hourCount = AlarmTime.Hours;
            int minuteCount = AlarmTime.Minutes;
            int secondCount = AlarmTime.Seconds;

            if (weekCount > 0 && (dayCount > 0 || hourCount > 0 || minuteCount > 0 || secondCount > 0))
            {
                dayCount += weekCount * 7;
                weekCount = 0;
            }

            appendIfNeeded(sb, "W", weekCount);
            appendIfNeeded(sb, "D", dayCount);

            if (hourCount > 0 || minuteCount > 0 || secondCount > 0)
            {
                sb.Append("T");
                appendIfNeeded(sb, "H", hourCount);
                appendIfNeeded(sb, "M", minuteCount);
                appendIfNeeded(sb, "S", secondCount);
            }

            if (sb[sb.Length - 1] == 'P')
            {
                sb.Append("T0S");
            }

            return sb.ToString();
        }
    }
}
