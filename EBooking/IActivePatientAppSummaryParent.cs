using System;
using System.ComponentModel;
using System.Linq;

using CalendarCntl.Contract;

using cz.valvivex.com.EBooking;

namespace EBooking
{
    using System.Xml;

    /// <summary> The ActivePatientAppSummary Parent object is defined by this interface.</summary>
    public interface IActivePatientAppSummaryParent : INotifyPropertyChanged
    {
        AbstractPatient ActivePatientAbstract { get; }

        IActivePatientAppSummaryDataManager ActivePatientAppSummaryDataManager { get; }

        bool ActivePatientAppSummaryExpanded { get; set; }

        /// <summary> Gets the date segment refs that have to be invalidated.</summary>
        IObservable<DateSegmentRef[]> InvalidatedDateSegmentRefs { get; }

        bool IsEsPanelOpen { get; }

        double LeftInfoPannelItemWidth { get; }

        void SelectAppointment(IAppointment appointment);
    }

    /// <summary>
    /// This interface is used to acces DAta (from server) for the Active Patient AppSummary.
    /// </summary>
    public interface IActivePatientAppSummaryDataManager
    {
        /// <summary>
        /// Gets the appointment configuration.
        /// </summary>
        IAppointmentConfig AppointmentConfig { get; }

        /// <summary>
        /// Gets the list of all calendars.
        /// </summary>
        Calendar[] Calendars { get; }

        /// <summary>
        /// Gets the May be future appointments by label.
        /// </summary>
        /// <param name="labelFragment"> The label fragment.</param>
        /// <param name="calendars">The calender guid.</param>
        /// <param name="onlyFutureApps">The only future apps.</param>
        /// <returns> The client control appointments.</returns>
        Appointment[] GetAppointmentsByLabel(string labelFragment, Guid[] calendars, bool onlyFutureApps);

        /// <summary>Gets the appointments by label as an observable object</summary>
        /// <param name="labelFragment">Label text (a beginning only)</param>
        /// <param name="calendars">Calendars.</param>
        /// <param name="onlyFutureApps">Gets only future appointments when true.</param>
        /// <returns>Returns the result dispatcher operation of <see cref="AppointmentCli"/> array.</returns>
        IObservable<AppointmentCli[]> GetAppointmentsByLabelObservable(string labelFragment, Guid[] calendars, bool onlyFutureApps);

        /// <summary>Gets the appointments by Xml condition as an observable object</summary>
        /// <param name="xmlParam">XML parameter</param>
        /// <returns>Returns the result dispatcher operation of <see cref="AppointmentCli"/> array.</returns>
        IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam);
    }
}
