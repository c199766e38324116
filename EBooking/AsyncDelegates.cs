/*
 * Declares a handler delegate that receives the sender and an AppointmentCli instance.
 */
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public delegate void NewAppointmentSavedHandler(object sender, AppointmentCli newApp);
}
