/*
 * Data access of the eServices summary form: the eServices appointments of the calendars, read through the
 * DataManager (IEservicesModelCoreParent) and GetAppointmentsByXml (esHistoryAppointments).
 */
namespace EBooking
{
    public interface IEsSummaryDataManager : EServices.IEservicesModelCoreParent
    {
        cz.valvivex.com.EBooking.AppointmentCli[] GetAppointmentsByXml(System.Xml.XmlElement xmlParam);
    }
}
