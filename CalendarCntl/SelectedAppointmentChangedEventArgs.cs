using CalendarCntl.Contract;
using System;

namespace CalendarCntl
{
    /// <summary>
    /// Event s Appointment jako parametrem pri změne výběru
    /// </summary>
    public class SelectedAppointmentChangedEventArgs : EventArgs
    {
        public SelectedAppointmentChangedEventArgs(IAppointment sa)
        {
            SelectedAppointment = sa;
        }
        /// <summary>
        /// Vybrana schazka
        /// </summary>
        public IAppointment SelectedAppointment { get; private set; }
    }
}
