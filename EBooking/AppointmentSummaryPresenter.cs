/*
 * Wraps one appointment record and a calendar name into read-only display values: a d.M.yyyy date,
 * an hh:mm-hh:mm time range, a label, an activity, a trimmed note with a shortened form, and a
 * tooltip. Null label, activity and note become empty strings.
 */
using System;
using System.Diagnostics;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class AppointmentSummaryPresenter
    {
        private readonly string calendar;
        private readonly AppointmentCli data;

        public AppointmentSummaryPresenter(AppointmentCli data, string calendar)
        {
            this.data = data;
            this.calendar = calendar;
        }

        public Guid Id => data.Id;

        /// <summary>
        /// True for both web-originated sources, Web and ClickDoc.
        /// </summary>
        public bool IsAppFromWeb => data.Source == AppointmentSource.Web || data.Source == AppointmentSource.ClickDoc;

        public string Label => data.Label ?? string.Empty;

        public string Calendar => calendar;
        public DateTime StartDate => data.Date;

        public string Date
        {
            get
            {
                return data.Date.ToString("d.M.yyyy");
            }
        }

        public string TimeFromTo
        {
            get
            {
                return data.BeginTime.ToString(@"hh\:mm") + "-" + data.EndTime.ToString(@"hh\:mm");
            }
        }

        public string Activity => data.Activity ?? string.Empty;

        public string NoteShort
        {
            get
            {
                var maxLength = 30;
                // A 45-character trimmed note becomes its first 30 characters plus " ..."; a note
                // of exactly 30 stays whole.
                return Note.Length <= maxLength ? Note : Note.Substring(0, maxLength) + " ...";
            }
        }

        public string Note => (data.Note ?? string.Empty).Trim();

        /// <summary>
        /// BeginTime uses default TimeSpan formatting here, with seconds, unlike TimeFromTo.
        /// </summary>
        public string ToolTipRow => $"{data.Label}\n{data.Date:d.M.yyyy} {data.BeginTime}\n{Calendar}\n{Note}";
    }
}
