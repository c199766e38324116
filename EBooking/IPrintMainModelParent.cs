/*
 * Owner contract for the main print window. It combines the SMS and email template select-and-send
 * parents with property change notification, and supplies patient, config, login, appointment
 * config and calendar context, template defaults and display settings. Its methods create a PDF
 * stream from an XDocument, manage print templates, read print columns and data, look up, save or
 * cancel appointments and to-do tasks, and send SMS or email by request.
 */
namespace EBooking
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    using valvivex.lib.service;

    using cz.valvivex.com.EBooking;

    using EbookingContract;

    public interface IPrintMainModelParent : ISmsTemplateSelectAndSendFormModelParent, IEmailTemplateSelectAndSendFormModelParent, INotifyPropertyChanged
    {
        #region Public Properties
        AbstractPatient ActivePatientAbstract { get; }


        XmlDocument[] AllEmailTemplates { get; }

        int AnimationTime { get; }

        #region Public Properties

        IAppointmentConfig AppointmentConfig { get; }

        IConfig Config { get; }

        ILoginInfo LoginInfo
        { get; }



        XmlDocument DefaultEmailTemplate { get; set; }

        Boolean EmailTemplateAlwaysSelect { get; }

        /// <summary>
        /// Number of months back for customer appointments search of PrintMainWindow
        /// </summary>
        int? NumberOfMonthsBackForPatAppointmentsSearch { get; }

        /// <summary>
        /// True, pokud je permanentně otevřen seznam aplikací
        /// </summary>
        bool? PermanentDisplayNumberOfOrders { get; }

        Calendar[] SelCalens { get; }

        /// <summary>
        /// Same name and type as SmsTemplateAlwaysSelect on
        /// ISmsTemplateSelectAndSendFormModelParent, so one public property in an implementing
        /// class satisfies both.
        /// </summary>
        bool SmsTemplateAlwaysSelect{ get; }

        #endregion
        int AnimationFadeTime { get; }
        #endregion

        Stream CreatePDF(XDocument dataDoc);

        void DeletePrintTemplate(Guid id);

        cz.valvivex.com.EBooking.Patient GetPatientInfo(int pacaisid);

        AppointmentCli GetAppointmentById(Guid appointmentId);

        /// <summary>
        /// Takes the new appointment first and the original second, both as CalendarCntl
        /// IAppointment.
        /// </summary>
        void SetAppointment(CalendarCntl.Contract.IAppointment app, CalendarCntl.Contract.IAppointment origApp);

        void CancelAppointment(AppointmentCli appointment);

        ToDoTask[] GetToDoTasksByApp(System.Guid appId);

        void SetToDoTaskData(ToDoTask toDoTaskData);

        XDocument GetPrintColumns();

        /// <summary>
        /// The ES variant takes only the workload, without the allcalendars switch.
        /// </summary>
        PrintDataDef[] GetPrintData(PrintWorkload workload, bool allcalendars);

        PrintDataDef[] GetPrintDataForES(PrintWorkload workload);

        PrintTemplate[] GetPrintTemplates(PrintPlanModeEnum printPlanModeEnum);

        void SendEmailByRequest(SendEmailRequest seRequest);

        void SendSmsByRequest(SendSmsRequest ssRequest);

        /// <summary>
        /// Two separate flags decide whether the template itself and its favourites are written.
        /// </summary>
        void SetPrintTemplate(PrintTemplate template, bool setTemplate, bool setFavourites);
    }
}
