/*
 * Represents one calendar event and renders it as an iCalendar VEVENT block with UTC times, an
 * optional nested VALARM and a stable unique identifier, which VCalendar combines into a file.
 */
using System;
using System.Linq;
using System.Text;

namespace dorvodor
{
    public class VEvent
    {
        private Guid id;

        public VEvent()
        {
            // 5 is the middle of the iCalendar priority scale, which runs from 1 (highest) to 9
            // (lowest).
            this.Priority = 5;
        }

        public VEvent(DateTime beginDate, DateTime endDate, string subject, string description, string location, VAlarm alarm)
            : this()
        {
            this.BeginDate = beginDate;
            this.EndDate = endDate;
            this.Subject = subject;
            this.Description = description;
            this.Location = location;
            this.Alarm = alarm;
        }

        /// <summary>
        /// Připomínka.
        /// </summary>
        public VAlarm Alarm { get; set; }

        /// <summary>
        /// Datum a čas kdy začíná událost.
        /// </summary>
        public DateTime BeginDate { get; set; }

        /// <summary>
        /// Popis události
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Datum a čas, kdy událost končí.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Nastaví či je událost celodenní.
        /// </summary>
        public bool IsAllDayEvent { get; set; }

        /// <summary>
        /// Místo konání události.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Priorita události.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Název události.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Univerzální ID události.
        /// </summary>
        public Guid UID
        {
            get
            {
                // Generated lazily on first read, so an event without an assigned UID gets one
                // identifier that stays the same across repeated ToString calls; assigning
                // Guid.Empty makes the next read generate a new one.
                if (id == Guid.Empty)
                {
                    id = Guid.NewGuid();
                }
                return id;
            }
            set
            {
                id = value;
            }
        }
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("BEGIN:VEVENT");
            sb.AppendLine("CLASS:PUBLIC");
            sb.AppendLine("UID:" + UID.ToString("D"));
            // DTSTAMP is the current time on each call; the Z after the time is literal text
            // marking UTC, because the value was converted with ToUniversalTime.
            sb.AppendLine(string.Format("DTSTAMP:{0:yyyyMMddTHHmmssZ}", DateTime.Now.ToUniversalTime()));

            if (IsAllDayEvent)
            {
                sb.AppendLine(string.Format("DTSTART;VALUE=DATE:{0:yyyyMMdd}", BeginDate));
                // An all-day DTEND is exclusive, so a day is added: an event that begins and ends
                // on the same day gets an end date one day after its start date.
                sb.AppendLine(string.Format("DTEND;VALUE=DATE:{0:yyyyMMdd}", EndDate.AddDays(1.0)));
            }
            else
            {
                sb.AppendLine(string.Format("DTSTART:{0:yyyyMMddTHHmmssZ}", BeginDate.ToUniversalTime()));
                sb.AppendLine(string.Format("DTEND:{0:yyyyMMddTHHmmssZ}", EndDate.ToUniversalTime()));
            }

            sb.AppendLine("LOCATION:" + Location);

            // CR characters are dropped and each LF becomes the two-character escape backslash-n,
            // because iCalendar text values cannot hold raw line breaks.
            string descRep = Description.Replace("\r", "").Replace("\n", "\\n");
            sb.AppendLine("DESCRIPTION:" + descRep);
            sb.AppendLine("SUMMARY:" + Subject);
            sb.AppendLine("PRIORITY:" + Priority.ToString());

            if (Alarm != null)
            {
                sb.AppendLine(Alarm.ToString());
            }

            sb.Append("END:VEVENT");

            return sb.ToString();
        }
    }
}
