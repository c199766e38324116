/*
 * Model of the cursor label under the calendar: the calendar, day and time under the cursor, and
 * the user whose working hours are there (or the label of the selected appointment).
 */
using CalendarCntl.Contract;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace EBooking
{
    /// <summary>
    /// Passes the parent's change notifications on as changes of its two labels. Both labels are
    /// computed on each read, and nothing is cached.
    /// </summary>
    public class CursorLabelControlModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ICursorLabelControlModelParent parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public CursorLabelControlModel(ICursorLabelControlModelParent parent)
        {
            this.parent = parent;
            // The subscription lasts as long as the model does. Dispose must remove it, or the
            // parent keeps this model alive and goes on raising events on it.
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        /// <summary>Calendar name, date and time of the cursor, e.g. "Novák | po 3.2.2025 9:30".</summary>
        public string CursorLabel
        {
            get
            {
                // Without a cursor the label is empty, not null.
                IDateTimeSegmentRef cursor = parent.CurrentCursorRef;
                if (cursor == null)
                {
                    return String.Empty;
                }
                // The calendar is looked up first among the selected calendars and only then
                // through the data manager. If neither knows the id, the label is the time alone,
                // with no name and no separator.
                var calendar = parent.SelCalens.FirstOrDefault(c => c.Id == cursor.CalendarId)
                               ?? parent.CursorLabelControlDataManager.GetCalendarById(cursor.CalendarId);
                CultureInfo cz = CultureInfo.GetCultureInfo("cs-CZ");
                // Czech culture gives the short Czech day name. H and the single d and M drop
                // leading zeros, so a morning slot reads 9:30 and an afternoon one 14:30.
                string when = cursor.DateTime.ToString("ddd d.M.yyyy H:mm", cz);
                return calendar != null ? calendar.Name + " | " + when : when;
            }
        }

        /// <summary>The selected appointment's label, else the user whose working hours are under the cursor.</summary>
        public string DetailLabel
        {
            get
            {
                IAppointment app = parent.SelectedAppointment;
                if (app != null)
                {
                    return app.Label;
                }
                string userId = parent.SelectedWHTimeSegmentUser;
                if (!string.IsNullOrEmpty(userId))
                {
                    // AisId is turned into text and compared with the segment's user string, so
                    // the match is exact string equality. If no user matches, the label is empty.
                    var user = parent.CursorLabelControlDataManager.GetUsers().FirstOrDefault(u => u.AisId.ToString() == userId);
                    if (user != null)
                    {
                        return user.Name;
                    }
                }
                return String.Empty;
            }
        }

        public void Dispose()
        {
            parent.PropertyChanged -= Parent_PropertyChanged;
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A cursor or calendar change raises both labels. Appointment or time-segment
                // selection raises only the detail label, because the cursor label does not read
                // them. Other parent properties are ignored.
                case nameof(ICursorLabelControlModelParent.CurrentCursorRef):
                case nameof(ICursorLabelControlModelParent.SelCalens):
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CursorLabel)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailLabel)));
                    break;
                case nameof(ICursorLabelControlModelParent.SelectedAppointment):
                case "SelectedTimeSegments":
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailLabel)));
                    break;
            }
        }
    }
}
