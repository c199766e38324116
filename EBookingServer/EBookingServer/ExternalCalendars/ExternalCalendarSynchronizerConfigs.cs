/*
 * Loads the Kerio calendar mapping settings from ExternalCalendarConfig.xml in the application
 * base directory and keeps them keyed by booking calendar Guid. Create checks that the file exists
 * and calls LoadFromFile. It falls back to an empty set when the file is missing or has no usable
 * KerioConfig element, so callers get a non-null object unless loading throws. LoadFromFile builds
 * one KerioSynchronizerConfig from the KerioConfig attributes and shares it among one mapping per
 * valid CalendarMapping child. KerioSynchronizer reads the mappings through
 * GetKerioConfigByCalendarId and KerioCalendarConfigs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace EBookingServer.ExternalCalendars
{
	public class ExternalCalendarSynchronizerConfigs : IExternalCalendarSynchronizerConfigs
	{
		/// <summary>
		/// Keyed by each mapping's EbSynchronizedCalendar; Dictionary.Add in the constructor throws
		/// ArgumentException if two CalendarMapping elements name the same ebCalendarId.
		/// </summary>
		private Dictionary<Guid, IKerioCalendarMappingConfig> configs = new Dictionary<Guid, IKerioCalendarMappingConfig>();
		/// <summary>
		/// Trace switch named after the lower-cased class name; its default value "1" leaves
		/// tracing on unless the application configuration sets the switch otherwise.
		/// </summary>
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ExternalCalendarSynchronizerConfigs).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ExternalCalendarSynchronizerConfigs).ToString(), "1");

		/// <summary>
		/// Private so instances come only from Create or LoadFromFile.
		/// </summary>
		private ExternalCalendarSynchronizerConfigs(IKerioCalendarMappingConfig[] configs)
		{
			foreach (var c in configs)
				this.configs.Add(c.EbSynchronizedCalendar, c);
		}

		public IEnumerable<IKerioCalendarMappingConfig> KerioCalendarConfigs => configs.Values;

		public static IExternalCalendarSynchronizerConfigs Create()
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Create|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			IExternalCalendarSynchronizerConfigs result = null;
			string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExternalCalendarConfig.xml");
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|configFile|{1}", ssIntf.DisplayName, configFile));
			if (File.Exists(configFile))
				result = LoadFromFile(configFile);

			// Reached when the file is missing or LoadFromFile returned null; an empty mapping set
			// means no appointment is synchronized.
			if (result == null)
				result = new ExternalCalendarSynchronizerConfigs(new IKerioCalendarMappingConfig[] { });
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Create|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), result));
			return result;
		}

		public static ExternalCalendarSynchronizerConfigs LoadFromFile(string configFile)
		{
			ExternalCalendarSynchronizerConfigs result = null;
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|configFile exists|{1}", ssIntf.DisplayName, configFile));
			XmlDocument xddocument = new XmlDocument();
			// With no resolver, the document's external DTDs and entities are not fetched; a
			// malformed file makes Load throw, and nothing here catches it.
			xddocument.XmlResolver = null;
			xddocument.Load(configFile);
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|configFile loaded|{1}", ssIntf.DisplayName, configFile));
			if (xddocument.SelectSingleNode("/ExternalCalendarConfig/KerioConfig") is XmlElement kerioConfigElement)
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|kerioConfigElement found|{1}", ssIntf.DisplayName, kerioConfigElement.GetAttribute("url")));
				string kerioServerUrl = kerioConfigElement.GetAttribute("url");
				string kerioUserName = kerioConfigElement.GetAttribute("username");
				string kerioPassword = kerioConfigElement.GetAttribute("password");
				// GetAttribute returns an empty string for a missing attribute, so a blank or
				// absent url, username or password skips the whole section and LoadFromFile
				// returns null.
				if (!string.IsNullOrWhiteSpace(kerioServerUrl) && !string.IsNullOrWhiteSpace(kerioUserName) && !string.IsNullOrWhiteSpace(kerioPassword))
				{
					KerioSynchronizerConfig cfg = new KerioSynchronizerConfig(kerioServerUrl, kerioUserName, kerioPassword);

					var calendarNodes = xddocument.SelectNodes("/ExternalCalendarConfig/KerioConfig/CalendarMapping");
					Queue<IKerioCalendarMappingConfig> cfgQueue = new Queue<IKerioCalendarMappingConfig>();
					foreach (XmlElement calendarMappingElement in calendarNodes)
					{
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calendarMappingElement found|{1}", ssIntf.DisplayName, calendarMappingElement.OuterXml));
						string ebCalendarId = calendarMappingElement.GetAttribute("ebCalendarId");
						string userName = calendarMappingElement.GetAttribute("kerioUserName");
						// Mappings lacking either attribute are only traced and skipped; a
						// non-Guid ebCalendarId throws FormatException out of the
						// KerioCalendarSynchronizerConfig constructor.
						if (!string.IsNullOrWhiteSpace(ebCalendarId) && !string.IsNullOrWhiteSpace(userName))
						{
							KerioCalendarSynchronizerConfig cfg1 = new KerioCalendarSynchronizerConfig(cfg, ebCalendarId, userName);
							cfgQueue.Enqueue(cfg1);
						}
						else Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|mapping |{1}|{2}", ssIntf.DisplayName, kerioUserName, (kerioPassword ?? "").Length));
					}
					// Created even when no mapping was valid, so a file with credentials only
					// yields an empty, non-null set.
					result = new ExternalCalendarSynchronizerConfigs(cfgQueue.ToArray());
				}
				else Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|username or password null|{1}|{2}", ssIntf.DisplayName, kerioUserName, (kerioPassword ?? "").Length));
			}

			return result;
		}

		public IKerioCalendarMappingConfig GetKerioConfigByCalendarId(Guid calendarId)
		{
			// Returns null for a calendar with no mapping; PutAppointment treats that as nothing
			// to synchronize.
			if (configs.TryGetValue(calendarId, out IKerioCalendarMappingConfig val))
				return val;
			return null;
		}

		public override string ToString()
		{
			// Lists each mapping as KerioMapping|guid|url plus user|server config, joined with
			// '$'; the server config part prints only the password length.
			return $"ExternalCalendarSynchronizerConfigs${string.Join("$", configs.Values.Select(c => $"KerioMapping|{c.EbSynchronizedCalendar}|{c.KerioUrlWithUserName}|{c.KerioConfig}"))}";
		}
	}
}
