/*
 * Settings an email builder reads: the ICS file flag, the default template, the alarm switch, the
 * remind time, and a message data manager.
 */
namespace EBooking {
    public interface IEbEmailBuilderParent {
        bool CreateICSFile { get; }
        EBooking.eMessage.IEMessageManagerParent DataManager { get; }
        System.Xml.XmlDocument DefaultEmailTemplate { get; }
        bool EmailAlarmAlowed { get; set; }
        System.TimeSpan EmailAlarmRemindTime { get; }
    }
}
