/*
 * Pushes booking appointments to Kerio calendars over HTTP using the loaded mapping set. The
 * static PutAppointment sends an appointment only to the calendar mapped to its CalendarId. The
 * static DeleteAppointment, given just an id, sends a DELETE to every mapped calendar. Each call
 * creates a synchronizer for the mapping's server config, and the private instance methods hand
 * the method, id, body and server credentials to KerioSynchronizerHelper.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace EBookingServer.ExternalCalendars
{
	public class KerioSynchronizer
	{
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(KerioSynchronizer).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(KerioSynchronizer).ToString(), "1");
		private IKerioSynchronizerConfig conf;
		/// <summary>
		/// Used as the PRODID of generated calendars; computed for each instance from the main
		/// module's file version.
		/// </summary>
		private string productId = "EXAMPLE.EBOOKING." + Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;

		public KerioSynchronizer(IKerioSynchronizerConfig conf)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+KerioSynchronizer|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), conf));
			if (conf == null)
				throw new ArgumentNullException("conf");

			this.conf = conf;
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-KerioSynchronizer|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), conf));
		}

		/// <summary>
		/// A failure on one calendar does not stop the others; the first exception is rethrown
		/// after all have been tried, and later ones are only traced.
		/// </summary>
		public static void DeleteAppointment(IExternalCalendarSynchronizerConfigs configs, Guid appId)
		{
			Exception firstError = null;
			foreach (var cal in configs.KerioCalendarConfigs)
			{
				try
				{
					KerioSynchronizer cli = new KerioSynchronizer(cal.KerioConfig);
					cli.DeleteAppointment(appId, cal.KerioUrlWithUserName);
				}
				catch (Exception ex)
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|!DeleteAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId, ex));
					if (firstError == null)
						firstError = ex;
				}
			}
			if (firstError != null)
				throw firstError;
		}

		public static void PutAppointment(IExternalCalendarSynchronizerConfigs configs, cz.valvivex.com.EBooking.Appointment app)
		{
			var cal = configs.GetKerioConfigByCalendarId(app.CalendarId);
			// No mapping for the appointment's calendar means no request and no error.
			if (cal != null)
			{
				KerioSynchronizer cli = new KerioSynchronizer(cal.KerioConfig);
				cli.PutAppointment(app, cal.KerioUrlWithUserName);
			}
		}

		private void DeleteAppointment(Guid appId, string kerioUrlWithUserName)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+DeleteAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId, kerioUrlWithUserName));

			// The credentials come from the shared server config, not from the mapping's Kerio
			// user name, which only selects the calendar URL; a null body sends no content.
			KerioSynchronizerHelper.ExecuteAppointmentWebCall("DELETE", appId, null, conf.KerioUserName, conf.KerioPassword, kerioUrlWithUserName);

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-DeleteAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appId, kerioUrlWithUserName));
		}

		private void PutAppointment(cz.valvivex.com.EBooking.Appointment app, string kerioUrlWithUserName)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+PutAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), app, kerioUrlWithUserName));
			string vcalendar = KerioSynchronizerHelper.BuildVCalendarFromAppointment(app, productId);
			// UTF-8 without a byte order mark, matching the charset=utf-8 content type set on the
			// request.
			byte[] data = new UTF8Encoding(false).GetBytes(vcalendar);
			KerioSynchronizerHelper.ExecuteAppointmentWebCall("PUT", app.Id, data, conf.KerioUserName, conf.KerioPassword, kerioUrlWithUserName);
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-PutAppointment|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), app, kerioUrlWithUserName));
		}
	}
}
