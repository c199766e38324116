/*
 * Container of the calendars panel (CalendarsPanelModel): one CalendarsPanelItem per calendar, and
 * the note when the typed search finds no calendar.
 */
using System.Windows.Controls;

namespace EBooking.UserControls.CalendarsPanel
{
    public partial class CalendarsPanelControl : UserControl
    {
        public CalendarsPanelControl()
        {
            InitializeComponent();
        }
    }
}
