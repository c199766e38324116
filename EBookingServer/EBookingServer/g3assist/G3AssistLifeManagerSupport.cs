/*
 * Reads app settings to decide which life client variant is active, which host it targets, and
 * whether client-side appointment commits must be refused for a given database id. Every public
 * query funnels through GetServerLifeClientTypeEnum, which maps the serverLifeClientType setting
 * onto the private enum. The host, URL and guard methods build on its result. The Check methods
 * inspect appointment elements and call FailIfServerLifeClientEnabled, which throws
 * InvalidOperationException when the server variant applies to that dbid.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using System.Xml;

using EBooking.EServices;
using System.ServiceModel;

namespace EBookingServer.g3assist {
	public class G3AssistLifeManagerSupport {
			private const string SERVER_PREFIX = "https://";
			private const string SERVER_SUFFIX = ".portal.example/g3assist/life";
			private const string SERVER_SUFFIX_WITHOUT_DOMAIN = "/g3assist/life";

		/// <summary>
		/// Numeric values are explicit, and the lowercase member names are what
		/// GetServerLifeClientType returns as text.
		/// </summary>
		private enum ServerLifeClientType {
			none = 0,

			clientassist = 1,

			server = 2,

			g3SdkAssist = 3
		}

		public static void CheckCommitCreateEsAppointments(System.Xml.XmlElement parameters, Guid dbid) {
			// Each appointment child element is parsed. The first one without a BrokerVxPatientUid
			// (null, empty or whitespace) makes the check throw when the server variant is enabled
			// for dbid.
			foreach (var aX in parameters.SelectNodes("appointment")) {
				var rq = new EBooking.EServices.AppointmentRequest((XmlElement)aX);

				if (string.IsNullOrWhiteSpace(rq.BrokerVxPatientUid)) {
					FailIfServerLifeClientEnabled(dbid);
				}
			}
		}

		public static void CheckCommitDeleteEsAppointments(XmlElement parameters,Guid dbid) {
			// Deleting any appointment at all is refused under the server variant; only the
			// presence of an appointment child is checked.
			if(parameters.SelectSingleNode("appointment")!=null) {
				FailIfServerLifeClientEnabled(dbid);
			}
		}
		static private BooleanSwitch ssIntf = new BooleanSwitch(typeof(G3AssistLifeManagerSupport).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(G3AssistLifeManagerSupport)}", "1");
		static private BooleanSwitch ssIntfDebug = new BooleanSwitch(typeof(G3AssistLifeManagerSupport).Name.ToLowerInvariant()+"Debug", $"Protokoluje Debug rozhranni {typeof(G3AssistLifeManagerSupport)}", "0");

		public static void FailIfServerLifeClientEnabled(Guid dbid) {
			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+FailIfServerLifeClientEnabled|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{dbid}");
			// No exception means the client variant may proceed, and the closing trace line is
			// reached only on that path.
			if (IsServerLifeClientEnabled(dbid)) {
				throw new InvalidOperationException("Je aktivována serverová varianta life klienta. Není možné používat klientské varianty funcí.");
			}
			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-FailIfServerLifeClientEnabled|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{dbid}");
		}

		public static string GetServerLifeClient() {
			string text;
			// When the type is not none but serverLifeClient is unset or blank, a built-in default
			// host is used. With type none, the result is an empty string.
			if (GetServerLifeClientTypeEnum() != ServerLifeClientType.none) {
				text = GetServerLifeClientServerNameContig();
				if (string.IsNullOrWhiteSpace(text)) {
					text = "home.portal.example";
				}
			}
			else {
				text = "";
			}

			Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|-GetServerLifeClient|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{text}");
			return text;
		}

		public static string GetServerLifeClientType() {
			string text = GetServerLifeClientTypeEnum().ToString().ToLowerInvariant();
			Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|-GetServerLifeClientType|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{text}");
			return text;
		}

		public static string GetServerLifeUrl() {
			string sLC = GetServerLifeClient();
			string text;
			// A value containing a dot is taken as a full host name, and only the path is
			// appended. A bare name such as "abc" gets the domain suffix, giving SERVER_PREFIX +
			// "abc" + SERVER_SUFFIX.
			if (sLC.Contains(".")) {
				text = SERVER_PREFIX + sLC + SERVER_SUFFIX_WITHOUT_DOMAIN;
			}
			else {
				text = SERVER_PREFIX + sLC + SERVER_SUFFIX;
			}
			return text;
		}


		/// <summary>
		/// 1.0.13.256 - pro he překlopení a logy
		/// </summary>
		public static bool IsServerLifeClientEnabled() {
			var g = GetServerLifeClientTypeEnum();
			var resultato= g != ServerLifeClientType.none;
			Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|-IsServerLifeClientEnabled|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{resultato}");
			return resultato;
		}
		/// <summary>
		/// 2.0.30.449, 1.0.13.256 - pro he překlopení rozlišující dbid
		/// </summary>
		/// <param name="dbid"></param>
		public static bool IsServerLifeClientEnabled(Guid dbid) {
			Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|+IsServerLifeClientEnabled|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{dbid}");
			bool result = false;
			// Type none disables the server variant for every dbid before the whitelist is read.
			if (IsServerLifeClientEnabled()) {
				string toAssign = ConfigurationManager.AppSettings["serverLifeClientDbidWhiteList"];

				// An empty or missing whitelist enables the server variant for all databases.
				// Otherwise only a dbid listed in the comma-separated setting matches, and entries
				// that fail Guid.TryParse are skipped.
				if (string.IsNullOrWhiteSpace(toAssign)) {
					result = true;
				}
				else {
					Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|serverLifeClientDbidWhiteList not empty|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{toAssign}");
					var list =toAssign.Split(',');
					// The loop keeps going after a match, so every entry is traced and duplicate
					// entries change nothing.
					foreach (var g in list) {
						Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|dbidText|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{g}");
						if(Guid.TryParse(g, out Guid guid)) {
							Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|whitelistedDbid|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{guid}");
							if (dbid.Equals(guid)) {
								result = true;
								Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|whitelistedDbid match|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{dbid}");
							}
						}
					}
				}
			}
			Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|-IsServerLifeClientEnabled|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{dbid}|{result}");
			return result;
		}

		public static bool UseClientAssist() {
			var result = GetServerLifeClientTypeEnum() == ServerLifeClientType.clientassist;
			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-UseClientAssist|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{result}");
			return result;
		}

		public static bool UseG3SdkAssist() {
			var result = GetServerLifeClientTypeEnum() == ServerLifeClientType.g3SdkAssist;
			Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|-UseG3SdkAssist|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{result}");
			return result;
		}

		private static string GetServerLifeClientServerNameContig() {
			return ConfigurationManager.AppSettings["serverLifeClient"];
		}

		private static ServerLifeClientType GetServerLifeClientTypeEnum() {
			var inPaceResult = ServerLifeClientType.none;
			string nameofToConvert = ConfigurationManager.AppSettings["serverLifeClientType"];
			// Blank or missing values, "clientassist", "server" and "g3" all give g3SdkAssist,
			// "none" gives none, and any other value gives clientassist. The comparison ignores
			// case, so "NONE" also gives none.
			if (string.IsNullOrWhiteSpace(nameofToConvert)) {
				inPaceResult = ServerLifeClientType.g3SdkAssist;
			}
			else {
			  if ("clientassist".Equals(nameofToConvert, StringComparison.OrdinalIgnoreCase)) {
					inPaceResult = ServerLifeClientType.g3SdkAssist;
				}
				else if ("server".Equals(nameofToConvert, StringComparison.OrdinalIgnoreCase)) {
					inPaceResult = ServerLifeClientType.g3SdkAssist;
					//remap
				}
				else if("none".Equals(nameofToConvert, StringComparison.OrdinalIgnoreCase)) {
					inPaceResult = ServerLifeClientType.none;
				}
				else if ("g3".Equals(nameofToConvert, StringComparison.OrdinalIgnoreCase)) {
					inPaceResult = ServerLifeClientType.g3SdkAssist;
				}
				else {
					inPaceResult = ServerLifeClientType.clientassist;
				}
			}


			Trace.WriteLineIf(ssIntfDebug.Enabled, $"[{ssIntf.DisplayName}]|-GetServerLifeClientTypeEnum|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{inPaceResult}");
			return inPaceResult;
		}
	}
}
