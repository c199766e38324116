/*
 * Data access of the eServices summary form: the eServices appointments of the calendars, read through the
 * DataManager (IEservicesModelCoreParent) and the server's asynchronous GetEsAppointments.
 */
namespace EBooking
{
    public interface IEsSummaryDataManager : EServices.IEservicesModelCoreParent
    {
    }
}
