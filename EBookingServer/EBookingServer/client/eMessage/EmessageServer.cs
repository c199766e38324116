/*
 * Fetches SMS status events from eCommunication only when the installed eCommunication server
 * module is at least a minimum version, and otherwise returns null without any call. The version
 * is read from deploy.xml in the root directory resolved through ValvivexContainer. The file is
 * loaded again on every call, and load errors propagate to the caller.
 */
using System;
using System.Linq;
using valvivex.lib.service;
using ECommunicationServerService.eMessage;
using System.Diagnostics;
using valvivex.lib;
using System.Xml;
using System.IO;

namespace EBookingServer.client.eMessage
{
    public class EmessageServer
    {
        private const string ECOMMUNICATION_SERVER_VERSION_SUPPORTING_GETSCHEDULLEDMESSAGES = @"1.4.172.0";
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EmessageServer).Name.ToLowerInvariant(), $"Protokoluje rozhrani {typeof(EmessageServer).ToString()}", "1");

        public EmessageEventDoc[] GetEventsSmsTrueStatus(Guid[] previewStateItems, ILoginInfoServerSide2 loginInfo)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetEventsSmsTrueStatus|{ string.Format("{0:o}", DateTime.Now)}|{ (previewStateItems != null ? string.Join(",", previewStateItems) : null)}|{loginInfo}");
            EmessageEventDoc[] result = null;

            // If the version cannot be read, no call is made. The check min.CompareTo(v) <= 0
            // means the installed version must be equal to or higher than the minimum.
            if (TryGetEcommunicationServerVersion(out Version eCommunicationServerVersion) && new Version(ECOMMUNICATION_SERVER_VERSION_SUPPORTING_GETSCHEDULLEDMESSAGES).CompareTo(eCommunicationServerVersion) <= 0)
            {
                // A new client is opened for this one request and disposed straight after it.
                using (ECommunicationCli cli = new ECommunicationCli(loginInfo))
                {
                    result = cli.GetEventsSmsTrueStatus(previewStateItems);
                }
            }
            else
            {
                result = null;
            }

            // The returned events are joined through their ToString values for the trace, and a
            // null result is traced as empty.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetEventsSmsTrueStatus|{ string.Format("{0:o}", DateTime.Now)}|{ (previewStateItems != null ? string.Join(",", previewStateItems) : null)}|{(result == null ? "" : string.Join(",", (object[])result))}");
            return result;
        }

        private static string GetDeplyXmlPath()
        {
            // The root directory comes from the IEvroVioConfig2 resolved through a new
            // ValvivexContainer on each call.
            return Path.Combine(new ValvivexContainer().Resolve<IEvroVioConfig2>().ResolveEvroVioRootDir(), "deploy.xml");
        }

        private static XmlElement LoadDeployXml()
        {
            string path = GetDeplyXmlPath();
            // Setting XmlResolver to null stops external resources from being resolved. Load
            // throws if the file is missing or malformed.
            XmlDocument xmlDoc = new XmlDocument() { XmlResolver = null};
            xmlDoc.Load(path);
            return xmlDoc.DocumentElement;
        }

        private static bool TryGetEcommunicationServerVersion(out Version eCommunicationServerVersion)
        {
            // The constant product code identifies the eCommunication server module's entry in
            // deploy.xml.
            return TryGetServerVersion("{3850A53F-8A0E-45E1-9F11-D801237D3694}", out eCommunicationServerVersion);
        }

        private static bool TryGetServerVersion(string serverModulProductCode, out Version serverVersion)
        {
            XmlElement deployElement = LoadDeployXml();

            string serverModulXPath = $@"/deploy/product[@productCode='{serverModulProductCode}']/s[@pc='{serverModulProductCode}']/@pv";
            XmlNode serverModulVersionNode = deployElement.SelectSingleNode(serverModulXPath);
            if (serverModulVersionNode != null && !string.IsNullOrWhiteSpace(serverModulVersionNode.InnerText))
            {
                // Text that is not a valid version makes TryParse return false with a null
                // version, so the caller skips the request.
                return Version.TryParse(serverModulVersionNode.InnerText, out serverVersion);
            }

            serverVersion = null;
            return false;
        }
    }
}
