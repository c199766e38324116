/*
 * Data access for the implementation settings form. The server version and ClickDoc calls are
 * inherited. It adds full lists of calendars, free time blocks, users and global activities,
 * XML-driven appointment queries, and two status checks.
 */
namespace EBooking {
    public interface IImplementationFormModelDataManager : EBooking.IServerVersion, EBooking.IClickDocDataManager {
        bool EServicesIsOff();
        cz.valvivex.com.EBooking.Calendar[] GetAllCalendars();
        cz.valvivex.com.EBooking.FreeTimeBlock[] GetAllFreeTimeBlocks();
        cz.valvivex.com.EBooking.AppointmentCli[] GetAppointmentsByXml(System.Xml.XmlElement xmlParam);
        System.Collections.Generic.List<cz.valvivex.com.EBooking.AuthorizedUser> GetAuthUsers();
        cz.valvivex.com.EBooking.GlobalActivityDef[] GetGlobalActivities();
        bool IsCheckUserPermissionsOn();
    }
}
