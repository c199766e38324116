/*
 * Tests the print jobs against the running server, with a renderer process listening on a local
 * port. RunningRenderer polls the renderer's URL and starts a Python script only when nothing
 * answers. It stops only a process it started itself. PrintTests books appointments with
 * SetAppointment, reads rows with GetPrintData, and either asserts on those rows or assembles them
 * into a print document. That document goes to CreatePrintPDF, and the returned PDF is turned into
 * text with the external pdftotext tool. The other tests cover print templates, print columns, a
 * remotely requested plan and patient summaries and histories. All of them share one client per
 * test instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using cz.valvivex.com.EBooking;
using Xunit;

namespace Server.Tests
{
    /// <summary>Starts the print renderer stand-in (stubs/ebprint, Apache FOP) on 127.0.0.1:12382 where it is not running yet.</summary>
    public sealed class RunningRenderer : IDisposable
    {
        private const string Url = "http://127.0.0.1:12382/ebprint/ebprintdirect/";
        /// <summary>
        /// process stays null when a renderer was already answering. Dispose then does nothing, so
        /// a renderer that was running before is left alone.
        /// </summary>
        private readonly Process process;

        public RunningRenderer()
        {
            if (Answers()) return;
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "ebprint", "ebprint_standin.py"))) dir = dir.Parent;
            if (dir == null) throw new DirectoryNotFoundException("stubs/ebprint not found");
            // This needs python3 on the PATH. The port given to the script matches the one in Url.
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir.FullName, "stubs", "ebprint", "ebprint_standin.py")}\" --port 12382") { UseShellExecute = false });
            // Polls every 300 ms for up to 20 seconds. It gives up early if the process has
            // already exited, because then nothing will ever answer.
            for (var until = DateTime.UtcNow.AddSeconds(20); !Answers(); Thread.Sleep(300))
            {
                if (process.HasExited || DateTime.UtcNow > until) throw new InvalidOperationException("the ebprint stand-in does not start");
            }
        }

        public void Dispose()
        {
            if (process == null) return;
            if (!process.HasExited) process.Kill();
            process.Dispose();
        }

        /// <summary>
        /// Any HTTP response counts as up, even an error status. GetResponse throws a WebException
        /// with Response set for error statuses, but with no response when the connection is
        /// refused or times out. The proxy is cleared so the loopback request is not sent through a
        /// system proxy.
        /// </summary>
        private static bool Answers()
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(Url);
                req.Proxy = null;
                req.Timeout = 2000;
                using (req.GetResponse()) return true;
            }
            catch (WebException ex) { return ex.Response != null; }
        }
    }

    /// <summary>
    /// The renderer parameter is not stored. Asking for it only makes xUnit create the renderer
    /// fixture before the tests run.
    /// </summary>
    public class PrintTests : IClassFixture<RunningServer>, IClassFixture<RunningRenderer>
    {
        public PrintTests(RunningServer server, RunningRenderer renderer)
        {
            client = new JobsClient(server.Dbid, 1, "jdvorakova");
        }

        private readonly JobsClient client;

        private Guid[] TwoCalendars()
        {
            client.Call("GetAllUsers");   // the users' first reading creates their calendars
            var calendars = client.Call<Calendar[]>("GetCalendars");
            // For users 1 and 2, takes the first calendar whose OwnerAisId is the Dbid, an
            // underscore and the user number; for user 2 that is "{Dbid}_2". First throws if
            // either user has no calendar.
            return new[] { 1, 2 }.Select(u => calendars.First(c => c.OwnerAisId == $"{client.Dbid}_{u}").Id).ToArray();
        }

        /// <summary>Books a patient of the G2 stand-in as the client does, with the name it shows.</summary>
        private Appointment Book(Guid calendarId, DateTime date, int hour, string patientId)
        {
            // Only the four listed patient ids are known here. Any other id throws
            // KeyNotFoundException.
            var name = new Dictionary<string, string> { { "101", "Novák Jan" }, { "102", "Nováková Marie" }, { "103", "Černý Tomáš" }, { "105", "Procházka David" } }[patientId];
            var app = AppointmentJobsTests.NewAppointment(calendarId, date, hour, 30, name, new Patient { PatientAisId = patientId, Name = name });
            // null is sent as the original appointment, along with the client's ClientId.
            client.Call("SetAppointment", ("app", app), ("origApp", null), ("aisUserId", 1), ("compName", "TESTPC"), ("clientId", client.ClientId));
            return app;
        }

        /// <summary>
        /// Reads plan rows without a single appointment and without deleted ones. patientId stays
        /// null except for the patient history.
        /// </summary>
        private PrintDataDef[] PrintData(PrintPlanModeEnum mode, DateSegmentRef[] refs, string patientId = null) =>
            client.Call<PrintDataDef[]>("GetPrintData", ("printPlanModeEnum", mode), ("dateRefs", refs), ("patientid", patientId), ("appointment", null), ("includeDeletedApps", false));

        /// <summary>The print document as the client's print dialog sends it: columns, then one PrintData row per appointment.</summary>
        private static XmlElement PrintDocument(string header, IEnumerable<PrintDataDef> rows)
        {
            // The document is built with LINQ to XML, then loaded into an XmlDocument so the job
            // receives an XmlElement. BeginTime is a TimeSpan formatted with an escaped colon, so
            // 8 hours gives "08:00", the text the PDF test looks for.
            var doc = new XElement("Print",
                new XElement("Headers", new XElement("PrintHeader", header), new XElement("PrintHeaderActual", header)),
                new XElement("Options", new XElement("FontSize", 10), new XElement("PageBreakAfterGroup", false)),
                new XElement("Columns", new[] { "Kalendář", "Od", "Pacient" }.Select(l => new XElement("Column", new XElement("Label", l), new XElement("Width", 100)))),
                new XElement("Data", rows.Select(r => new XElement("PrintData",
                    new XElement("CalendarName", r.CalendarName), new XElement("BeginTime", r.BeginTime.ToString(@"hh\:mm")), new XElement("Patient", r.Patient),
                    new XElement("PrintDataOptions", new XElement("RowHeight", 0))))));
            var xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml.DocumentElement;
        }

        private static string PdfText(byte[] pdf)
        {
            // Requires the "%PDF-" signature in the first five bytes. On failure, the message
            // shows the first 300 bytes as UTF-8, which makes text that came back in place of a
            // PDF readable.
            Assert.True(pdf.Length > 4 && Encoding.ASCII.GetString(pdf, 0, 5) == "%PDF-", "a PDF: " + Encoding.UTF8.GetString(pdf.Take(300).ToArray()));
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, pdf);
                // pdftotext writes to standard output ("-") in UTF-8, so names with diacritics can
                // be matched. Standard output is read to the end before WaitForExit, so a full
                // pipe cannot block the process.
                var p = Process.Start(new ProcessStartInfo("pdftotext", $"-enc UTF-8 \"{file}\" -") { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 });
                var text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return text;
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void A_day_plan_of_two_calendars_prints_to_a_PDF_with_their_times_and_patients()
        {
            var cals = TwoCalendars();
            var date = AppointmentJobsTests.SomeFutureDay();
            var booked = new[] { Book(cals[0], date, 8, "101"), Book(cals[1], date, 10, "102") };

            // The rows are narrowed to the two booked appointments, because the shared database
            // may hold other appointments on the same day.
            var rows = PrintData(PrintPlanModeEnum.dayWithAllCalendars, cals.Select(c => new DateSegmentRef { CalendarId = c, Date = date }).ToArray())
                .Where(r => booked.Any(b => b.Id == r.AppointmentID)).ToArray();
            var pdf = client.Call<byte[]>("CreatePrintPDF", ("dataDoc", PrintDocument("Denní plán", rows)));
            var text = PdfText(pdf);

            Assert.Equal(2, rows.Length);
            Assert.Contains("08:00", text);
            Assert.Contains("10:00", text);
            Assert.Contains("Novák Jan", text);
            Assert.Contains("Nováková Marie", text);
            Assert.All(rows, r => Assert.Contains(r.CalendarName, text));
        }

        /// <summary>
        /// Builds a minimal template whose print header is its own label. The owner is the login
        /// the client uses.
        /// </summary>
        private static PrintTemplate Template(string label, PrintPlanModeEnum type, bool favourite) => new PrintTemplate
        {
            ID = Guid.NewGuid(), Label = label, Type = type, OwnerID = "jdvorakova", IsFavouriteOnComputer = favourite,
            Template = "<printtemplate><printlayout><groups /><headers /></printlayout><printoptions><printheader>" + label + "</printheader></printoptions></printtemplate>",
        };

        [Fact]
        public void A_template_saved_as_favourite_is_returned_first_and_a_deleted_one_is_gone()
        {
            // The labels start with "A" and "Z", so by label the non-favourite would come first.
            // Seeing the favourite first therefore shows that favourites take precedence over
            // label order.
            var other = Template("A " + Guid.NewGuid().ToString("N"), PrintPlanModeEnum.week, false);
            var favourite = Template("Z " + Guid.NewGuid().ToString("N"), PrintPlanModeEnum.week, true);
            client.Call("SetPrintTemplate", ("template", other), ("setTemplate", true), ("setFavourites", true));
            client.Call("SetPrintTemplate", ("template", favourite), ("setTemplate", true), ("setFavourites", true));

            var templates = client.Call<PrintTemplate[]>("GetPrintTemplates", ("printPlanModeEnum", PrintPlanModeEnum.week));
            Assert.Equal(favourite.ID, templates[0].ID);
            Assert.True(templates[0].IsFavouriteOnComputer);
            Assert.Contains(templates, t => t.ID == other.ID && !t.IsFavouriteOnComputer);
            Assert.Contains(templates, t => t.Label == PrintTemplate.DEFAULT_TEMPLATE_LABEL);   // the product's own default, made on first reading

            client.Call("DeletePrintTemplate", ("templateid", other.ID));
            Assert.DoesNotContain(client.Call<PrintTemplate[]>("GetPrintTemplates", ("printPlanModeEnum", PrintPlanModeEnum.week)), t => t.ID == other.ID);
        }

        [Fact]
        public void The_print_columns_offer_groups_of_the_columns_the_client_knows()
        {
            // The XmlElement is reparsed from its OuterXml into an XElement to query it with LINQ
            // to XML.
            var columns = XElement.Parse(client.Call<XmlElement>("GetPrintColumns").OuterXml);

            var groups = columns.Element("columngroups").Elements().ToArray();
            Assert.NotEmpty(groups);
            // In every group, the column named by showcolumnid must be one of that group's own
            // columns.
            Assert.All(groups, g => Assert.Contains(g.Element("columns").Elements(), c => c.Element("id").Value == g.Element("showcolumnid").Value));
            Assert.Contains(groups.SelectMany(g => g.Element("columns").Elements()), c => c.Element("label").Value == "Pacient");
        }

        [Fact]
        public void A_plan_requested_remotely_lists_the_given_appointments_by_day()
        {
            var cal = TwoCalendars()[0];
            var date = AppointmentJobsTests.SomeFutureDay();
            // The appointment is never booked. It reaches the server only inside this request.
            var app = AppointmentJobsTests.NewAppointment(cal, date, 14, 15, "Veselý Tomáš");

            var plan = client.Call<XmlElement>("RequestPlanPrintRemote", ("compName", "TESTPC"), ("aisUserId", 1),
                ("dateRef", new[] { new DateSegmentRef { CalendarId = cal, Date = date } }), ("printPlanMode", PrintPlanModeEnum.day), ("apps", new[] { app }), ("patientName", "Veselý Tomáš"));

            Assert.Equal("html", plan.LocalName);
            Assert.Contains("14:00", plan.InnerText);
            Assert.Contains("Veselý Tomáš", plan.InnerText);
            // The date must appear as day, month and year separated by dots, for example "05.03"
            // followed by the four-digit year.
            Assert.Contains(date.ToString("dd.MM.yyyy"), plan.InnerText);
        }

        [Fact]
        public void The_default_day_template_takes_the_print_header_of_the_old_configuration()
        {
            var header = "Ordinace " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Stores the day-plan header in the old configuration, which the recreated default
            // template is expected to take over.
            client.Call("SetConfigPart", ("confPart", new[] { new EbookingContract.ConfigPart { ElementLocation = "user_Machine", SubElement = "printForm", ParameterName = "printHeaderDailyPlan", Value = header } }));
            // Every existing default day template is deleted, so the next reading has to make a
            // new one. Single then requires exactly one.
            foreach (var old in client.Call<PrintTemplate[]>("GetPrintTemplates", ("printPlanModeEnum", PrintPlanModeEnum.day)).Where(t => t.Label == PrintTemplate.DEFAULT_TEMPLATE_LABEL))
                client.Call("DeletePrintTemplate", ("templateid", old.ID));

            var made = client.Call<PrintTemplate[]>("GetPrintTemplates", ("printPlanModeEnum", PrintPlanModeEnum.day)).Single(t => t.Label == PrintTemplate.DEFAULT_TEMPLATE_LABEL);

            Assert.Equal(header, XElement.Parse(made.Template).Element("printoptions").Element("printheader").Value);
            Assert.NotEmpty(XElement.Parse(made.Template).Element("printlayout").Element("headers").Elements());
        }

        [Fact]
        public void A_patient_summary_prints_the_given_appointments_with_the_patient_from_the_practice_system()
        {
            var cal = TwoCalendars()[0];
            // The patient is given only by id, with an empty name. The assertions below expect the
            // server to fill in the surname and the RC value.
            var app = AppointmentJobsTests.NewAppointment(cal, AppointmentJobsTests.SomeFutureDay(), 9, 20, string.Empty, new Patient { PatientAisId = "101" });

            // In patientSummary mode the rows come from the given appointment array. Dates and
            // patient id are null.
            var rows = client.Call<PrintDataDef[]>("GetPrintData", ("printPlanModeEnum", PrintPlanModeEnum.patientSummary), ("dateRefs", null), ("patientid", null), ("appointment", new[] { app }), ("includeDeletedApps", false));

            var row = Assert.Single(rows);
            Assert.Equal(app.Id, row.AppointmentID);
            Assert.Contains("Novák", row.Patient);
            Assert.Equal("800101/1234", row.RC);
            Assert.Equal(TimeSpan.FromHours(9), row.BeginTime);
        }

        [Theory]
        [InlineData(PrintPlanModeEnum.LIST)]
        [InlineData(PrintPlanModeEnum.day)]
        public void Print_data_of_a_plan_with_or_without_blocked_working_hours_holds_the_booked_appointment(PrintPlanModeEnum mode)
        {
            var cal = TwoCalendars()[1];
            var date = AppointmentJobsTests.SomeFutureDay();
            // The hour depends on the mode's numeric value, so the two cases book at different
            // hours as long as those values differ modulo 10. A mode whose value is 3 would book
            // at 10.
            var app = Book(cal, date, 7 + (int)mode % 10, "103");

            var rows = PrintData(mode, new[] { new DateSegmentRef { CalendarId = cal, Date = date } });

            // Other appointments in the same calendar may also be returned. Single with a
            // predicate checks only that this one appears once.
            var row = Assert.Single(rows, r => r.AppointmentID == app.Id);
            Assert.Contains("Černý", row.Patient);
            Assert.Equal(date, row.StartDate);
        }

        [Fact]
        public void A_patients_history_holds_the_patients_appointments_of_the_period_only()
        {
            var cal = TwoCalendars()[0];
            var date = AppointmentJobsTests.SomeFutureDay();
            var inside = Book(cal, date, 12, "105");
            // The second appointment is three days later, outside both requested periods, which
            // end one day after date.
            var outside = Book(cal, date.AddDays(3), 12, "105");

            // This period runs from date to date + 1 and includes deleted appointments.
            var summary = client.Call<PrintDataDef[]>("GetPrintDataForPatientSummary", ("startDate", date), ("endDate", date.AddDays(1)), ("patientid", "105"), ("includeDeletedApps", true));
            // The history request gives only dates, with no calendar, and filters by patient id.
            var history = PrintData(PrintPlanModeEnum.PatientHistory, new[] { new DateSegmentRef { Date = date }, new DateSegmentRef { Date = date.AddDays(1) } }, "105");

            // Both reads must contain the appointment inside the period, with the patient's
            // surname, and must leave out the one three days later.
            foreach (var rows in new[] { summary, history })
            {
                Assert.Contains(rows, r => r.AppointmentID == inside.Id && r.Patient.Contains("Procházka"));
                Assert.DoesNotContain(rows, r => r.AppointmentID == outside.Id);
            }
        }

        [Fact]
        public void A_patients_history_of_one_day_holds_the_patients_appointments_of_that_day_only()
        {
            var cal = TwoCalendars()[0];
            var date = AppointmentJobsTests.SomeFutureDay();
            var inside = Book(cal, date, 13, "105");
            var outside = Book(cal, date.AddDays(3), 13, "105");

            // A single date reference limits the history to that one day.
            var history = PrintData(PrintPlanModeEnum.PatientHistory, new[] { new DateSegmentRef { Date = date } }, "105");

            Assert.Contains(history, r => r.AppointmentID == inside.Id);
            Assert.DoesNotContain(history, r => r.AppointmentID == outside.Id);
        }
    }
}
