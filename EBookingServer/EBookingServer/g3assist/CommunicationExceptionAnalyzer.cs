/*
 * Decides whether a failed communication call may still count as success, and traces the details
 * of the failure. TreatCommunicationExceptionAsSuccess first reads the timeoutIsError app setting.
 * Unless that setting is exactly "1", it dumps the exception through DumpCommunicationException
 * and accepts timeouts and a fixed set of WebException statuses. Both trace switches are static
 * and shared by every call.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;

namespace EBookingServer.g3assist {
	class CommunicationExceptionAnalyzer {
		/// <summary>
		/// The default value "1" keeps the main trace switch on unless configuration overrides it.
		/// The Data switch defaults to "0", so the detailed dump stays silent by default.
		/// </summary>
		static private BooleanSwitch ssIntf = new BooleanSwitch(typeof(CommunicationExceptionAnalyzer).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(CommunicationExceptionAnalyzer)}", "1");
		static private BooleanSwitch ssIntfData = new BooleanSwitch(typeof(CommunicationExceptionAnalyzer).Name.ToLowerInvariant()+"Data", $"Protokoluje rozhranni {typeof(CommunicationExceptionAnalyzer)} Data", "0");

		public static void DumpCommunicationException(Exception ex) {
			// Only a CommunicationException whose inner exception is a WebException is dumped;
			// anything else produces no output.
			if (ex is CommunicationException communicationException) {
				Exception webExceptionCandidate = communicationException.InnerException;
				if (webExceptionCandidate is System.Net.WebException webException) {
					if (webException.Data != null) {
						// Items matching DictionaryEntry are logged as key and value; any other
						// item is logged as a whole.
						foreach(var k in webException.Data) {
							if (k is System.Collections.DictionaryEntry entry) {
								Trace.WriteLineIf(ssIntfData.Enabled, $"dataEntry:{entry.Key}|{entry.Value}");
							}
							else {
								Trace.WriteLineIf(ssIntfData.Enabled, $"dataEntry-unexpected:{k}");
							}
						}
					}
					Trace.WriteLineIf(ssIntfData.Enabled, $"webException.baseException:{webException.GetBaseException()}");
					Trace.WriteLineIf(ssIntfData.Enabled, $"webException.InnerException:{webException.InnerException}");
					Trace.WriteLineIf(ssIntfData.Enabled, $"webException.Message:{webException.Message}");
					Trace.WriteLineIf(ssIntfData.Enabled, $"webException.Response:{webException.Response}");
					Trace.WriteLineIf(ssIntfData.Enabled, $"webException.StackTrace:{webException.StackTrace}");
					Trace.WriteLineIf(ssIntfData.Enabled, $"webException.Status:{webException.Status}");
					Trace.WriteLineIf(ssIntfData.Enabled, $"webException.TargetSite:{webException.TargetSite}");
				}
			}
		}

 		/// <summary>
		/// Pokud je nastaveno, že timeout je považován za error, tak to je Error
		/// i když zbytek odpovědi nakonec byl OK
		/// </summary>
		/// <returns></returns>
		public static bool IsModeTimeoutIsErrorEnabled() {
			string toAssignStringValue = ConfigurationManager.AppSettings["timeoutIsError"];
			// This is an exact, case-sensitive match: only "1" enables the mode, while a missing
			// key, "true" or "01" leave it off.
			return "1".Equals(toAssignStringValue);
		}

		public static bool TreatCommunicationExceptionAsSuccess(Exception ex) {
			bool success = false;
			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+TreatCommunicationExceptionAsSuccess|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{ex.Message}");
			// With the mode on, this whole block is skipped and the method returns false for every
			// exception.
			if (!IsModeTimeoutIsErrorEnabled()) {
				DumpCommunicationException(ex);
				// The check runs on the full ToString text, which includes the message, inner
				// exceptions and stack trace. So any exception mentioning "Timeout" anywhere
				// counts as success, regardless of its type.
				if (ex.ToString().ToLowerInvariant().Contains("timeout")) {
					success = true;
				}
				else {
					if (ex is System.ServiceModel.CommunicationException communicationException) {
						if (communicationException.InnerException is System.Net.WebException webException) {
							// This is reached only when no "timeout" text was found. These four
							// statuses count as success; every other status leaves success false
							// and triggers another dump.
							switch (webException.Status) {
								case System.Net.WebExceptionStatus.Timeout: //v3.0.63.2255;v3.0.64.2265 timeout pod tímto statusem vracejí uspěch
								case System.Net.WebExceptionStatus.ReceiveFailure:
								case System.Net.WebExceptionStatus.ConnectionClosed: // úloha 41990
								case System.Net.WebExceptionStatus.KeepAliveFailure: {
									success = true;
									Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|TreatCommunicationExceptionAsSuccess.Status|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{webException.Status}");
									break;
								}
								default: {
									DumpCommunicationException(ex);
									break;
								}
							}
						}
					}
				}

			}
			Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-TreatCommunicationExceptionAsSuccess|{($"{DateTime.Now:o}|R{Thread.CurrentThread.ManagedThreadId}")}|{success}");
			return success;
		}
	}
}
