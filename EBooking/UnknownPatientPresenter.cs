/*
 * Wraps an appointment that has no known patient together with its calendar name, and exposes
 * read-only display values for a list row and its tooltip.
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBooking
{
    /// <summary>
    /// Predstavuje termin s neznamym pacientem
    /// </summary>
    public class UnknownPatientPresenter
    {
        private string calendar;
        private Appointment data;

        public UnknownPatientPresenter(Appointment data, string calendar)
        {
            this.data = data;
            this.calendar = calendar;
        }

        public string Calendar
        {
            get { return calendar; }
        }

        public Appointment Data
        {
            get { return data; }
        }

        public Guid Id
        {
            get { return Data.Id; }
        }

        public bool IsAppFromWeb
        {
            get
            {
                // Both the Mobile and the Web sources count as coming from the web.
                return Data.Source == AppointmentSource.Mobile || Data.Source == AppointmentSource.Web;
            }
        }

        public string Label
        {
            get { return data.Label; }
        }

        public string Note
        {
            get { return Data.Note.Trim(); }
        }

        public string NoteShort
        {
            get
            {
                var charCount = 15;
                String result = String.Empty;
                // A note longer than 15 characters after trimming is cut to the first 15
                // characters of the untrimmed note plus " ...". For example, a 20-character note
                // shows 15 characters. Leading spaces count toward the 15.
                if (Note.Trim().Length > charCount)
                {
                    result = $"{Data.Note.Substring(0, charCount)} ...";
                }
                else
                {
                    result = Note.Trim();
                }
                return result;
            }
        }

        public DateTime StartDate
        {
            get { return Data.Date; }
        }

        public string ToolTipRow
        {
            // The tooltip has four lines: label, date (d.M.yyyy) with begin time, calendar name,
            // and the trimmed note.
            get { return $"{Data.Label}\n{Data.Date:d.M.yyyy} {Data.BeginTime}\n{Calendar}\n{Data.Note.Trim()}"; }
        }
    }
}
