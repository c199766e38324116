/*
 * Wraps one AppointmentRequest for display and action. It supplies formatted text, the effective
 * decision and note, and a command that sends the operation to the server interface. It also
 * builds a tooltip by running an XML model document through XSLT into a FlowDocument. Form data is
 * taken from or added to the shared dictionary by uid and status. Decision, RequestedStatus and
 * GenerateAppointmentOperation use the user's Operation only when OperationDirty is set, and
 * otherwise fall back to the request's recommendation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Xsl;
using cz.valvivex.com.EBooking;

namespace EBooking.EServices
{
    public class AppointmentRequestOperationModel
    {
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AppointmentRequestOperationModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(AppointmentRequestOperationModel).ToString(), "1");
        
        private readonly AppointmentRequestFormData formData;
        private readonly AppointmentRequest request;
        private IAppointmentRequestOperation eservicesModel;

        public AppointmentRequestOperationModel(AppointmentRequest appointmentRequest, IDictionary<AppointmentRequestFormDataKey, AppointmentRequestFormData> appointmentRequestFormDataCatalog,IAppointmentRequestOperation eservicesModel)
        {
            AppointmentRequestFormData fd;
            // A missing pair gets new form data, which is also stored in the shared dictionary so
            // later models for the same pair reuse it.
            if (!appointmentRequestFormDataCatalog.TryGetValue(new AppointmentRequestFormDataKey(appointmentRequest.AppointmentUid, appointmentRequest.Appointmentstatus),
                                                               out fd))
            {
                fd = new AppointmentRequestFormData(appointmentRequest.AppointmentUid, appointmentRequest.Appointmentstatus);
                appointmentRequestFormDataCatalog.Add(fd.Key, fd);
            }
            formData = fd;

            if (appointmentRequest == null)
                throw new ArgumentNullException("appointmentRequest");
            if (formData == null)
                throw new ArgumentNullException("appointmentRequesformData");

            request = appointmentRequest;

            formData = fd;
            this.eservicesModel = eservicesModel;
        }

        public string AppointmentUid
        {
            get { return Request.AppointmentUid; }
        }

        /// <summary>
        /// Example: while not dirty, a recommended accept gives accept; after RequestedStatus is
        /// set to blank, it gives null.
        /// </summary>
        public Nullable<OperationType> Decision
        {
            get
            {
                return FormData.OperationDirty ? FormData.Operation : Request.RecommendedDecition;
            }
        }

        public string DetailHeader
        {
            get
            {
                // Day and month come without a year, hours are unpadded and minutes have two
                // digits, followed by the appointment type.
                return String.Format("{0} {1}:{2}-{3}:{4} - {5}", Request.Date.ToString("d.M"),
                                     Request.BeginTime.ToString(@"%h"),
                                     Request.BeginTime.ToString(@"mm"),
                                     Request.EndTime.ToString(@"%h"),
                                     Request.EndTime.ToString(@"mm"),
                                     Request.AppointmentType);
            }
        }

        public AppointmentRequestFormData FormData
        {
            get { return formData; }
        }

        public Guid Id
        {
            get { return FormData.Id; }
        }

        public string Interval
        {
            get { return string.Format("{0}-{1}", request.Time, request.Until); }
        }

        public bool IsOneChoiceButton
        {
            get
            {
                bool retVal = false;
                // The comparison is ordinal and case-sensitive against three fixed status strings.
                if("cancelled".Equals(Request.Appointmentstatus)||"adjusted_cancelled".Equals(Request.Appointmentstatus)||"withdrawn".Equals(Request.Appointmentstatus))
                    retVal = true;
                return retVal;
            }
        }

        public bool IsUnknownPatient
        {
            // A null, empty or whitespace PatientAisId marks the patient as unknown, which
            // disables the right-click action.
            get { return string.IsNullOrWhiteSpace(request.PatientAisId); }
        }

        public string Jmeno
        {
            get { return String.Format("{0} {1}",request.Firstname, request.Lastname); }
        }

        public string Note
        {
            // Only a null form note falls back to the recommended note, so an empty string entered
            // by the user is kept.
            get { return FormData.Note == null ? Request.RecommendedInstitutionNote : FormData.Note; }
            set { FormData.Note = value; }
        }

        public OperationType Operation
        {
            // Decision.Value throws InvalidOperationException when there is no decision.
            get { return Decision.Value; }
        }

        public AppointmentRequest Request
        {
            get { return request; }
        }


        public string RequestedStatus
        {
            get
            {
                string retval;
                // Yields the enum name in lower case, or an empty string when there is no
                // decision.
                var od = FormData.OperationDirty ? FormData.Operation : Request.RecommendedDecition;

                if (od.HasValue)
                    retval = od.ToString().ToLowerInvariant();
                else
                    retval = string.Empty;
                return retval;
            }
            set
            {
                // Marks the form dirty before parsing, so blank or unparsable input still
                // overrides the recommendation.
                FormData.OperationDirty = true;
                if (string.IsNullOrWhiteSpace(value))
                {
                    FormData.Operation = null;
                }
                else
                {
                    OperationType opt;
                    // The parse ignores case, so "Accept" sets accept. On failure Trace.Fail is
                    // called and Operation keeps its old value.
                    if (Enum.TryParse(value, true, out opt))
                        FormData.Operation = opt;
                    else
                        System.Diagnostics.Trace.Fail("Selhala konverze");
                }
            }
        }

        public ICommand SendToEservices
        {
            get
            {
                // A new command is created on each read. Running it builds the operation at that
                // moment and passes it to the server interface.
                return new CommandWrapper(
                    (p) => { 
                        this.eservicesModel.PerformAppointmentRequestOperation(GenerateAppointmentOperation());
                    });
            }
        }

        public FlowDocument TooltipFlowDocument
        {
            get
            {
                var xslt = new XslCompiledTransform();
                // An XSL file in the working directory takes precedence over the embedded
                // resource, and the stylesheet is loaded again on each read.
                var dataStream = System.IO.File.Exists("appointmentRequestTooltip.xsl") ? System.IO.File.OpenRead("appointmentRequestTooltip.xsl") : System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EBooking.appointmentRequestTooltip.xsl");
                using (var stream = dataStream)
                {
                    using (var xsltReader = new XmlTextReader(stream)) 
                    { 
                        xslt.Load(xsltReader);
                    }
                }

                var modelDocument = GenerateModelDocument();

                Trace.WriteLine("ModelDocument");
                Trace.WriteLine(modelDocument.OuterXml);

                var transformedXamlStream = new System.IO.MemoryStream();
                var transformedOutput = XmlWriter.Create(transformedXamlStream);
                xslt.Transform(modelDocument, transformedOutput);
                transformedOutput.Flush();
                transformedXamlStream.Flush();
                // The writer is flushed and the stream rewound so XamlReader parses the
                // transformed XAML from its start.
                transformedXamlStream.Seek(0, System.IO.SeekOrigin.Begin);
                return (FlowDocument)XamlReader.Load(transformedXamlStream);
            }
        }

        public void DoubleClickAppointmentRequest()
        {
            // Asks the server interface to focus this appointment.
            this.eservicesModel.FocusSelectedAppointment(this.Request);
        }

        public AppointmentRequestOperation GenerateAppointmentOperation(Nullable<OperationType> forcedOperationType = null)
        {
            // Precedence is the user's operation when dirty (even if null), then the forced type,
            // then the recommendation, then accept. A null result is possible only through a dirty
            // null choice, which throws.
            OperationType? os = formData.OperationDirty ? formData.Operation : (forcedOperationType.HasValue ? forcedOperationType.Value : Request.RecommendedDecition.GetValueOrDefault(OperationType.accept));
            if (os == null)
                throw new ArgumentNullException("Operation");
            // The note is written onto the shared request object itself, so the sent request
            // carries it.
            if (formData.Note != null)
                Request.InstitutionNote = formData.Note;
            else
                Request.InstitutionNote = Request.RecommendedInstitutionNote;

            return new AppointmentRequestOperation((OperationType)os, new[] { Request });
        }

        public void RightClickAppointmentRequest()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+RightClickAppointmentRequest|{1}", ssIntf.DisplayName,DateTime.Now.ToString("o")));
            // Only known patients proceed, and a request is queued only when a uid can be
            // extracted from PatientAisId; the uid is formatted in the invariant culture.
            if (!this.IsUnknownPatient)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|patient is known|request.PatientAisId|{1}|{2}", ssIntf.DisplayName,DateTime.Now.ToString("o"), request.PatientAisId));
                var pid = EBooking.DataToolbox.ExtractUIdFromComplexUId(request.PatientAisId);
                if (pid.HasValue)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|calling EnqueueG2OpenPatientDataRequest|{1}|{2}", ssIntf.DisplayName,DateTime.Now.ToString("o"),pid));
                    this.eservicesModel.EnqueueG2OpenPatientDataRequest(pid.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-RightClickAppointmentRequest|{1}", ssIntf.DisplayName,DateTime.Now.ToString("o")));
        }

        private XmlDocument GenerateModelDocument()
        {
            // Reads broker/dayofbirth as yyyyMMdd and rewrites it as dd.MM.yyyy, so 19800315
            // becomes 15.03.1980; a missing or unparsable value leaves the attribute value null.
            string patientDayOfBirthFlowCareFormat = null;
            var em = this.Request.Element.SelectSingleNode("broker/dayofbirth");
            if (em != null)
            {
                DateTime patientDayOfBirthFlowCare;
                if (DateTime.TryParseExact(em.InnerText, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out patientDayOfBirthFlowCare))
                {
                    patientDayOfBirthFlowCareFormat = patientDayOfBirthFlowCare.ToString("dd.MM.yyyy");
                }
            }

            // With XmlResolver set to null, no external resources are resolved while building the
            // model.
            var tooltipSnippet = new XmlDocument() { XmlResolver=null };
            var modelDocument =tooltipSnippet.AppendChild(tooltipSnippet.CreateElement("model"));
            // The request element is deep-copied under the model root, and the derived values are
            // added as attributes on the root.
            modelDocument.AppendChild(tooltipSnippet.ImportNode((Request.Element), true));
            tooltipSnippet.DocumentElement.SetAttribute("beginTime", this.Request.BeginTime.ToString(@"hh\:mm"));
            tooltipSnippet.DocumentElement.SetAttribute("endTime", this.Request.EndTime.ToString(@"hh\:mm"));
            tooltipSnippet.DocumentElement.SetAttribute("durationHoursMinutes", (this.Request.EndTime.Subtract(this.Request.BeginTime)).ToString(@"h\:mm"));
            // Example: 8:00 to 9:30 gives "1:30" for durationHoursMinutes and 90 for
            // durationMinutes, the latter formatted in the current culture.
            tooltipSnippet.DocumentElement.SetAttribute("durationMinutes", (this.Request.EndTime.Subtract(this.Request.BeginTime)).TotalMinutes.ToString());
            tooltipSnippet.DocumentElement.SetAttribute("date", this.Request.Date.ToString("d.M.yyyy"));
            tooltipSnippet.DocumentElement.SetAttribute("dayOfBirth", this.Request.DayofbirthText);
            tooltipSnippet.DocumentElement.SetAttribute("brokerDayOfBirth", patientDayOfBirthFlowCareFormat);
            // Written as "True" or "False" for the stylesheet to test.
            var isUnknownPatient = Convert.ToString(IsUnknownPatient, System.Globalization.CultureInfo.InvariantCulture);
            tooltipSnippet.DocumentElement.SetAttribute("isUnknownPatient", isUnknownPatient);
            return tooltipSnippet;
        }
    }
}
