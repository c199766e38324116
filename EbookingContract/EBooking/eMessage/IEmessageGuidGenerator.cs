/*
 * Produces string creation dates and eMessage ids from an appointment Guid.
 */
using System;

namespace EBooking.eMessage
{
    public interface IEmessageGuidGenerator
    {
        string GenerateCreationDate(Guid appointmentId);
        string GenerateEmessageGuidForAppointment(Guid appointmentId);
    }
}
