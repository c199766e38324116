using System.Linq;
using System.Xml;

namespace EBooking.EServices
{
    public interface IAppointmentReceipt
    {
        /// <param name="AppointmentIdAis">ID appointment from medevio AIS</param>
        string AppointmentIdAis { get; }
        string AppointmentUid { get; }
       
        /// <summary>
        /// If last appointment comment is only one or special template is defined
        /// in app preparation/s data, than this comment is defined.
        /// </summary>
        string InstitutionNote { get; }

        /// <summary>
        /// Element originated from replaceHtmlElementsForEServicesDescription sdk call
        /// for specified appointment
        /// </summary>
        XmlElement Element { get; }

        /// <summary>
        /// ID kalendare medevio pouzite pri generovani Sdk pozadavku rezervace
        /// S ID fliry je mozno hledat ve ws galerii
        /// </summary>
        string EServicesCalendarId { get; }     
   }
}
