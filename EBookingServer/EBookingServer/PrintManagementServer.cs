/*
 * Builds printable schedules and patient summaries for appointments in three forms: row data, an
 * XSLT-transformed XML document, or a stream returned by a local HTTP print service. Appointments
 * come from the parent data manager or from the caller. They are given full patient records,
 * filtered by source, date and cancellation, and padded with empty slots taken from working hours.
 * RequestPlanPrintRemote serializes a DenniRozpis object with DataContractSerializer, rewrites its
 * time and date elements into display text, and runs a mode-specific stylesheet over it.
 * Stylesheets and the column list come from a PlanPrint folder beside the executable when present,
 * otherwise from embedded resources. Several steps change the passed appointment objects in place.
 */
using CalendarCntlTypes;

using CxLibrary;

using EbookingContract;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

using cz.valvivex.com.EBooking;
using EBooking;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Diagnostics;

using Patient = cz.valvivex.com.EBooking.Patient;

namespace EBookingServer
{
    /// <summary>
    /// Keeps only the parent data source and the login; every call fetches fresh data, so an
    /// instance holds no per-request state beyond those two references.
    /// </summary>
    public class PrintManagementServer
    {
        #region osDebugInfo
        /// <summary>
        /// Interface trace switch, on by default ("1") and named after the lowercased class name;
        /// it gates the entry and exit lines of the public methods.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PrintManagementServer).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(PrintManagementServer).ToString(), "1");
        /// <summary>
        /// Data trace switch, off by default, with the same name plus a Data suffix; it gates dumps
        /// of whole XML payloads, which can be large and contain patient details.
        /// </summary>
        static BooleanSwitch ssIntfData = new BooleanSwitch(typeof(PrintManagementServer).Name.ToLowerInvariant() + "Data", "Protokoluje rozhranni " + typeof(PrintManagementServer).ToString() + " Data", "0");
        #endregion osDebugInfo

        /// <summary>
        /// Supplies every lookup used here: appointments, calendars, working hours, users,
        /// configuration, patient records, notes and presence history.
        /// </summary>
        private readonly IPrintManagementServerParent _dataManagerServer;

        /// <summary>
        /// Supplies the current user id and computer name to GetPrintData and getPrintDataCore;
        /// RequestPlanPrintRemote takes those values as arguments instead.
        /// </summary>
        private valvivex.lib.service.ILoginInfoServerSide2 logininfo;

        /// <summary>Create new instance of <see cref="PrintManagementServer"/>
        /// </summary>
        /// <param name="dataManagerServer">The <paramref name="dataManagerServer"/> parameter is type of <see cref="IPrintManagementServerParent"/> object</param>
        /// <param name="logininfo">Authentication information in object type of valvivex.lib.service.ILoginInfo</param>
        public PrintManagementServer(IPrintManagementServerParent dataManagerServer, valvivex.lib.service.ILoginInfo logininfo)
        {
            this._dataManagerServer = dataManagerServer;
            // The cast is explicit, so a login object that does not implement the server-side
            // interface makes the constructor throw InvalidCastException at once.
            this.logininfo = (valvivex.lib.service.ILoginInfoServerSide2)logininfo;
        }

        /// <summary>Create new instance of pdf stream
        /// </summary>
        /// <param name="dataDoc">Input data for pdf creation</param>
        public Stream CreatePrintPDF(XmlElement dataDoc)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+CreatePrintPDF|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{1}]|CreatePrintPDF->dataDoc|{0}|{2}", dataDoc.OuterXml, ssIntfData.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            // The stylesheet name serves both as the file name under PlanPrint and as the suffix
            // of the embedded resource name used as the fallback.
            string resourceSxlFileName = "ebprint.xsl";
            // Resolving from the main module path ties the lookup to the host executable's folder,
            // not the working directory, so a file placed there overrides the built-in stylesheet
            // without a rebuild.
            string sxlFileName = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), @"PlanPrint", resourceSxlFileName);

            var doc = new XmlDocument();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|CreatePrintPDF->File.Exists|{1}|{2}|{3}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), sxlFileName, System.IO.File.Exists(sxlFileName)));
            //vstupni sxl soubor pripadne z resource
            using (Stream stylesheetStream = System.IO.File.Exists(sxlFileName) ? System.IO.File.OpenRead(sxlFileName) : System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EBookingServer.PlanPrint." + resourceSxlFileName))
            {
                // The stylesheet is compiled anew on each call, so edits to the external file take
                // effect on the next print.
                var xslt = new XslCompiledTransform();
                XmlTextReader esxr = new XmlTextReader(stylesheetStream);
                // Clearing the resolver stops the reader from fetching external entities or DTDs
                // that the stylesheet references.
                esxr.XmlResolver = null;
                xslt.Load(esxr);

                XmlDocument xdoc = new XmlDocument();
                // Copying the element's outer XML into a fresh document gives the transform a
                // standalone root, so the input element's owner document and its siblings play no
                // part.
                xdoc.LoadXml(dataDoc.OuterXml);

                using (var xmlResult = new MemoryStream())
                {
                    var resultsWriter = XmlWriter.Create(xmlResult);
                    xslt.Transform(xdoc, resultsWriter);
                    resultsWriter.Flush();
                    xmlResult.Flush();
                    // Rewinding is required before Load; after writing, the position sits at the
                    // end and Load would find no content.
                    xmlResult.Position = 0;
                    doc.Load(xmlResult);
                }
            }
            Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{1}]|CreatePrintPDF->xmlRusultDocument|{0}|{2}", doc.OuterXml, ssIntfData.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            // This is the returned stream. It holds the service's response body, or the error
            // response body when the call fails, and it is rewound before returning; the caller
            // owns and disposes it.
            var ms = new MemoryStream();

            // The print service is expected on the local machine; the transformed XML is posted to
            // it as the request body.
            string soapUrl = @"http://127.0.0.1:12382/ebprint/ebprintdirect/";

            MemoryStream xms = new MemoryStream();

            XmlWriterSettings xws = new XmlWriterSettings();
            // The output has no XML declaration and is indented; the bytes sent are exactly what
            // this writer produces.
            xws.OmitXmlDeclaration = true;
            xws.Indent = true;
            using (XmlWriter xw = XmlWriter.Create(xms, xws))
            {
                // Disposing the writer at the end of the using block flushes it, so xms.ToArray
                // below sees the complete document.
                doc.WriteTo(xw);
            }

            byte[] byteArray = xms.ToArray();

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(soapUrl);
            // Turning off Expect: 100-continue sends the headers and the body together instead of
            // waiting for an interim reply from the service.
            webRequest.ServicePoint.Expect100Continue = false;

            webRequest.KeepAlive = false;
            webRequest.Credentials = null;
            // Timeout is in milliseconds, so 500000 gives the print service up to 500 seconds to
            // answer.
            webRequest.Timeout = 500000;
            webRequest.UseDefaultCredentials = false;
            // The proxy app setting chooses the route. Missing, blank or "0" means a direct
            // connection; any other value selects the system default proxy, and the value itself
            // is not used as an address.
            string prox = System.Configuration.ConfigurationManager.AppSettings["proxy"];

            if (string.IsNullOrWhiteSpace(prox) || "0".Equals(prox))
            {
                webRequest.Proxy = null;
            }
            else
            {
                webRequest.Proxy = WebRequest.DefaultWebProxy;
            }

            // Must equal the number of bytes written to the request stream below, which is the
            // same array.
            webRequest.ContentLength = byteArray.Length;
            webRequest.Method = "POST";

            WebResponse wr = null;
            try
            {
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(byteArray, 0, byteArray.Length);
                }
                // GetResponse throws WebException for HTTP error status codes as well as for
                // network failures, so both cases end in the catch block.
                wr = webRequest.GetResponse();
            }
            catch (WebException e)
            {
                // e.Response is null for failures with no HTTP reply, such as a refused connection
                // or a timeout; the method then returns an empty stream.
                if (e.Response != null)
                {
                    using (e.Response)
                    using (var rcs = e.Response.GetResponseStream())
                    {
                        if (rcs != null)
                        {
                            rcs.CopyTo(ms);
                        }
                    }
                }
                // The exception is not rethrown. The caller gets the error body, or nothing, just
                // as it would get a result, and only the trace line records the exception.
                ms.Seek(0, SeekOrigin.Begin);
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CreatePrintPDF|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), e.ToString()));
                return ms;
            }

            // Reached only after a successful response; disposing it releases the connection,
            // which KeepAlive false keeps from being reused anyway.
            using (wr)
            {
                using (var reader = wr.GetResponseStream())
                {
                    if (reader != null)
                    {
                        reader.CopyTo(ms);

                        // Rewound so the caller reads from the start; when there is no response
                        // stream, ms stays empty at position zero.
                        ms.Seek(0, SeekOrigin.Begin);
                    }
                }
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-CreatePrintPDF|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            return ms;
        }

        /// <summary>Gets list of print columns
        /// </summary>
        public XDocument GetPrintColumns()
        {
            // Same lookup order as the stylesheets: an external file beside the executable wins
            // over the embedded copy.
            string resourceFileName = "print_columns.xml";
            string fileName = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), @"PlanPrint", resourceFileName);

            using (Stream columnsStream = System.IO.File.Exists(fileName) ? System.IO.File.OpenRead(fileName) : System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EBookingServer.PlanPrint." + resourceFileName))
            {
                // The document is fully loaded before the stream closes, so the returned XDocument
                // does not depend on the stream.
                return XDocument.Load(columnsStream);
            }
        }

        /// <summary>Gets print data for list of appointments
        /// </summary>
        /// <param name="printPlanModeEnum">The <paramref name="printPlanModeEnum"/> parameter is <see cref="PrintPlanModeEnum"/>, and it's value will effect generated data.
        /// </param>
        /// <param name="dateRefs">The <paramref name="dateRefs"/> parameter is optional for some cases and represent list of <see cref="DateSegmentRef"/> types</param>
        /// <param name="patientid">The <paramref name="patientid"/> parameter is optional for some cases and represent list of patientid. Use this if you want get print data for patient summary.</param>
        /// <param name="appointments">The <paramref name="appointments"/> parameter is required for patient summary - contains list of Appointment</param>
        public PrintDataDef[] GetPrintData(PrintPlanModeEnum printPlanModeEnum, DateSegmentRef[] dateRefs, string patientid, Appointment[] appointments, bool? includeDeletedApps)
        {
            List<PrintDataDef> printData = new List<PrintDataDef>();

            Appointment[] printAppointments;

            // Patient summary uses the caller's appointments as given and only swaps in full
            // patient records; dateRefs and patientid play no part in choosing rows in this mode.
            // Other modes load the appointments themselves.
            if (printPlanModeEnum == PrintPlanModeEnum.patientSummary)
            {
                UpdateAppointmentWithContact(appointments);
                printAppointments = appointments;
            }
            else
            {
                if (string.IsNullOrEmpty(patientid))
                {
                    // Without a patient, appointments are loaded for the logged-in user over
                    // dateRefs, and those whose Source is CloudEb are left out.
                    printAppointments = GetAppointmentsWithContact(logininfo.AisUserId, dateRefs, includeDeletedApps).Where(app => app.Source != AppointmentSource.CloudEb).ToArray();
                }
                else
                {
                    DateTime startDate = DateTime.MinValue;
                    DateTime endDate = DateTime.MaxValue;
                    // With a patient, dateRefs only gives the range: its earliest and latest
                    // dates, cut to midnight. Refs on the 3rd, 1st and 7th of a month give the 1st
                    // to the 7th. With no refs the range is unbounded.
                    if (dateRefs != null && dateRefs.Length > 0)
                    {
                        startDate = dateRefs.Select(x => x.Date).OrderBy(x => x).ToArray().First().Date;
                        endDate = dateRefs.Select(x => x.Date).OrderBy(x => x).ToArray().Last().Date;
                    }
                    // This path does not call UpdateAppointmentWithContact, so patient entries
                    // stay as the data manager returns them.
                    printAppointments = getAppsForPatientSummaryEmbededCore(patientid, includeDeletedApps, startDate, endDate);
                }
            }

            printData = getPrintDataCore(printPlanModeEnum, dateRefs, printAppointments);

            return printData.ToArray();
        }

        /// <summary>Get filtered appointments for patient summary
        /// </summary>
        public PrintDataDef[] GetPrintDataForPatientSummary(DateTime startDate, DateTime endDate, string patientid, bool? includeDeletedApps)
        {
            // Unlike GetPrintData, the dates are used as given, time included, and the embedded
            // mode adds neither working-hour placeholders nor free slots.
            Appointment[] printAppointments = getAppsForPatientSummaryEmbededCore(patientid, includeDeletedApps, startDate, endDate);
            var printData = getPrintDataCore(PrintPlanModeEnum.patientSummaryEmbeded, null, printAppointments);
            return printData.ToArray();
        }

        /// <summary>Generate print schedule for specified date and time
        /// </summary>
        /// <param name="compName">The <paramref name="compName"/> parameter is required</param>
        /// <param name="aisUserId">The <paramref name="aisUserId"/> parameter is required</param>
        /// <param name="dateRef">The <paramref name="dateRef"/> parameter is required</param>
        /// <param name="printFormMode">The <paramref name="printFormMode"/> parameter is required</param>
        /// <param name="apps">The <paramref name="apps"/> parameter is optional; when null, appointments are loaded for <paramref name="dateRef"/></param>
        /// <returns>Returns value in <see cref="XmlElement"/>.</returns>
        /// <remarks>This method is used in Mobile application</remarks>
        public XmlElement RequestPlanPrintRemote(string compName, int aisUserId, DateSegmentRef[] dateRef, PrintPlanModeEnum printFormMode, Appointment[] apps, string patientName)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RequestPlanPrintRemote|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            // Caller-supplied apps are used as they are. Only when apps is null are appointments
            // loaded for aisUserId, with null passed so that cancellation filtering is left to the
            // data manager.
            Appointment[] appointmentsArray = apps ?? GetAppointmentsWithContact(aisUserId, dateRef, null).ToArray();
            // Cleaning changes the appointment objects themselves, so a caller that passes apps
            // sees the cleaned Label, Activity and Note afterwards. The cleaning is needed because
            // these strings are later serialized into XML.
            foreach (var app in appointmentsArray)
            {
                if (app.Label != null)
                {
                    app.Label = RemoveInvalidXMLChars(app.Label);
                }
                if (app.Activity != null)
                {
                    app.Activity = RemoveInvalidXMLChars(app.Activity);
                }
                if (app.Note != null)
                {
                    app.Note = RemoveInvalidXMLChars(app.Note);
                }
            }

            // A blank name becomes an empty string rather than null, so the serializer writes an
            // empty value instead of a nil one.
            patientName = string.IsNullOrWhiteSpace(patientName) ? string.Empty : RemoveInvalidXMLChars(patientName);

            // The calendars supply the name for each appointment's presenter and for the plan's
            // CalendarName.
            Calendar[] calendars = _dataManagerServer.GetCalendars();

            // Configuration is read for the user and computer passed in, not for the stored login.
            var config = new ConfigWrapper(_dataManagerServer.GetConfig(aisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture), compName), aisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture), compName);

            // Padding runs before GenerateDailyPlan so that the empty slots are sorted and grouped
            // together with the real appointments; patient summary never gets them.
            if (config.PrintWorkingHoursWithNoApp.HasValue && config.PrintWorkingHoursWithNoApp.Value && printFormMode != PrintPlanModeEnum.patientSummary)
            {
                //doplni prazdne bunky v case tisku
                appointmentsArray = AddFreeApps(dateRef, appointmentsArray).ToArray();
            }

            //get header
            string header = string.Empty;
            // Headers go through the same cleaning as appointment text. A whitespace-only
            // PrintHeader counts as absent, while PrintHeaderDailyPlan is skipped only when null
            // or empty.
            if (!string.IsNullOrWhiteSpace(config.PrintHeader))
            {
                header = RemoveInvalidXMLChars(config.PrintHeader);
            }

            string headerDailyPlan = string.Empty;
            if (!string.IsNullOrEmpty(config.PrintHeaderDailyPlan))
            {
                headerDailyPlan = RemoveInvalidXMLChars(config.PrintHeaderDailyPlan);
            }

            // The plan is built before the mode is checked, so an unsupported mode still fetches
            // presence data and serializes before the ArgumentException below.
            XmlDocument dailyPlan = GenerateDailyPlan(dateRef, appointmentsArray, calendars, header, headerDailyPlan, patientName, config);

            string xslFilename;
            // Each supported mode picks its own stylesheet; patientSummaryEmbeded,
            // PatientSummaryExtended and any other value reach the default branch and throw.
            switch (printFormMode)
            {
                case PrintPlanModeEnum.day:
                    xslFilename = "dailyPlanPrint.xsl";
                    break;
                case PrintPlanModeEnum.dayWithAllCalendars:
                    xslFilename = "dailyWithAllCalendarsPlanPrint.xsl";
                    break;
                case PrintPlanModeEnum.week:
                    xslFilename = "weeklyPlanPrint.xsl";
                    break;
                case PrintPlanModeEnum.month:
                    xslFilename = "monthlyPlanPrint.xsl";
                    break;
                case PrintPlanModeEnum.patientSummary:
                    xslFilename = "patientSummaryPrint.xsl";
                    break;
                default:
                    throw new ArgumentException(string.Format("Neznámý printFormMode."), "printFormMode");
            }

            string resourceSxlFileName = xslFilename;
            string sxlFileName = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), @"PlanPrint", resourceSxlFileName);

            // Same file-then-resource lookup as CreatePrintPDF; here a missing resource gives null
            // and the transform is skipped.
            Stream stylesheetStream = null;
            if (System.IO.File.Exists(sxlFileName)) // checks external file exists;
            {
                stylesheetStream = System.IO.File.OpenRead(sxlFileName);
            }
            else
            {
                stylesheetStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EBookingServer.PlanPrint." + resourceSxlFileName);
            }

            var xslt = new XslCompiledTransform();

            // The XmlDocument we'll return.
            XmlDocument doc = new XmlDocument();

            // The using block disposes the stream whichever source it came from; C# allows using
            // on a null reference.
            using (stylesheetStream)
            {
                if (stylesheetStream != null)
                {
                    XmlTextReader esxr = new XmlTextReader(stylesheetStream);
                    // As in CreatePrintPDF, there is no resolver, so the stylesheet cannot pull in
                    // external documents.
                    esxr.XmlResolver = null;
                    xslt.Load(esxr);

                    using (var xmlResult = new MemoryStream())
                    {
                        var resultsWriter = XmlWriter.Create(xmlResult);
                        xslt.Transform(dailyPlan, resultsWriter);
                        resultsWriter.Flush();
                        xmlResult.Flush();
                        // Rewound so that doc loads the transform output from its start.
                        xmlResult.Position = 0;

                        doc.Load(xmlResult);
                    }
                }
            }

            Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{1}]|-->RequestPlanPrintRemote.Return.XmlElement(InnerText)|{0}|{2}", doc.DocumentElement.InnerText, ssIntfData.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RequestPlanPrintRemote|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            // Returns the root element of the transform output; it still belongs to doc.
            return doc.DocumentElement;
        }

        /// <summary>warmup internal call
        /// </summary>
        /// <remarks>used in center service</remarks>
        public void Warmup()
        {
            // A minimal print document with one full-width column and no data rows, enough to
            // drive the whole pipeline once.
            var elem = GetElement("<Print><Headers><PrintHeader>TEST</PrintHeader><PrintHeaderActual>TEST</PrintHeaderActual></Headers><Options><FontSize>11</FontSize><PageBreakAfterGroup>false</PageBreakAfterGroup></Options><Columns><Column><Width>100%</Width></Column></Columns><Data/></Print>");
            // The call loads and compiles the stylesheet and makes one round trip to the print
            // service; the returned stream is discarded.
            CreatePrintPDF(elem);
        }

        #region private methods

        private static XmlElement GetElement(string xml)
        {
            // Parses a fixed XML string and returns its root element, which keeps its owner
            // document reachable.
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>Whether an appointment takes any part of the free slot from free to freeEndTime
        /// </summary>
        private static bool occupiesFreeSlot(Appointment app, TimeSpan free, TimeSpan freeEndTime)
        {
            // True when the appointment overlaps the slot from free up to freeEndTime. For a slot
            // 08:00–08:15, 07:50–08:05 counts because it starts before and ends after 08:00, and
            // 08:10–08:30 counts because it starts inside. 07:30–08:00 ends exactly at the slot
            // start and 08:15–08:30 starts exactly at its end, so neither counts.
            return (app.BeginTime <= free && app.EndTime >= freeEndTime) || (app.BeginTime <= free && app.EndTime > free) || (app.BeginTime > free && app.BeginTime < freeEndTime);
        }

        /// <summary>Create fake appointments record, off planning time
        /// </summary>
        private Appointment[] AddFreeApps(DateSegmentRef[] dateRef, Appointment[] appointmentsArray)
        {
            // Working-hour segments for the requested dates form the slot grid, and each segment
            // is walked on its own.
            var workingHours = _dataManagerServer.GetWorkingHours(dateRef);
            List<Appointment> proppedApps = new List<Appointment>();
            foreach (var app in workingHours)
            {
                int increment = app.UnitTime;
                // A zero or negative unit would stop the loop from advancing, so it falls back to
                // one-minute steps.
                if (increment <= 0)
                {
                    increment = 1;
                }

                var startTime = app.BeginTime;
                var endTime = app.EndTime;

                TimeSpan free = new TimeSpan(startTime.Ticks);

                // Slots are cut from the segment start in unit steps. For 08:00–09:00 with unit
                // 20, the loop tests 08:00, 08:20, 08:40 and 09:00. The last would end at 09:20,
                // past the segment end, so at most three slots are added.
                while (free <= endTime)
                {
                    var freeEndTime = free.Add(new TimeSpan(0, increment, 0));

                    //check existing app
                    bool nFree = true;
                    // A slot counts as taken if any appointment on the same date and calendar
                    // overlaps it; the scan still runs through every appointment after a match.
                    foreach (var app2 in appointmentsArray)
                    {
                        if (app2.Date == app.Date && app2.CalendarId == app.CalendarId
                            && occupiesFreeSlot(app2, free, freeEndTime))
                        {
                            nFree = false;
                        }
                    }

                    if (nFree)
                    {
                        if (freeEndTime <= endTime)
                        {
                            //vytvor fake
                            var fake = new Appointment();
                            // Only the times, the date and an empty label are set; all other
                            // fields keep the Appointment defaults.
                            fake.BeginTime = new TimeSpan(free.Ticks);
                            fake.EndTime = new TimeSpan(freeEndTime.Ticks);
                            fake.Label = string.Empty;
                            fake.Date = app.Date;
                            proppedApps.Add(fake);
                        }
                    }

                    free = free.Add(new TimeSpan(0, increment, 0));
                }
            }

            // Real appointments go after all the free slots; GenerateDailyPlan sorts them into
            // order later.
            foreach (var app in appointmentsArray)
            {
                proppedApps.Add(app);
            }

            appointmentsArray = proppedApps.ToArray();
            return appointmentsArray;
        }

        private void ConvertDateTimeElement(XmlElement btE)
        {
            // Parsing uses the current culture, and DateTime.Parse also accepts the ISO form that
            // the serializer writes.
            DateTime dt = DateTime.Parse(btE.InnerText);
            // Day and month are not zero-padded, so the fifth day of the third month gives 5.3
            // followed by the year, unlike the dd.MM.yyyy of GetDateString.
            string s = string.Format("{0}.{1}.{2}", dt.Day, dt.Month, dt.Year);
            // The new element is named after the source element plus Text, in the contract
            // namespace, and is appended as the parent's last child; the original element stays in
            // place.
            XmlElement node = btE.OwnerDocument.CreateElement(btE.Name + "Text", "http://cz.valvivex.com/");
            node.InnerText = s;
            btE.ParentNode.AppendChild(node);
        }

        private void ConvertTimeSpanElement(XmlElement btE)
        {
            // Drops the first two characters of the xs:duration text, expected to be the PT
            // prefix, which leaves text such as 1H30M.
            string s = btE.InnerText.Substring(2, btE.InnerText.Length - 2);

            string hours = "0";
            // Hours are the part before H, or 0 when there is no H.
            if (s.Contains("H"))
            {
                hours = s.Split(new char[] { 'H' })[0];
            }
            string minutes = string.Empty;
            if (s.Contains("M"))
            {
                // Minutes are the part before M, taken after the H when there is one. So 1H30M
                // gives 1:30, 45M gives 0:45, and 2H gives 2:00 because the empty minutes are
                // padded to 00.
                var arr = s.Split(new char[] { 'H' });
                minutes = arr.Count() == 1 ? arr[0].Split(new char[] { 'M' })[0] : arr[1].Split(new char[] { 'M' })[0];
            }

            s = hours + ":" + minutes.PadLeft(2, '0');

            // Appended the same way as in ConvertDateTimeElement, so BeginTime gains a
            // BeginTimeText sibling for the stylesheets.
            XmlElement node = btE.OwnerDocument.CreateElement(btE.Name + "Text", "http://cz.valvivex.com/");
            node.InnerText = s;
            btE.ParentNode.AppendChild(node);
        }

        private XmlDocument GenerateDailyPlan(DateSegmentRef[] dateRef, Appointment[] appointmentsArray, Calendar[] calendars, string header, string headerDailyPlan, string patientName, ConfigWrapper config)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+GenerateDailyPlan|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            //remove NullReferenceException when Appointment.Label is null
            Array.ForEach<Appointment>(appointmentsArray, a =>
            {
                // Empty labels take the activity text; this changes the caller's appointment
                // objects.
                if (string.IsNullOrEmpty(a.Label))
                {
                    a.Label = a.Activity;
                }
            });

            // Sorts the array in place by date, then by start time; dr.Appointments below is this
            // same array, so the serialized list keeps that order.
            Array.Sort<Appointment>(appointmentsArray, (x, y) =>
            {
                int ret = x.Date.CompareTo(y.Date);
                if (ret == 0)
                {
                    ret = x.BeginTime.CompareTo(y.BeginTime);
                }
                return ret;
            });

            var appPres = appointmentsArray.Select(item =>
               {
                   // Each presenter gets the name of its calendar, or "?" when the appointment's
                   // calendar id matches none of the known calendars.
                   return new AppointmentPrintPresenter(item, config, calendars.Where(x => x.Id == item.CalendarId).Count() > 0 ? calendars.Where(x => x.Id == item.CalendarId).First().Name : "?");
               }).ToArray();

            // Presence history is fetched in one call for all distinct patient ids across the
            // presenters.
            string[] patientIDs = appPres.SelectMany(apppres => apppres.Patients).Select(pat => pat.PatientAisId).Distinct().ToArray();
            var patientsPresences = _dataManagerServer.GetPatientsPresence(patientIDs);

            for (int i = 0; i < patientsPresences.Length; i++)
            {
                var patPresence = patientsPresences[i];
                // Every presenter that lists the patient gets the flags; when a presenter has
                // several patients, the flags of the last matching presence in the array win.
                foreach (var presenter in appPres.Where(pres => pres.Patients.FirstOrDefault(pat => pat.PatientAisId == patPresence.PatientAisID) != null))
                {
                    presenter.HasPatientNotPresentNotExcusedPresence = patPresence.HasPoorPresenceNotPresentedNotExcused;
                    presenter.HasPatientNotPresentButExcusedPresence = patPresence.HasPoorPresenceNotPresentedButExcused;
                }
            }

            var dr = new DenniRozpis();
            // The order of dateRef sets the range: Datum is the first entry and DatumEnd the last,
            // with no sorting. With an empty array both keep their defaults.
            if (dateRef.Count()>0)
            {
                dr.Datum = dateRef.First().Date;
                dr.DatumEnd = dateRef.Last().Date;
            }
            dr.Appointments = appointmentsArray;

            // Presenters are grouped by date into per-day sections, each with a weekday label from
            // GetDateString, and the groups are in ascending date order.
            dr.AppointmentsByDateCollection = appPres.GroupBy(x => x.Date).Select(g => new AppointmentsByDate()
            {
                Datum = g.Key,
                DatumText = GetDateString(g.Key),
                Appointments = g.ToArray()
            }
            ).OrderBy(b => b.Datum).ToArray();

            dr.Header = header;
            dr.PatientName = patientName;
            dr.HeaderDailyPlan = headerDailyPlan;

            // Missing config values fall back to font size 12 with every optional column shown.
            dr.PrintFontSize = config.PrintFontSize ?? 12;
            dr.PrintIsuranceCompanyColumn = config.PrintIsuranceCompany ?? true;
            dr.PrintPhoneNumberColumn = config.PrintPhoneNumber ?? true;
            dr.PrintSummaryDelkaColumn = config.PrintSummaryDelka ?? true;
            dr.PrintSummaryLekarColumn = config.PrintSummaryLekar ?? true;
            dr.PrintTimeFromValueOnly = config.PrintTimeFromValueOnly ?? true;
            // The plan's calendar name comes from the calendar of the first date reference; later
            // refs for other calendars do not change it.
            if (dateRef.Count() > 0)
            {
                foreach (var c in calendars)
                {
                    if (c.Id == dateRef.First().CalendarId)
                    {
                        dr.CalendarName = c.Name;
                        break;
                    }
                }
            }

            Trace.WriteLine(appointmentsArray);

            // The document has no resolver, and nsMng binds prefix t to the contract namespace so
            // that the XPath queries below match the serializer's elements.
            var xmlDoc = new XmlDocument() { XmlResolver = null };
            var nsMng = new XmlNamespaceManager(xmlDoc.NameTable);
            nsMng.AddNamespace("t", "http://cz.valvivex.com/");

            using (var s = new MemoryStream())
            {
                using (var xw = XmlWriter.Create(s))
                {
                    // The serializer writes through the proxy that wraps xw, so both are flushed
                    // before the buffer is read.
                    XmlCheckCharactersWriterProxy xwe = new XmlCheckCharactersWriterProxy(xw);
                    var serializer = new DataContractSerializer(typeof(DenniRozpis));
                    serializer.WriteObject(xwe, dr);
                    xw.Flush();
                    xwe.Flush();

                    s.Flush();

                    // Serializer write Time string in XsDuration pattern´ss
                    // so WE NEED convert process
                    // to standard .NET TimeSpan pattern
                    s.Seek(0, SeekOrigin.Begin);
                    // The load happens inside the writer's using block, after the flushes, from
                    // the rewound buffer.
                    xmlDoc.Load(s);
                }
            }

            // BeginTime is taken only from appointments under the root Appointments list, while
            // EndTime is matched under any Appointment element at any depth.
            XmlNodeList pts = xmlDoc.SelectNodes("/t:DenniRozpis/t:Appointments/t:Appointment/t:BeginTime|//t:Appointment/t:EndTime", nsMng);
            foreach (XmlElement btE in pts)
            {
                ConvertTimeSpanElement(btE);
            }

            // Only the Date elements of the root appointment list gain a DateText sibling.
            XmlNodeList pts2 = xmlDoc.SelectNodes("/t:DenniRozpis/t:Appointments/t:Appointment/t:Date", nsMng);
            foreach (XmlElement btE in pts2)
            {
                ConvertDateTimeElement(btE);
            }

            Trace.WriteLineIf(ssIntfData.Enabled, string.Format("[{1}]|-->GenerateDailyPlan.Return.XmlDocument(InnerText)|{0}|{2}", xmlDoc.InnerText, ssIntfData.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-GenerateDailyPlan|{1}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId)));

            // This is the document that RequestPlanPrintRemote feeds to the stylesheet for the
            // chosen mode.
            return xmlDoc;
        }

        //vrati appointments vcetne nactené kartoteky
        private IEnumerable<Appointment> GetAppointmentsWithContact(int aisUserId, DateSegmentRef[] dateSegments, bool? includeDeletedApps)
        {
            // includeDeletedApps goes to the data manager unchanged, and the loaded appointments
            // then get full patient records in place.
            var appointments = _dataManagerServer.GetAppointments(dateSegments, aisUserId, includeDeletedApps);
            UpdateAppointmentWithContact(appointments);
            return appointments;
        }

        private Appointment[] getAppsForPatientSummaryEmbededCore(string patientid, bool? includeDeletedApps, DateTime startDate, DateTime endDate)
        {
            // Drops CloudEb appointments, keeps those whose Date lies in the inclusive range, and
            // orders the rest by start date and time.
            var printAppointments = _dataManagerServer.GetAppointmentsByPatient(patientid).Where(app => app.Source != AppointmentSource.CloudEb).Where(app => app.Date >= startDate && app.Date <= endDate).OrderBy(app => app.BeginDateTime).ToArray();
            // A null value keeps canceled appointments just as true does; only an explicit false
            // removes them.
            if (includeDeletedApps != null && !includeDeletedApps.Value)
            {
                printAppointments = printAppointments.Where(x => !x.Canceled).ToArray();
            }
            return printAppointments;
        }

        private string GetDateString(DateTime date)
        {
            // Zero-padded dd.MM.yyyy date with the Czech weekday name and a space placed before
            // it.
            string retString = date.ToString("dd.MM.yyyy");

            // Every DayOfWeek value has a case, so each result starts with a weekday name.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    retString = "Pátek " + retString;
                    break;
                case DayOfWeek.Monday:
                    retString = "Pondělí " + retString;
                    break;
                case DayOfWeek.Saturday:
                    retString = "Sobota " + retString;
                    break;
                case DayOfWeek.Sunday:
                    retString = "Neděle " + retString;
                    break;
                case DayOfWeek.Thursday:
                    retString = "Čtvrtek " + retString;
                    break;
                case DayOfWeek.Tuesday:
                    retString = "Úterý " + retString;
                    break;
                case DayOfWeek.Wednesday:
                    retString = "Středa " + retString;
                    break;
            }

            return retString;
        }

        private List<PrintDataDef> getPrintDataCore(PrintPlanModeEnum printPlanModeEnum, DateSegmentRef[] dateRefs, Appointment[] printAppointments)
        {
            List<PrintDataDef> printData = new List<PrintDataDef>();

            List<Appointment> mapPrintApps = new List<Appointment>();
            // In day, week and month modes, blocked working-hour placeholders come first, followed
            // by the real appointments.
            if (includeWhBlockedApps(printPlanModeEnum))
            {
                foreach (Appointment whapp in _dataManagerServer.GetWHBlockedFakeAppointments(dateRefs).ToList())
                {
                    // Placeholder labels are blanked, so these rows show no text in the label
                    // column.
                    whapp.Label = "";
                    mapPrintApps.Add(whapp);
                }
            }
            if (printAppointments != null)
            {
                foreach (Appointment app in printAppointments)
                    mapPrintApps.Add(app);
            }

            // From here printAppointments holds both placeholders and appointments, so both
            // produce rows and both block free slots below.
            printAppointments = mapPrintApps.ToArray();

            Calendar[] calendars = _dataManagerServer.GetCalendars();
            TimeSegment[] workingHours = null;
            // The patientSummary and patientSummaryEmbeded modes skip working hours, so their rows
            // get no doctor name.
            if (printPlanModeEnum != PrintPlanModeEnum.patientSummary && printPlanModeEnum != PrintPlanModeEnum.patientSummaryEmbeded)
            {
                workingHours = _dataManagerServer.GetWorkingHours(dateRefs);
            }
            // Users and configuration follow the stored login, not any id passed by a caller.
            User[] users = _dataManagerServer.GetUsers(logininfo.AisUserId, logininfo.CompName);
            ConfigWrapper config = new ConfigWrapper(_dataManagerServer.GetConfig(logininfo.AisUserId.ToString(), logininfo.CompName), logininfo.AisUserId.ToString(), logininfo.CompName);

            string[] patientIDs = new string[0];
            if (printAppointments != null)
            { 
                // Patient ids are parsed as integers, so non-numeric or zero ids are dropped and
                // leading zeros vanish: "0042" becomes "42" in the lookup list.
                patientIDs = printAppointments.SelectMany((Appointment app) => {
                    Patient[] patients = new Patient[] { };
                    if (app.Patients != null && app.Patients.Count > 0)
                    {
                        patients = app.Patients.ToArray();
                    }
                    return patients;
                }).Select(p => 
                {
                    int id = 0;
                    int.TryParse(p.PatientAisId, out id);
                    return id;
                }).Distinct().Where(pid => pid != 0).Select(p => p.ToString()).ToArray();
            }
            // Both note sources are fetched in one call each, for all patients, before the loop.
            var patientsNote = _dataManagerServer.GetPatientsNote(patientIDs);
            var patientsNote2 = _dataManagerServer.GetPatientsInfo2(patientIDs, PaciInfoDataRequestConstants.GetNotePaciInfoDataRequsts());

            foreach (Appointment app in printAppointments)
            {
                string userName = string.Empty;

                if (workingHours != null)
                {
                    // A row's doctor is the user of the first working-hours segment on the same
                    // calendar and day that fully contains the appointment; a partial overlap
                    // gives no name.
                    TimeSegment appTs = workingHours.FirstOrDefault(ts =>
                    {
                        if (ts.CalendarId == app.CalendarId)
                        {
                            if (ts.Date.Date == app.Date && ts.BeginTime <= app.BeginTime)
                            {
                                if (ts.EndTime >= app.EndTime)
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    });

                    if (appTs != null)
                    {
                        // Users are matched by comparing the string form of AisId with the
                        // segment's UserID.
                        var user = users.FirstOrDefault(u => u.AisId.ToString() == appTs.UserID);
                        if (user != null)
                        {
                            userName = user.Name;
                        }
                    }
                }

                var la = calendars.FirstOrDefault(c => c.Id == app.CalendarId);
                // Rows whose calendar is unknown are dropped entirely, placeholders included.
                if (la != null)
                {
                    // Whole minutes, truncated: 08:00 to 08:45:30 gives 45.
                    int minuteDuration = (int)(app.EndTime - app.BeginTime).TotalMinutes;

                    PrintDataDef ap = null;
                    // Only the first patient shapes the row: label, phones, email, notes, Rc, ZP
                    // and id all come from it.
                    if (app != null && app.Patients != null && app.Patients.Count > 0 && app.Patients[0] != null)
                    {
                        var pat = app.Patients[0];
                        string lbl = CxLibrary.Patient.BuildLabel(pat, config, false, false);
                        string patientNote2 = patientsNote.Where(patNote => patNote.PatientAisId == pat.PatientAisId).Select(patNote => patNote.Note).FirstOrDefault();
                        PaciNote patientNote = patientsNote2.Where(patCrate => patCrate.PatientId == pat.PatientAisId).Select(patNote => patNote.Note).FirstOrDefault();
                        if (patientNote != null && !string.IsNullOrEmpty(patientNote.Note))
                        {
                            // The combined note puts the PaciNote text first: with PaciNote text A
                            // and other note B the row shows "A; B", and either one alone shows
                            // just itself.
                            patientNote2 = patientNote.Note + (string.IsNullOrEmpty(patientNote2) ? "" : "; " + patientNote2);
                        }

                        string appHtmlColor = AppointmentColors.GetAppointmentHtmlColor((int)app.Color);

                        ap = new PrintDataDef(la.Name, lbl, DataToolbox.GetPatientPhone(app), userName, app.Date, app.BeginTime, app.EndTime, minuteDuration, app.Activity, app.Note, patientNote2, pat.Rc, pat.ZP, pat.PatientAisId, la.Id, app.Id, DataToolbox.GetPatientEmail(app), la.ShortName, app.Canceled,
                            app.PresenceStateDate,
                            DataToolbox.GetPatientMobilePhone(app), string.Empty, DataToolbox.GetPatientCablePhone(app),
                            app.Source, app.ParticipationConfirmed, app.ParticipationBySmsReply, appHtmlColor
                            );
                    }
                    else
                    {
                        string appHtmlColor = AppointmentColors.GetAppointmentHtmlColor((int)app.Color);
                        // Rows without a patient use the appointment label and leave the patient
                        // fields empty.
                        ap = new PrintDataDef(la.Name, app.Label, string.Empty, userName, app.Date, app.BeginTime, app.EndTime, minuteDuration, app.Activity, app.Note, string.Empty, string.Empty, string.Empty, string.Empty, la.Id, app.Id, string.Empty, la.ShortName, app.Canceled, app.PresenceStateDate,
                            string.Empty, string.Empty, string.Empty,
                            app.Source, app.ParticipationConfirmed, app.ParticipationBySmsReply, appHtmlColor
                            );
                    }
                    printData.Add(ap);

                    // Extended and embedded summaries mark each row from that appointment's own
                    // presence state.
                    if (printPlanModeEnum == PrintPlanModeEnum.PatientSummaryExtended || printPlanModeEnum == PrintPlanModeEnum.patientSummaryEmbeded)
                    {
                        ap.MarkPoorPresenceNotPresentedNotExcused = app.PresenceState == PresenceState.NotPresentedNotExcused;
                        ap.MarkPoorPresenceNotPresentedButExcused = app.PresenceState == PresenceState.NotPresentedButExcused;
                    }
                }
            }

            // Schedule modes instead mark rows from each patient's presence history, and only for
            // the kinds of absence that configuration enables.
            if (printPlanModeEnum != PrintPlanModeEnum.patientSummary && printPlanModeEnum != PrintPlanModeEnum.PatientSummaryExtended && printPlanModeEnum != PrintPlanModeEnum.patientSummaryEmbeded)
            {
                bool markNotPresentNotExcusedPatients = config.MarkNotPresentNotExcusedPatients.HasValue && config.MarkNotPresentNotExcusedPatients.Value;
                bool markNotPresentButExcusedPatients = config.MarkNotPresentButExcusedPatients.HasValue && config.MarkNotPresentButExcusedPatients.Value;
                if (markNotPresentNotExcusedPatients || markNotPresentButExcusedPatients)
                {
                    // Presence is looked up in one call for the distinct patient ids of all rows.
                    string[] appPatientIDs = printData.Select(a => a.PatientID).Distinct().ToArray();
                    PatientPresence[] patientsPresences = _dataManagerServer.GetPatientsPresence(appPatientIDs);
                    foreach (var appPatPrintData in printData)
                    {
                        var patPresence = patientsPresences.FirstOrDefault(pres => pres.PatientAisID == appPatPrintData.PatientID);
                        if (patPresence != null)
                        {
                            // A flag is set only when both the history and the configuration call
                            // for it.
                            appPatPrintData.MarkPoorPresenceNotPresentedNotExcused = patPresence.HasPoorPresenceNotPresentedNotExcused && markNotPresentNotExcusedPatients;
                            appPatPrintData.MarkPoorPresenceNotPresentedButExcused = patPresence.HasPoorPresenceNotPresentedButExcused && markNotPresentButExcusedPatients;
                        }
                    }
                }
            }

            //fake volne aplikace
            if (printPlanModeEnum != PrintPlanModeEnum.patientSummary && printPlanModeEnum != PrintPlanModeEnum.PatientSummaryExtended && printPlanModeEnum != PrintPlanModeEnum.patientSummaryEmbeded)
            {
                // Free slots use the same stepping and overlap test as AddFreeApps, but check
                // against appointments plus placeholders and produce rows directly.
                foreach (TimeSegment wSegment in workingHours)
                {
                    Calendar la = calendars.FirstOrDefault(c => c.Id == wSegment.CalendarId);
                    if (la != null)
                    {
                        string userName = string.Empty;
                        // Free rows carry the user name of the segment they come from.
                        User u = users.FirstOrDefault(u2 => u2.AisId.ToString() == wSegment.UserID);
                        if (u != null)
                        {
                            userName = u.Name;
                        }

                        int increment = wSegment.UnitTime;
                        if (increment <= 0)
                        {
                            increment = 1;
                        }

                        var startTime = wSegment.BeginTime;
                        var endTime = wSegment.EndTime;

                        TimeSpan free = new TimeSpan(startTime.Ticks);

                        while (free <= endTime)
                        {
                            var freeEndTime = free.Add(new TimeSpan(0, increment, 0));

                            //check existing app
                            bool nFree = !printAppointments.Any(app => app.CalendarId == wSegment.CalendarId
                                && app.Date == wSegment.Date
                                && occupiesFreeSlot(app, free, freeEndTime)
                                );

                            if (nFree)
                            {
                                if (freeEndTime <= endTime)
                                {
                                    TimeSpan freeBeginTime = new TimeSpan(free.Ticks);
                                    TimeSpan freeMinuteDuration = new TimeSpan(freeEndTime.Ticks) - freeBeginTime;
                                    int intFreeMinuteDuration = (int)freeMinuteDuration.TotalMinutes;

                                    // Free rows have an empty Guid id, no patient data, a MaxValue
                                    // presence date, an undefined source and the color white,
                                    // which sets them apart from real appointments.
                                    PrintDataDef ap = new PrintDataDef(
                                        la.Name, string.Empty, string.Empty, userName, wSegment.Date, new TimeSpan(free.Ticks), new TimeSpan(freeEndTime.Ticks),
                                        intFreeMinuteDuration, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, la.Id, Guid.Empty, string.Empty, la.ShortName, false, DateTime.MaxValue,
                                        string.Empty, string.Empty, string.Empty, AppointmentSource.Undefined, false, CalendarCntlTypes.ParticipationBySmsReply.Unknown, "white");
                                    printData.Add(ap);
                                }
                            }

                            free = free.Add(new TimeSpan(0, increment, 0));
                        }
                    }
                }
            }

            // Appointment and placeholder rows come first and free rows after them; nothing is
            // sorted here.
            return printData;
        }

        private bool includeWhBlockedApps(PrintPlanModeEnum printPlanModeEnum)
        {
            // Only the four schedule modes take blocked placeholders; patient-summary modes and
            // any other value return false.
            bool ret = false;
            switch (printPlanModeEnum)
            {
                case PrintPlanModeEnum.day:
                case PrintPlanModeEnum.dayWithAllCalendars:
                case PrintPlanModeEnum.week:
                case PrintPlanModeEnum.month:
                    ret = true;
                    break;
            }
            return ret;
        }

        #region RemoveInvalidXMLChars
        private string RemoveInvalidXMLChars(string text)
        {
            // Matches a low surrogate with no high surrogate before it, a high surrogate with no
            // low surrogate after it, C0 controls other than tab, line feed and carriage return,
            // DEL and the C1 controls, and U+FEFF, U+FFFE and U+FFFF.
            Regex RE_ILLEGAL = new Regex(
              "(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]|[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])" +
              "|" + 
              "[\\x00-\\x08\\x0B\\x0C\\x0E-\\x1F\\x7F-\\x9F\\uFEFF\\uFFFE\\uFFFF]", RegexOptions.Compiled);

            // Null and empty both return an empty string, so callers never get null back.
            if (string.IsNullOrEmpty(text)) { return string.Empty; }
            return RE_ILLEGAL.Replace(text, string.Empty);
        }
        #endregion RemoveInvalidXMLChars

        private void UpdateAppointmentWithContact(Appointment[] appointments)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]+UpdateAppointmentWithContact|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), appointments.Count()));

            // Collects the distinct numeric patient ids across all appointments; unparsable or
            // zero ids are left out.
            int[] patientIds = appointments.SelectMany((Appointment app) => {
                Patient[] patients = new Patient[] { };
                if (app.Patients != null && app.Patients.Count > 0)
                {
                    patients = app.Patients.ToArray();
                }
                return patients;
            }).Select(p =>
            {
                int id = 0;
                int.TryParse(p.PatientAisId, out id);
                return id;
            }).Distinct().Where(pid => pid != 0).ToArray();

            // With no usable ids, or no returned records, the appointments stay untouched.
            if (patientIds.Length > 0)
            {
                var patients = _dataManagerServer.GetPatientsInfo(patientIds);
                if (patients != null && patients.Length > 0)
                {
                    foreach (var appointment in appointments)
                    {
                        if (appointment.Patients != null && appointment.Patients.Count > 0)
                        {
                            List<Patient> newPats = new List<Patient>();
                            // Each patient entry is replaced by the fetched record whose
                            // PatientAisId string equals its own; unmatched entries keep the
                            // original object, and the order is kept.
                            foreach (var pac in appointment.Patients)
                            {
                                var patient = patients.FirstOrDefault(p => p != null && p.PatientAisId == pac.PatientAisId);
                                newPats.Add(patient ?? pac);
                            }
                            // The list is replaced rather than edited, so the old Patients list
                            // object itself keeps the original entries.
                            appointment.Patients = newPats;
                        }
                    }
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]-UpdateAppointmentWithContact|{1}|{2}", ssIntf.DisplayName, string.Format("{0:o}|R{1}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId), ""));
        }
        #endregion
    }
}
