using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace valvivex.servercore
{
	public class AisUrlNormalizer
	{

		public static string NormalizeAisUrl(string aisType, string aisUrl)
		{
			var normalizedUrl = aisUrl;

			if (aisType == "PCDOKTOR" && aisUrl != null && aisUrl.StartsWith("cache://") && aisUrl.EndsWith("/"))
			{
				var domain = ReadSharedConfig();
				// Only null falls back to the local setting. An empty value found in the shared
				// file blocks the fallback and is then not appended.
				if (domain == null)
				{
					domain = ReadLocalConfig();
				}
				if (!string.IsNullOrWhiteSpace(domain))
				{
					normalizedUrl += domain;
				}
			}

			return normalizedUrl;
		}

		private static string ReadLocalConfig()
		{
			return ConfigurationManager.AppSettings["PcDoktorCacheDefaultDomain"];
		}

		private static string ReadSharedConfig()
		{
			string domain = null;
			try
			{
				var fileInfo = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
				// Looks one level above the executable's directory, e.g. an executable in X\svc\
				// leads to X\core\. Exactly one matching directory and one matching file are
				// required, otherwise null is returned.
				var dirs = fileInfo.Directory.Parent.GetDirectories("core");
				if (dirs.Length == 1)
				{
					var files = dirs[0].GetFiles("valvivex.servercore.exe.config");
					if (files.Length == 1)
					{
						var confFile = files[0];
						// A null XmlResolver keeps the loader from fetching external DTDs or
						// entities while reading the file.
						var xmlDoc = new XmlDocument { XmlResolver = null };
						xmlDoc.Load(confFile.FullName);

						var node = xmlDoc.SelectSingleNode(@"/configuration/appSettings/add[@key=""PcDoktorCacheDefaultDomain""]/@value");
						if (node != null)
						{
							domain = node.Value;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any I/O or XML error is traced and yields null, so the caller falls back to the
				// local setting.
				Trace.WriteLine($"Selhalo čtení valvivex.servercore.exe.config s chybou {ex}");
			}
			
			return domain;
		}
	}
}
