namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;

    using valvivex.lib.service;

    using cz.valvivex.com.EBooking;
    using EbookingContract;
    using EBooking.EmbededFormsModels;

    /// <summary> AppointmentEmbededModelParent abstraction</summary>
    public interface IAppointmentEmbededModelParent :
        IAppointmentEventsConfig,
        IAppointmentEventModelParent,
        IEmbededChildModel,
        INotifyPropertyChanged
    {
        string AisType { get; }

        int AnimationTime { get; }

        IAppointmentEmbededDataManager AppointmentEmbededDataManager { get; }

        IConfig Config { get; }

        ILoginInfo LoginInfo { get; }

        IMainWindowStateConfig MainWindowStateConfig { get; }

        IPresenceConfig PresenceConfig { get; }

        Calendar[] SelCalens { get; }

        Guid[] ClickDocCalendars { get; }

        bool ShowAppNotifyByClickDoc { get; }

        bool ShowPatientActivityCount { get; }

        /// <summary>Used by EMessage to close opened EbookingEmbededForm, when EMessageEmbededForm wants to open.</summary>
        /// <returns>True, when there is such a form, that should not allow open EMessageForm</returns>
        bool CloseOpenedEmebededForm();

        /// <summary> Enqueue g2 create patient data request.</summary>
        /// <param name="appId"> Identifier for the application. </param>
        void EnqueueG2CreatePatientDataRequest(string appId);

        /// <summary>Gets the patient id (InternalId) for the Patient.Rc.</summary>
        /// <param name="patientRc">Patient.Rc</param>
        /// <returns> System.String. </returns>
        string GetPatientIdByRc(string patientRc);

        IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam);

        List<Calendar> GetCalendars(bool activeOnly);

        Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities();

        void SelectAppointment(CalendarCntl.Contract.IAppointment appointment);

        void SetToDoTaskData(ToDoTask toDoTaskData);
    }
}
