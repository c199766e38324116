/*
 * Extends the embedded appointment view with date, begin time, optional calendar and patients,
 * plus UI edit calls to start editing, rearrange from an AppointmentCli, save or cancel.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace EBooking.EmbededFormsModels
{
    public interface IVisualAppointmentStub : IAppEmbededVisualAppointment
    {
        TimeSpan BeginTime { get; }

        Guid? CalendarId { get; }

        DateTime Date { get; }

        bool IsUIActive { get; }

        IList<CalendarCntl.Contract.IPatient> Patients { get; }

        bool UIReArrange(AppointmentCli app);

        void UISaved();

        void UIStartEdit();

        void UICancel();
    }
}
