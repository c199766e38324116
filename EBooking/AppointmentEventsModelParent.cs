namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using cz.valvivex.com.EBooking;
    using EbookingContract;

    public interface IAppointmentEventModelParent
    {
        /// <summary> View sms.</summary>
        /// <param name="smsId"> Identifier for the sms. </param>
        void ViewSms(Guid smsId);
    }

    public interface IAppointmentEventsConfig
    {
        bool IsExpanded { get; set; }

        ProtocolType LastDisplayedProtocolTypes { get; set; }
    }

    public interface IAppointmentEventsParent : IAppointmentEventModelParent, INotifyPropertyChanged
    {
        IAppointmentEventsDataManager AppointmentEventsDataManager { get; }

        Guid AppointmentID { get; }

        IAppointmentEventsConfig Config { get; }

        IMainWindowStateConfig MainWindowStateConfig { get; }
    }

    public interface IAppointmentEventsDataManager
    {
        /// <summary>The method gets the IEnumerable as IObservager that can be disposed.</summary>
        /// <param name="appguid">Appointment GUID</param>
        /// <returns>The object returned by Subscribe is used to receive the data in subscribed 'callback'.</returns>
        IObservable<List<object>> GetAppointmentProtocolDocument(Guid appguid);
    }
}
