/*
 * Builds iCalendar text for an appointment and sends it to a Kerio calendar URL with HTTP Basic
 * authentication. KerioSynchronizer calls BuildVCalendarFromAppointment for PUTs and then
 * ExecuteAppointmentWebCall. That method derives the resource URL from the appointment id through
 * GenerateUrl and GenerateUid, then delegates the request to ExecuteWebCall. Errors are traced at
 * each level and rethrown, so the caller sees the original exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace EBookingServer.ExternalCalendars
{
	class KerioSynchronizerHelper
	{
		private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(KerioSynchronizerHelper).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(KerioSynchronizerHelper).ToString(), "1");

		public static string BuildVCalendarFromAppointment(cz.valvivex.com.EBooking.Appointment app, string productId)
		{
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BuildVCalendarFromAppointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), app));
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("BEGIN:VCALENDAR");
			builder.AppendLine("PRODID:" + productId);
			builder.AppendLine("VERSION:2.0");
			builder.AppendLine("BEGIN:VEVENT");
			// A fixed stamp, not the current time.
			builder.AppendLine("DTSTAMP:19980118T230000");
			// Times are written without a TZID or trailing Z, so they are floating local times.
			builder.AppendLine("DTSTART:" + appTime(app.Date, app.BeginTime));
			builder.AppendLine("DTEND:" + appTime(app.Date, app.EndTime));
			// Same EB-prefixed id as in the request URL, so a later PUT or DELETE for this
			// appointment addresses the same event.
			builder.AppendLine("UID:" + GenerateUid(app.Id));
			// A null Note or Label leaves the property value empty; AppendLine ends each line with
			// Environment.NewLine.
			builder.AppendLine("DESCRIPTION:" + escapeText(app.Note));
			builder.AppendLine("LOCATION:PC DOKTOR");
			builder.AppendLine("SUMMARY:" + escapeText(app.Label));
			builder.AppendLine("END:VEVENT");
			builder.AppendLine("END:VCALENDAR");
			string vcalendar = builder.ToString();
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BuildVCalendarFromAppointment|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), vcalendar));
			return vcalendar;
		}
		public static void ExecuteAppointmentWebCall(string method, Guid appId, byte[] vcalendarData, string userName, string password, string kerioUrlWithUserName)
		{
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ExecureAppointmentWebCall|{1}|{2}|{3}|{4}|{5}|{6}|{7}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), method, appId, (vcalendarData ?? new byte[] { }).Length, userName, (password ?? "").Length, kerioUrlWithUserName));
			try
			{

				string url = KerioSynchronizerHelper.GenerateUrl(appId, kerioUrlWithUserName);
				ExecuteWebCall(url, userName, password, method, vcalendarData);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ExecureAppointmentWebCall.EXCEPTION|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), e.Message));
				// Rethrows with the original stack after tracing only the message.
				throw;
			}
			finally
			{

				System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ExecureAppointmentWebCall|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), method, appId));
			}
		}
		public static void ExecuteWebCall(string restUrl, string username, string password, string method, byte[] inputData)
		{
			System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ExecureWebCall|{1}|{2}|{3}|{4}|{5}|{6}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), restUrl, username, (password ?? "").Length, method, (inputData ?? new byte[] { }).Length));
			try
			{
				System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("restUrl|{0}", restUrl));

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(restUrl);
				// The body is sent without waiting for a 100-Continue reply; this setting lives on
				// the ServicePoint shared by requests to the same host.
				request.ServicePoint.Expect100Continue = false;
				// Automatic credentials are off because the Basic Authorization header is added by
				// hand below, so it goes out on the first request instead of after a challenge.
				request.Credentials = null;
				request.UseDefaultCredentials = false;

				var authString = $"{username}:{password}";

				var svcCred = Convert.ToBase64String(Encoding.UTF8.GetBytes(authString));

				// A missing, blank or "0" proxy app setting sends the request directly; any other
				// value selects the system default proxy, not an address taken from the setting.
				string proxySetting = System.Configuration.ConfigurationManager.AppSettings["proxy"];
				if (string.IsNullOrWhiteSpace(proxySetting) || "0".Equals(proxySetting))
				{
					request.Proxy = null;   // turn off proxy
				}
				else
				{
					request.Proxy = WebRequest.DefaultWebProxy;
				}

				request.ContentType = "text/calendar; charset=utf-8";
				// ContentLength is set only when there is a body, so DELETE requests go out
				// without one.
				if (inputData != null)
					request.ContentLength = inputData.Length;
				request.Headers.Add("Authorization", "Basic " + svcCred);
				request.Method = method;

				if (inputData != null)
				{
					using (var reqStream = request.GetRequestStream())
					{
						reqStream.Write(inputData, 0, inputData.Length);
					}
				}

				try
				{

					// GetResponse throws WebException for error status codes; on success the
					// response body is written to Trace whether or not the switch is on.
					using (var response = request.GetResponse())
					{
						var stream = response.GetResponseStream();
						if (stream != null)
						{
							using (var reader = new StreamReader(stream))
							{
								var str = reader.ReadToEnd();
								System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|RESULTTEXT|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
								System.Diagnostics.Trace.WriteLine(str);
							}
						}
					}
				}
				catch (WebException wex)
				{
					// Reading the error body is best effort: any failure there is swallowed so the
					// rethrow below still reports the original WebException.
					try
					{
						System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ExecureWebCall.HttpStatus|{1}|{2}|{3}|{4}|{5}|{6}|{7}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), wex.Status, restUrl, username, (password ?? "").Length, method, (inputData ?? new byte[] { }).Length));
						if (wex.Response != null)
						{
							using (var reader = new StreamReader(wex.Response.GetResponseStream()))
							{
								if (reader != null)
								{
									System.Diagnostics.Trace.WriteLine(reader.ReadToEnd());
								}
							}
						}
					}
					catch { }
					throw;
				}
			}
			finally
			{
				System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ExecureWebCall|{1}|{2}|{3}|{4}|{5}|{6}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), restUrl, username, (password ?? "").Length, method, (inputData ?? new byte[] { }).Length));
			}
		}
		/// <summary>
		/// Guid format "N" is 32 hex digits without hyphens, so
		/// 3f2504e0-4f89-11d3-9a0c-0305e82c3301 becomes EB3f2504e04f8911d39a0c0305e82c3301.
		/// </summary>
		public static string GenerateUid(Guid appointmentId)
		{
			return string.Format("EB{0}", appointmentId.ToString("N"));
		}
		/// <summary>
		/// Appends /Calendar/ and the UID to the mapping's url-plus-user string.
		/// </summary>
		public static string GenerateUrl(Guid appointmentId, string kerioUrlWithUserName)
		{
			return string.Format("{0}/Calendar/{1}", kerioUrlWithUserName, GenerateUid(appointmentId));
		}

		/// <summary>
		/// The date comes from appDate and the time from the TimeSpan's hours, minutes and seconds:
		/// 9:05:00 gives T090500. Days in the TimeSpan are dropped, so 1.02:00:00 gives T020000.
		/// </summary>
		private static string appTime(DateTime appDate, TimeSpan appBeginTime)
		{
			return appDate.ToString("yyyyMMdd") + "T" + appBeginTime.ToString("hhmmss");
		}

		/// <summary>
		/// Backslashes are escaped first so the escapes added afterwards are not doubled, and CRLF
		/// is replaced before lone CR or LF so it becomes a single \n; "a,b;c" becomes "a\,b\;c".
		/// </summary>
		private static string escapeText(string text)
		{
			if (text == null)
				return null;
			return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n");
		}
	}
}
