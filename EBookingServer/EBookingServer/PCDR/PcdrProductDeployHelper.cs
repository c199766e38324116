/*
 * Finds the installed PC DOKTOR application folder through the 32-bit view of HKEY_LOCAL_MACHINE
 * and reads a network type number from doktor.ini in that folder. GetPcDoktorNetType chains the
 * two steps: without a registry path it returns null, otherwise it loads the ini through MTini
 * into an MTree and takes NETTYPE only when VERSION is 2 or more.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using EBookingServer;

namespace EBookingServer.PCDR
{
	class PcdrProductDeployHelper
	{
		/// <summary>
		/// Trace switch named after the lowercased class name and on by default ("1"); it gates the
		/// traces of the raw ini values below.
		/// </summary>
		readonly static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PcdrProductDeployHelper).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(PcdrProductDeployHelper).ToString(), "1");

		/// <summary>
		/// Vrati cestu k nainstalovanemu PC Doktorovi.
		/// </summary>
		public static String GetPcDoktorApplicationPath()
		{
			string applicationPath = null;
			var doktorMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			if (doktorMachineKey != null)
			{
				using (var softwareSubkey = doktorMachineKey.OpenSubKey(@"SOFTWARE\DIALOG MIS LTD.\PC DOKTOR\SetupSettings", false))
				{
					if (softwareSubkey != null)
					{
						applicationPath = softwareSubkey.GetValue("ApplicationPath") as string;
						if (!String.IsNullOrWhiteSpace(applicationPath))
						{
							// Normalises to exactly one trailing backslash, so "C:\App\\" becomes
							// "C:\App\" and callers can append a file name directly.
							applicationPath = applicationPath.TrimEnd('\\') + "\\";
						}
					}
				}
			}

			return applicationPath;
		}

		/// <summary>
		/// Vrati PC_DOKTOR_NET_TYPE nebo default (null) hodnotu.
		/// </summary>
		public static int? GetPcDoktorNetType()
		{
			int? pcdrNetType = null;
			var doktorIniFolder = GetPcDoktorApplicationPath();
			if (!String.IsNullOrWhiteSpace(doktorIniFolder))
			{
				pcdrNetType = ReadPcDoktorNetTypeFromDoktorIni(Path.Combine(doktorIniFolder, "doktor.ini"));
			}

			return pcdrNetType;
		}



		static private Int32? ReadPcDoktorNetTypeFromDoktorIni(String doktorIniPath)
		{
			Int32? doktorNetType = null;

			String base_err = null;
			var doktor_tree = new MTree();
			var read_ok = MTini.GET(ref base_err, "PC DOKTOR", doktor_tree, doktorIniPath);
			// A result of -1 is not treated as an error: it falls through both branches and the
			// method returns null, like a missing setting.
			if (read_ok < 0 && read_ok != -1)
				throw new ApplicationException($"Nekonzistentní konfigurace: konfigurace ini souboru {doktorIniPath} obsahuje chybu. {base_err}");

			else if (read_ok >= 0)
			{
				// konfigurace je tady zpetne kompatibilni a pokud hodnota neexistuje, tvari se, ze je opravdu nastavena na 0/neexistuje
				// pro jistotu se musi validovat hodnota ze souboru, pokud existuje;
				var versionText = doktor_tree.GET("VERSION");
				Trace.WriteLineIf(ssIntf.Enabled, $"versionText|{versionText}");

				var version = 0;
				if (versionText != null)
				{
					// Int32.Parse throws on non-numeric VERSION text instead of defaulting, so a
					// malformed value stops the read.
					version = Int32.Parse(versionText.Trim());
				}

				if (version >= 2)
				{
					var nettypeText = doktor_tree.GET("NETTYPE");
					Trace.WriteLineIf(ssIntf.Enabled, $"nettypeIni|{nettypeText}");

					// A missing or non-numeric NETTYPE leaves the result null.
					if (nettypeText != null && Int32.TryParse(nettypeText, out Int32 nettypeIni))
					{
						doktorNetType = nettypeIni;
					}
				}
			}

			return doktorNetType;
		}
	}
}
