/*
 * Runs the server against a CalDAV calendar served by a Python script on port 12388 and checks
 * that appointments of the mapped calendar appear and disappear there. KerioServer is shared by
 * the test class as an xUnit class fixture. It copies the calendar mapping config next to the test
 * binaries, starts the script and then starts RunningServer; Dispose undoes these steps in reverse
 * order. KerioEvent reads or deletes one event by its URL, and Eventually polls for results that
 * the server writes asynchronously. The single test books two appointments, cancels one, deletes
 * the other directly at the calendar and restarts the server to see it restored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using cz.valvivex.com.EBooking;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The server with a calendar mapped to a Kerio calendar (ExternalCalendarConfig.xml beside the exe, made from
    /// stubs/kerio/ExternalCalendarConfig.xml) and the Kerio stand-in stubs/kerio/kerio_standin.py on 127.0.0.1:12388.
    /// </summary>
    public sealed class KerioServer : IDisposable
    {
        public static readonly Guid CalendarId = new Guid("3f9d2c1e-7b6a-4e58-9c0d-1a2b3c4d5e6f");
        public const string KerioUrl = "http://127.0.0.1:12388/caldav/users/example.com/jdvorakova/Calendar/";
        /// <summary>
        /// Written beside the executable so the server started in the constructor finds the
        /// mapping; Dispose deletes it again.
        /// </summary>
        private readonly string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExternalCalendarConfig.xml");
        private readonly Process kerio;

        public KerioServer()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the binaries folder to the first directory holding
            // stubs/kerio/kerio_standin.py; if none exists, root becomes null and reading FullName
            // throws.
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "kerio", "kerio_standin.py")))
                root = root.Parent;
            File.Copy(Path.Combine(root.FullName, "stubs", "kerio", "ExternalCalendarConfig.xml"), config, true);
            // python3 must be on the PATH; the script is given port 12388, the same port KerioUrl
            // points to.
            kerio = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root.FullName, "stubs", "kerio", "kerio_standin.py")}\" --port 12388") { UseShellExecute = false });
            // Started only after the config is copied and the script is launched.
            Server = new RunningServer();
        }

        public RunningServer Server { get; private set; }

        /// <summary>Stops the server and starts it again (its external-calendar push runs a second after its first call).</summary>
        public void Restart()
        {
            // The old instance is disposed first, since the new one takes the same port.
            Server.Dispose();
            Server = new RunningServer();
        }

        /// <summary>The event Kerio holds for the appointment, or null.</summary>
        public static string KerioEvent(Guid appId, string method = "GET")
        {
            // The event resource is the calendar URL plus "EB" and the appointment id in 32-digit
            // form without hyphens, e.g. EB3f9d2c1e7b6a4e589c0d1a2b3c4d5e6f.
            var req = (HttpWebRequest)WebRequest.Create(KerioUrl + "EB" + appId.ToString("N"));
            req.Method = method;
            req.Proxy = null;
            // Basic authentication with fixed test credentials, ASCII-encoded and then
            // Base64-encoded.
            req.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("ebooking:ebooking")));
            try
            {
                // With method "DELETE" the response body is read and returned the same way.
                using (var resp = req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>Waits up to 20 s for <paramref name="condition"/>.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            // Checks every 300 ms; after the deadline the condition is evaluated once more, so a
            // condition that turns true at the last moment still passes.
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(300);
            return condition();
        }

        public void Dispose()
        {
            Server.Dispose();
            // Kill throws InvalidOperationException if the script has already exited, which is
            // ignored; the wait for exit is capped at 5 s.
            try { kerio.Kill(); kerio.WaitForExit(5000); } catch (InvalidOperationException) { }
            kerio.Dispose();
            // Removes the mapping so that servers started later in the same run come up without
            // it.
            File.Delete(config);
        }
    }

    /// <summary>Appointments of a mapped calendar pushed to Kerio.</summary>
    public class KerioJobsTests : IClassFixture<KerioServer>
    {
        private readonly KerioServer kerio;

        public KerioJobsTests(KerioServer kerio)
        {
            this.kerio = kerio;
        }

        [Fact]
        public void Appointments_of_a_mapped_calendar_reach_Kerio_when_booked_leave_when_cancelled_and_come_back_with_the_daily_push()
        {
            var client = new JobsClient(kerio.Server.Dbid, 1, "jdvorakova");
            // The Id must be KerioServer.CalendarId, the calendar named in the copied config;
            // OwnerAisId joins the database id and 4242 with an underscore.
            var calendar = new Calendar { Id = KerioServer.CalendarId, Name = "Kerio", ShortName = "Kerio", Abbrev = "KER", OwnerAisId = $"{client.Dbid}_4242", ResourceType = ResourceType.Room };
            client.Call("SetCalendar", ("calen", calendar), ("origCalen", null), ("aisUserId", 1), ("compName", "TESTPC"));
            // Next(300) gives 0 to 299, so the day falls 1 to 300 days from today.
            var day = DateTime.Today.AddDays(1 + new Random().Next(300));   // the push covers the coming year
            // The random six-character suffix makes the SUMMARY check match only this run's
            // appointment.
            var kept = AppointmentJobsTests.NewAppointment(calendar.Id, day, 8, 15, "Kerio " + Guid.NewGuid().ToString("N").Substring(0, 6));
            var cancelled = AppointmentJobsTests.NewAppointment(calendar.Id, day, 9, 15, "Kerio zrušeno");

            foreach (var app in new[] { kept, cancelled })
                client.Call("SetAppointment", ("app", app), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            Assert.True(KerioServer.Eventually(() => KerioServer.KerioEvent(kept.Id) != null), "booked");
            Assert.Contains("SUMMARY:" + kept.Label, KerioServer.KerioEvent(kept.Id));
            // Starts are passed as hour then minutes, so (8, 15) yields a start of 08:00 on day,
            // expected in the event as yyyyMMddT080000.
            Assert.Contains($"DTSTART:{day:yyyyMMdd}T080000", KerioServer.KerioEvent(kept.Id));
            Assert.True(KerioServer.Eventually(() => KerioServer.KerioEvent(cancelled.Id) != null), "booked, to be cancelled");

            client.Call("CancelAppointment", ("AppointmentId", cancelled.Id), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            Assert.True(KerioServer.Eventually(() => KerioServer.KerioEvent(cancelled.Id) == null), "cancelled");

            // Deleting at the calendar leaves the server's own data untouched, so only the push
            // after the restart can bring the event back.
            KerioServer.KerioEvent(kept.Id, "DELETE");   // lost at Kerio: the push after the start puts it back
            kerio.Restart();
            client.Call("EvroVioConnectionTest");   // the service object (and its timers) comes with the first call
            Assert.True(KerioServer.Eventually(() => KerioServer.KerioEvent(kept.Id) != null), "pushed after the start");
            // A cancelled appointment must stay absent after the full push.
            Assert.Null(KerioServer.KerioEvent(cancelled.Id));
        }
    }
}
