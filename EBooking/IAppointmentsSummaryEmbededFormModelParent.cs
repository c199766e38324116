using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

using cz.valvivex.com.EBooking;
using EbookingContract;

namespace EBooking
{
    public interface IAppointmentsSummaryEmbededFormModelParent : INotifyPropertyChanged
    {
        IMainWindowStateConfig MainWindowStateConfig { get; }

        MainWindowModel.MainWindowLayouts MainWindowLayout { get; }

        /// <summary>Used by EMessage to close opened EbookingEmbededForm, when EMessageEmbededForm wants to open.</summary>
        /// <returns>True, when there is such a form, that should not allow open EMessageForm</returns>
        bool CloseOpenedEmebededForm();

        IObservable<AppointmentCli[]> GetAppointmentsByXmlObservable(XmlElement xmlParam);

        List<Calendar> GetCalendars(bool activeOnly);
    }
}
