namespace EBooking
{
    using System;
    using System.Xml;


    using CalendarCntl.Contract;

    using cz.valvivex.com.EBooking;

    public interface IPatientSummaryEmbededModelParent : System.ComponentModel.INotifyPropertyChanged, IEmbededChildModel
    {
        #region Public Properties

        /// <summary>
        /// Gets the active calendars.
        /// </summary>
        /// <value>
        /// The active calendars.
        /// </value>
        Calendar[] ActiveCalendars { get; }

        /// <summary>
        /// Gets the active patient.
        /// </summary>
        /// <value>
        /// The active patient.
        /// </value>
        Patient ActivePatient { get; }

        System.Xml.XmlDocument[]  AllEmailTemplates { get; }

        System.Xml.XmlDocument DefaultEmailTemplate { get; set; }

        Boolean EmailTemplateAlwaysSelect { get; }

        /// <summary>
        /// Gets the patient summary data manager.
        /// </summary>
        /// <value>
        /// The patient summary data manager.
        /// </value>
        IPatientSummaryDataManager PatientSummaryDataManager { get; }

        IPresenceConfig PresenceConfig { get; }

        PrintWorkload GetPrintWorkload(PrintPlanModeEnum printPlanModeEnum, DateTime startdate, Guid calendar, DateTime? enddate = null);
        void RefreshCalendarDateSegmentRef(DateSegmentRef[] refs);
        void SelectAppointment(IAppointment appointment);
        void SendEmailByRequest(SendEmailRequest seRequest);

        #endregion Public Methods and Operators
    }
}
