using CalendarCntl.Contract;
using cz.valvivex.com.EBooking;
using System;

namespace CalendarCntl.Contract
{
    /// <summary>
    /// Interface pro druh činnosti - kan mít barvu, maximální počet pacientů...
    /// </summary>
    public interface IActivityType
    {
        Guid CalendarId { get; }

        AppointmentFace Color { get; }

        int Duration { get; }

        bool EnableFreeAppointment { get; }

        Guid Id { get; }

        bool IsFavourite { get; }

        string Label { get; }

        int MaxPatientNum { get; }
        string Note { get; }

        bool PrivateEvent { get; }
    }
}
