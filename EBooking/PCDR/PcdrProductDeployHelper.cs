/*
 * Where the booking server of a PC DOKTOR (and other AIS) deployment runs when the host's initialization
 * document names no server: the setting "ServerName.<AIS type>" or "ServerName" of the application, else
 * the given default.
 */
using System.Configuration;

namespace EBooking.PCDR
{
    public static class PcdrProductDeployHelper
    {
        public static string ResolveServerName(string aisType, string defaultServerName)
        {
            string name = aisType == null ? null : ConfigurationManager.AppSettings["ServerName." + aisType];
            if (string.IsNullOrWhiteSpace(name)) name = ConfigurationManager.AppSettings["ServerName"];
            return string.IsNullOrWhiteSpace(name) ? defaultServerName : name.Trim();
        }
    }
}
