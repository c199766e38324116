/*
 * Detects which e-mail program Windows is set up to use by reading registry keys. The mailto
 * association comes from the current user's UserChoice ProgId. The MAPI association comes from the
 * default value of Clients\Mail, checked under the current user and then the local machine, and
 * installed clients come from that key's subkey names. Each lookup lowercases the registry text,
 * matches it against fixed lowercase fragments with the first match winning, and returns an
 * EmailClient tagged with how the client would be started. The Outlook version is read separately
 * by starting Outlook's automation object.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace dorvodor
{
    public class RegistryManager
    {
        /// <summary>
        /// Each App Paths subkey is named after an executable, and its default value holds that
        /// executable's full path.
        /// </summary>
        private const string REG_APP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";
        private const string REG_MAILTO_USERCHOICE = @"SOFTWARE\Microsoft\Windows\Shell\Associations\UrlAssociations\mailto\UserChoice";
        private const string REG_MAPI_MAIL = @"SOFTWARE\Clients\Mail";
        private const string REG_OUTLOOK_APP = "Outlook.Application";
        private const string SEARCH_FRAGMENT_MS_OUTLOOK = "microsoft outlook";
        private const string SEARCH_FRAGMENT_OUTLOOK_EXPR = "outlook express";
        private const string SEARCH_FRAGMENT_THUNDERBIRD = "thunderbird";
        private const string SEARCH_FRAGMENT_WINLIVE = "windows live mail";
                
        /// <summary>
        /// Returns the default value of the app's App Paths subkey under the local machine, or an
        /// empty string when that subkey is absent; app is used as the subkey name.
        /// </summary>
        public string GetAppPathFromRegistry(string app)
        {
            string result = string.Empty;
            RegistryKey appPathKey = Registry.LocalMachine.OpenSubKey(REG_APP_PATH + "\\" + app);
            if (appPathKey != null)
            {
                result = appPathKey.GetValue(string.Empty).ToString();
                appPathKey.Dispose();
            }
            return result;
        }
        


        public EmailClient GetMailtoAssociationProgram()
        {
            EmailClient result = new EmailClient();
            result.StartMethodType = EmailStartMethodType.MAILTO;
            // Per-user choice for mailto links; when the key or its ProgId value is missing,
            // ClientType keeps whatever a new EmailClient holds.
            RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(REG_MAILTO_USERCHOICE);
            if (userChoiceKey != null)
            {
                object progIdObj = userChoiceKey.GetValue("ProgId");

                if (progIdObj != null)
                {
                    // Lowercased so the Contains checks ignore case; the branches are tried in
                    // order, so a ProgId matching two fragments gets the first matching type.
                    string progId = progIdObj.ToString().ToLower();                    
                    if (progId.Contains("outlook.url.mailto.15"))
                    {                        
                        result.ClientType = EmailClientType.MS_OUTLOOK;
                    }
                    else if (progId.Contains(SEARCH_FRAGMENT_THUNDERBIRD))
                    {
                        result.ClientType = EmailClientType.THUNDERBIRD;
                    }
                    else if (progId.Contains("wlmail"))
                    {
                        result.ClientType = EmailClientType.WINDOWSLIVE;
                    }
                    else if (progId.Contains("appx"))
                    {
                        result.ClientType = EmailClientType.WIN8MAIL;
                    }
                    else
                    {
                        // An unrecognised non-empty ProgId is kept as ClientName with type
                        // UNKNOWN.
                        if (!string.IsNullOrEmpty(progId))
                        {
                            result.ClientType = EmailClientType.UNKNOWN;
                            result.ClientName = progId;
                        }
                    }
                }
                userChoiceKey.Dispose();
            }
            return result;
        }
        

        /// <summary>
        /// Reads the default value of Clients\Mail under the given hive, which names the default
        /// MAPI mail client, and maps it to a type the same way as the mailto lookup; a null hive
        /// or a missing key leaves a fresh EmailClient.
        /// </summary>
        private EmailClient getMAPIMailClientTypeFromReg(RegistryKey regObject)
        {
            EmailClient result = new EmailClient();
            if (regObject != null)
            {
                RegistryKey rgMapi = regObject.OpenSubKey(REG_MAPI_MAIL);
                if (rgMapi != null)
                {
                    string mapiValue = Convert.ToString(rgMapi.GetValue(string.Empty)).ToLower();
                    if (mapiValue.Contains(SEARCH_FRAGMENT_MS_OUTLOOK))
                    {
                        result.ClientType = EmailClientType.MS_OUTLOOK;
                    }
                    else if (mapiValue.Contains(SEARCH_FRAGMENT_OUTLOOK_EXPR))
                    {
                        result.ClientType = EmailClientType.OUTLOOK_EXPR;
                    }
                    else if (mapiValue.Contains(SEARCH_FRAGMENT_THUNDERBIRD))
                    {
                        result.ClientType = EmailClientType.THUNDERBIRD;
                    }
                    else if (mapiValue.Contains(SEARCH_FRAGMENT_WINLIVE))
                    {
                        result.ClientType = EmailClientType.WINDOWSLIVE;
                    }
                    else
                    {
                        if (!(string.IsNullOrEmpty(mapiValue)))
                        {
                            result.ClientType = EmailClientType.UNKNOWN;
                            result.ClientName = mapiValue;
                        }
                    }
                    rgMapi.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Prefers the current user's setting and falls back to the local machine only when the
        /// first lookup yields EMPTY. Any exception is written to the trace and swallowed, and
        /// StartMethodType is set to MAPI on every path, even when no client was found.
        /// </summary>
        public EmailClient GetMAPIAssociation()
        {
            EmailClient result = new EmailClient();
            try
            {
                result = getMAPIMailClientTypeFromReg(Registry.CurrentUser);
                if (result.ClientType == EmailClientType.NONE)
                {
                    result = getMAPIMailClientTypeFromReg(Registry.LocalMachine);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            result.StartMethodType = EmailStartMethodType.MAPI;
            return result;
        }

        /// <summary>
        /// Creates an Outlook automation instance through its ProgID, reads its Version property by
        /// late binding and parses the string into a Version; returns null when the ProgID is not
        /// registered.
        /// </summary>
        public Version GetMSOutlookVersion()
        {
            Version version = null;

            Type objType = Type.GetTypeFromProgID(REG_OUTLOOK_APP);
            if (objType != null)
            {
                object outlookObj = Activator.CreateInstance(objType);
                version = new Version((string)outlookObj.GetType().InvokeMember("Version", System.Reflection.BindingFlags.GetProperty, null, outlookObj, new object[] { }));
            } //if outlook is installed

            return version;
        }
        
        /// <summary>
        /// Lists the known clients registered as subkeys of Clients\Mail under the local machine,
        /// each at most once and always in the order Thunderbird, Outlook, Windows Live; for
        /// example, subkeys named Mozilla Thunderbird and Microsoft Outlook yield THUNDERBIRD then
        /// MS_OUTLOOK.
        /// </summary>
        public EmailClientType[] GetWellKnownInstalledMailClientTypes()
        {
            List<EmailClientType> list = new List<EmailClientType>();

            string[] mapiClientSubKeys;
            using (RegistryKey mapiKey = Registry.LocalMachine.OpenSubKey(REG_MAPI_MAIL))
            {
                mapiClientSubKeys = mapiKey.GetSubKeyNames();
            }

            addToCollection(list, mapiClientSubKeys, SEARCH_FRAGMENT_THUNDERBIRD, EmailClientType.THUNDERBIRD);
            addToCollection(list, mapiClientSubKeys, SEARCH_FRAGMENT_MS_OUTLOOK, EmailClientType.MS_OUTLOOK);
            addToCollection(list, mapiClientSubKeys, SEARCH_FRAGMENT_WINLIVE, EmailClientType.WINDOWSLIVE);

            return list.ToArray();
        }
        
        /// <summary>
        /// Adds type when any subkey name, once lowercased, contains keyFragment, so the fragment
        /// must already be lowercase to match.
        /// </summary>
        private void addToCollection (List<EmailClientType> collection, string[] subkeys, string keyFragment, EmailClientType type)
        {
            if (subkeys.Any(key => key.ToLower().Contains(keyFragment)))
            {
                collection.Add(type);
            }
        }
    }
}
