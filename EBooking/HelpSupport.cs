using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using EbookingContract;

namespace EBooking
{
    /// <summary>
    /// Zajišťuje zobrazení nápovědy v externí aplikaci přidružené k souboru s nápovědou.
    /// </summary>
    internal class HelpSupport
    {
        #region Konstanty a statické proměnné

        /// <summary>
        /// Ztvoří logovací objekt.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(HelpSupport).Name.ToLowerInvariant(),
            string.Format("Protokoluje rozhranni {0}", (typeof(HelpSupport))), "1");                

        #endregion

        #region Veřejné metody

        /// <summary>
        /// Zobrazí nápovědu.
        /// </summary>
        public static void ShowHelp()
        {
            string path = GetHelpPath();

            try
            {
                //Zobrazím externí aplikací přidruženou k souboru s nápovědou
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ShowHelp - EXCEPTION|{1}|{2}", ssIntf.DisplayName,
                    DateTime.Now.ToString("o"), ex.ToString()));
            }
        }
        
        /// <summary>
        /// Automatické zobrazení nápovědy je blokováno, volání se pouze zaloguje.
        /// </summary>        
        public static void ShowHelpIfNeeded(IHelpSupportInfo config)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ShowHelpIfNeeded|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o")));

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ShowHelpIfNeeded|{1}|{2}", ssIntf.DisplayName,
                DateTime.Now.ToString("o"), "Function is blocked."));
        }

        #endregion

        #region Soukromé metody

        /// <summary>
        /// Vrátí datum a čas poslední úpravy souborů s nápovědou.
        /// </summary>
        /// <returns></returns>
        private static DateTime GetHelpDate()
        {
            DateTime result = DateTime.MinValue;

            try
            {
                result = File.GetLastWriteTime(GetHelpPath());
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|GetHelpDate EXCEPTION|{1}|{2}", ssIntf.DisplayName,
                    DateTime.Now.ToString("o"), ex.ToString()));
            }

            return result;
        }                    
        
        /// <summary>
        /// Vrací cestu k nápovědě.
        /// </summary>
        /// <returns></returns>
        private static string GetHelpPath()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GetHelpPath|{1}", ssIntf.DisplayName,
                DateTime.Now.ToString("o")));

            //Vytvořím cestu k nápověde
            string result = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ebooking.chm");

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GetHelpPath|{1}|{2}", ssIntf.DisplayName,
                DateTime.Now.ToString("o"), result));

            return result;
        }

        #endregion
    }
}
