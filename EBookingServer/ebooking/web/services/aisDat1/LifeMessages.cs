#pragma warning disable 1591

namespace ebooking.web.services.aisDat1 {
    
    
    /// <summary>
    /// Request wrapper for acceptAppointments, holding a session string, a flattened list of
    /// appointmentReceipt items and a skipNotification flag, in that order. IsWrapped puts all
    /// three inside one element named acceptAppointments, and DebuggerStepThrough makes the
    /// debugger step over these members.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="acceptAppointments", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class acceptAppointments {
        
        /// <summary>
        /// Order 0 puts the session string first inside the wrapper. Form Unqualified writes the
        /// child element without the wrapper's namespace, and a null string is left out instead of
        /// being written as an empty element.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// The XmlElement name flattens the array, so each receipt becomes its own
        /// appointmentReceipts element directly under the wrapper with no container. A null array
        /// and an empty array both produce zero such elements, so the receiving side cannot tell
        /// them apart.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("appointmentReceipts", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointmentReceipt[] appointmentReceipts;
        
        /// <summary>
        /// Being a value type, the flag is always written; a caller that never sets it sends false.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        /// <summary>
        /// Leaves every field at its default (null, null, false); the serializer creates instances
        /// through this constructor when it reads a message back into an object.
        /// </summary>
        public acceptAppointments() {
        }
        
        /// <summary>
        /// Stores the array reference as given rather than a copy, so changes to the caller's array
        /// before serialization show up in the message.
        /// </summary>
        public acceptAppointments(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification) {
            this.sessionId = sessionId;
            this.appointmentReceipts = appointmentReceipts;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// Reply to acceptAppointments whose whole payload is the int result element; no receipt data
    /// comes back with it.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="acceptAppointmentsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class acceptAppointmentsResponse {
        
        /// <summary>
        /// The @ escape lets the keyword return serve as a field name, so the element on the wire
        /// is plain return. As an int it is always written, and if the element is missing when a
        /// reply is read, the field stays 0.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public acceptAppointmentsResponse() {
        }
        
        public acceptAppointmentsResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Has the same layout as acceptAppointments, with prescriptionReceipt items in place of
    /// appointment receipts: the session at Order 0, the flattened receipt list at Order 1 and the
    /// notification flag at Order 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="acceptPrescriptions", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class acceptPrescriptions {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Each item is written as a prescriptionReceipts element; the element takes the name given
        /// in the attribute, not the item type name prescriptionReceipt.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("prescriptionReceipts", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public prescriptionReceipt[] prescriptionReceipts;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        public acceptPrescriptions() {
        }
        
        /// <summary>
        /// The arguments follow Order 0, 1, 2, which is also the sequence the elements take inside
        /// the wrapper.
        /// </summary>
        public acceptPrescriptions(string sessionId, prescriptionReceipt[] prescriptionReceipts, bool skipNotification) {
            this.sessionId = sessionId;
            this.prescriptionReceipts = prescriptionReceipts;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// Result-only reply to acceptPrescriptions; the int return element is all it carries.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="acceptPrescriptionsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class acceptPrescriptionsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public acceptPrescriptionsResponse() {
        }
        
        public acceptPrescriptionsResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// After the session, this request carries two more strings: an organization uid and an
    /// activation code. A string left null is omitted, and the elements that remain still appear in
    /// Order 0, 1, 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="activateOrganization", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class activateOrganization {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Plain string element at Order 1; nothing here checks its format or length.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string valvivexUid;
        
        /// <summary>
        /// Order 2 places the code after the uid; both are sent exactly as the caller supplies
        /// them.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string activationCode;
        
        public activateOrganization() {
        }
        
        /// <summary>
        /// Assigns the three strings in the same order as their Order values.
        /// </summary>
        public activateOrganization(string sessionId, string valvivexUid, string activationCode) {
            this.sessionId = sessionId;
            this.valvivexUid = valvivexUid;
            this.activationCode = activationCode;
        }
    }
    
    /// <summary>
    /// Reply to activateOrganization carrying only the int return element.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="activateOrganizationResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class activateOrganizationResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public activateOrganizationResponse() {
        }
        
        public activateOrganizationResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Unlike the accept and reject requests, this one carries single objects instead of arrays:
    /// the receipt of the appointment being changed, then the replacement appointment, then the
    /// notification flag at Order 3.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="adjustAppointment", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class adjustAppointment {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// A single appointmentReceipt element, not a list; a null reference drops the element
        /// entirely.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointmentReceipt originalAppointmentReceipt;
        
        /// <summary>
        /// Uses the same appointment type that the appointment arrays elsewhere in this file hold;
        /// Order 2 puts it after the original receipt.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointment adjustedAppointment;
        
        /// <summary>
        /// Always written, because bool cannot be null; it defaults to false.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        public adjustAppointment() {
        }
        
        /// <summary>
        /// Argument order matches Order 0 to 3, so a call reads the same as the wire layout.
        /// </summary>
        public adjustAppointment(string sessionId, appointmentReceipt originalAppointmentReceipt, appointment adjustedAppointment, bool skipNotification) {
            this.sessionId = sessionId;
            this.originalAppointmentReceipt = originalAppointmentReceipt;
            this.adjustedAppointment = adjustedAppointment;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// The int return element is the only content of this reply.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="adjustAppointmentResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class adjustAppointmentResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public adjustAppointmentResponse() {
        }
        
        public adjustAppointmentResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Smallest request shape, with only the session string inside the closeSession wrapper.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="closeSession", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class closeSession {
        
        /// <summary>
        /// If this is left null, the wrapper is sent with no child elements at all.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public closeSession() {
        }
        
        public closeSession(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// Reply to closeSession with just the int return element.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="closeSessionResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class closeSessionResponse {
        
        /// <summary>
        /// When a reply arrives without a return element, the field keeps its default of 0.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public closeSessionResponse() {
        }
        
        public closeSessionResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Sends a batch of appointment objects as repeated appointments elements, followed by the
    /// notification flag. getPendingAppointmentsResponse and synchronizeCalendar use the same
    /// element name and item type.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="createAppointments", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class createAppointments {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Each array entry becomes one appointments element in array order; an array of three
        /// entries gives three sibling elements between sessionId and skipNotification.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("appointments", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointment[] appointments;
        
        /// <summary>
        /// Written after all appointment elements, because its Order of 2 is higher than the
        /// array's.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        /// <summary>
        /// Fields start as null, null and false until the serializer or the caller fills them.
        /// </summary>
        public createAppointments() {
        }
        
        public createAppointments(string sessionId, appointment[] appointments, bool skipNotification) {
            this.sessionId = sessionId;
            this.appointments = appointments;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// The time range travels as two plain strings, from and until, so this class enforces no date
    /// format, and whatever text the caller gives is sent as is. The timeLockSequence items follow
    /// at Order 3 as repeated timeLockSequences elements.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="createTimeLockSequences", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class createTimeLockSequences {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string from;
        
        /// <summary>
        /// A string like from; any ordering between the two values is left to the other side, since
        /// nothing here compares them.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string until;
        
        /// <summary>
        /// Comes last (Order 3), so every timeLockSequences element follows the until element.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute("timeLockSequences", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public timeLockSequence[] timeLockSequences;
        
        public createTimeLockSequences() {
        }
        
        /// <summary>
        /// Takes the two range strings before the array, matching the element order on the wire.
        /// </summary>
        public createTimeLockSequences(string sessionId, string from, string until, timeLockSequence[] timeLockSequences) {
            this.sessionId = sessionId;
            this.from = from;
            this.until = until;
            this.timeLockSequences = timeLockSequences;
        }
    }
    
    /// <summary>
    /// Reply to createTimeLockSequences with only the int return element.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="createTimeLockSequencesResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class createTimeLockSequencesResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public createTimeLockSequencesResponse() {
        }
        
        public createTimeLockSequencesResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Query request with six body members: the session, a patient id, a mime type string, a
    /// flattened list of classification strings and a from/until date pair, all sent as text.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="downloadMedicalData", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class downloadMedicalData {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string mimeType;
        
        /// <summary>
        /// A string array with a named XmlElement: each string becomes its own classifications
        /// element, so {"a","b"} gives two sibling elements with texts a and b. A null or empty
        /// array sends no classifications element at all.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute("classifications", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] classifications;
        
        /// <summary>
        /// Date given as a string, not a DateTime, so no conversion or format check happens here.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=4)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string fromDate;
        
        /// <summary>
        /// Order 5 makes this the last child element of the wrapper.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=5)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string untilDate;
        
        public downloadMedicalData() {
        }
        
        /// <summary>
        /// Assigns all six members; the classifications array is stored by reference.
        /// </summary>
        public downloadMedicalData(string sessionId, string patientId, string mimeType, string[] classifications, string fromDate, string untilDate) {
            this.sessionId = sessionId;
            this.patientId = patientId;
            this.mimeType = mimeType;
            this.classifications = classifications;
            this.fromDate = fromDate;
            this.untilDate = untilDate;
        }
    }
    
    /// <summary>
    /// Returns the int result first and then one medicalContent object at Order 1. If the content
    /// element is missing from the reply, the content field stays null.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="downloadMedicalDataResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class downloadMedicalDataResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// The same medicalContent type that uploadMedicalData sends, so one object shape covers
        /// both directions.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public medicalContent content;
        
        public downloadMedicalDataResponse() {
        }
        
        /// <summary>
        /// Sets both members; there is no check that the content goes with a particular result
        /// value.
        /// </summary>
        public downloadMedicalDataResponse(int @return, medicalContent content) {
            this.@return = @return;
            this.content = content;
        }
    }
    
    /// <summary>
    /// Request carrying only the session string inside the getClientVersion wrapper.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getClientVersion", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getClientVersion {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public getClientVersion() {
        }
        
        public getClientVersion(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// The reply puts the result code at Order 0 and the version text at Order 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getClientVersionResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getClientVersionResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// A free-form string; nothing in this class parses or compares it.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientVersion;
        
        public getClientVersionResponse() {
        }
        
        public getClientVersionResponse(int @return, string clientVersion) {
            this.@return = @return;
            this.clientVersion = clientVersion;
        }
    }
    
    /// <summary>
    /// Session-only request for the getEsAdminUrl operation.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getEsAdminUrl", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getEsAdminUrl {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public getEsAdminUrl() {
        }
        
        public getEsAdminUrl(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code followed by a url string.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getEsAdminUrlResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getEsAdminUrlResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Held as string rather than Uri, so it is not checked to be a well-formed address when a
        /// reply is read.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string url;
        
        public getEsAdminUrlResponse() {
        }
        
        public getEsAdminUrlResponse(int @return, string url) {
            this.@return = @return;
            this.url = url;
        }
    }
    
    /// <summary>
    /// Session-only request; no error code or filter is passed with it.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getLastError", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getLastError {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public getLastError() {
        }
        
        public getLastError(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code followed by one errorObject.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getLastErrorResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getLastErrorResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// The field has the same name as its type, errorObject, which C# allows; the element is
        /// named errorObject, and it stays null when the reply lacks it.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public errorObject errorObject;
        
        public getLastErrorResponse() {
        }
        
        /// <summary>
        /// Takes the result code and the error object in wire order.
        /// </summary>
        public getLastErrorResponse(int @return, errorObject errorObject) {
            this.@return = @return;
            this.errorObject = errorObject;
        }
    }
    
    /// <summary>
    /// Message query holding the session, a date range as two strings and a flag for including read
    /// messages.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getMessages", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getMessages {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string fromDate;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string untilDate;
        
        /// <summary>
        /// Always sent; leaving it unset sends false.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool includeReadMessages;
        
        public getMessages() {
        }
        
        /// <summary>
        /// Parameters follow Order 0 to 3.
        /// </summary>
        public getMessages(string sessionId, string fromDate, string untilDate, bool includeReadMessages) {
            this.sessionId = sessionId;
            this.fromDate = fromDate;
            this.untilDate = untilDate;
            this.includeReadMessages = includeReadMessages;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and a flattened list of message items.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getMessagesResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getMessagesResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Each message arrives as its own messages element; when a reply has none, the array the
        /// serializer leaves here may be null rather than empty, so a reader should handle null.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("messages", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public message[] messages;
        
        public getMessagesResponse() {
        }
        
        public getMessagesResponse(int @return, message[] messages) {
            this.@return = @return;
            this.messages = messages;
        }
    }
    
    /// <summary>
    /// Request that names one patient by id string after the session.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getOrderableDrugs", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getOrderableDrugs {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Order 1 string element, omitted if null.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        public getOrderableDrugs() {
        }
        
        public getOrderableDrugs(string sessionId, string patientId) {
            this.sessionId = sessionId;
            this.patientId = patientId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and a flattened list of orderableDrug items.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getOrderableDrugsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getOrderableDrugsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Uses the same element name and item type as the list that synchronizeOrderableDrugs
        /// sends.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("orderableDrugs", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public orderableDrug[] orderableDrugs;
        
        public getOrderableDrugsResponse() {
        }
        
        public getOrderableDrugsResponse(int @return, orderableDrug[] orderableDrugs) {
            this.@return = @return;
            this.orderableDrugs = orderableDrugs;
        }
    }
    
    /// <summary>
    /// Status query holding three strings: the session, an organization id and a product name.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getOrganizationProductStatus", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getOrganizationProductStatus {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string organizationId;
        
        /// <summary>
        /// A plain string, with no fixed set of allowed values in this class.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string product;
        
        public getOrganizationProductStatus() {
        }
        
        public getOrganizationProductStatus(string sessionId, string organizationId, string product) {
            this.sessionId = sessionId;
            this.organizationId = organizationId;
            this.product = product;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and one productStatus object.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getOrganizationProductStatusResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getOrganizationProductStatusResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Same productStatus type as patientProductStatus in getPatientProductStatusResponse; only
        /// the element name differs, and that name is what tells the two replies apart on the wire.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public productStatus organizationProductStatus;
        
        public getOrganizationProductStatusResponse() {
        }
        
        public getOrganizationProductStatusResponse(int @return, productStatus organizationProductStatus) {
            this.@return = @return;
            this.organizationProductStatus = organizationProductStatus;
        }
    }
    
    /// <summary>
    /// Request naming one patient by id after the session.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPatientInfo", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPatientInfo {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        public getPatientInfo() {
        }
        
        public getPatientInfo(string sessionId, string patientId) {
            this.sessionId = sessionId;
            this.patientId = patientId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and a single patient object.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPatientInfoResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPatientInfoResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// The field and its type are both called patient; the element stays null when the reply
        /// omits it.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public patient patient;
        
        public getPatientInfoResponse() {
        }
        
        public getPatientInfoResponse(int @return, patient patient) {
            this.@return = @return;
            this.patient = patient;
        }
    }
    
    /// <summary>
    /// Has the same layout as getOrganizationProductStatus, with a patient id at Order 1 in place
    /// of an organization id.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPatientProductStatus", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPatientProductStatus {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        /// <summary>
        /// The product string comes last, at Order 2.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string product;
        
        public getPatientProductStatus() {
        }
        
        public getPatientProductStatus(string sessionId, string patientId, string product) {
            this.sessionId = sessionId;
            this.patientId = patientId;
            this.product = product;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and one productStatus object named patientProductStatus.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPatientProductStatusResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPatientProductStatusResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public productStatus patientProductStatus;
        
        public getPatientProductStatusResponse() {
        }
        
        /// <summary>
        /// Stores both values in wire order.
        /// </summary>
        public getPatientProductStatusResponse(int @return, productStatus patientProductStatus) {
            this.@return = @return;
            this.patientProductStatus = patientProductStatus;
        }
    }
    
    /// <summary>
    /// Count request scoped by a calendarId string after the session.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingAppointmentCount", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingAppointmentCount {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// A string id, not a number; a null value drops the element.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string calendarId;
        
        public getPendingAppointmentCount() {
        }
        
        public getPendingAppointmentCount(string sessionId, string calendarId) {
            this.sessionId = sessionId;
            this.calendarId = calendarId;
        }
    }
    
    /// <summary>
    /// Both members are ints, so both elements are always written; an absent count element reads
    /// back as 0, the same as a real count of zero.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingAppointmentCountResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingAppointmentCountResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// The count sits at Order 1, after the result code.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int appointmentCount;
        
        public getPendingAppointmentCountResponse() {
        }
        
        public getPendingAppointmentCountResponse(int @return, int appointmentCount) {
            this.@return = @return;
            this.appointmentCount = appointmentCount;
        }
    }
    
    /// <summary>
    /// Has the same body as getPendingAppointmentCount, but the reply lists the appointments
    /// themselves instead of counting them.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingAppointments", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingAppointments {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string calendarId;
        
        public getPendingAppointments() {
        }
        
        public getPendingAppointments(string sessionId, string calendarId) {
            this.sessionId = sessionId;
            this.calendarId = calendarId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and a flattened appointments list.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingAppointmentsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingAppointmentsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Same element name and appointment type as the list createAppointments sends.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("appointments", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointment[] appointments;
        
        public getPendingAppointmentsResponse() {
        }
        
        public getPendingAppointmentsResponse(int @return, appointment[] appointments) {
            this.@return = @return;
            this.appointments = appointments;
        }
    }
    
    /// <summary>
    /// Unlike the appointment count request, this one carries no calendar id, only the session.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingPrescriptionCount", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingPrescriptionCount {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public getPendingPrescriptionCount() {
        }
        
        public getPendingPrescriptionCount(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and an int prescriptionCount, both always written.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingPrescriptionCountResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingPrescriptionCountResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Int at Order 1; a missing element gives 0.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int prescriptionCount;
        
        public getPendingPrescriptionCountResponse() {
        }
        
        public getPendingPrescriptionCountResponse(int @return, int prescriptionCount) {
            this.@return = @return;
            this.prescriptionCount = prescriptionCount;
        }
    }
    
    /// <summary>
    /// Session-only request whose reply lists the pending prescriptions.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingPrescriptions", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingPrescriptions {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public getPendingPrescriptions() {
        }
        
        public getPendingPrescriptions(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and a flattened list of prescription items.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPendingPrescriptionsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getPendingPrescriptionsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Each item becomes a prescriptions element; the item type is prescription, not the
        /// prescriptionReceipt used by the accept and reject requests.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("prescriptions", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public prescription[] prescriptions;
        
        public getPendingPrescriptionsResponse() {
        }
        
        public getPendingPrescriptionsResponse(int @return, prescription[] prescriptions) {
            this.@return = @return;
            this.prescriptions = prescriptions;
        }
    }
    
    /// <summary>
    /// Session-only request for the getServerVersion operation.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getServerVersion", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getServerVersion {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public getServerVersion() {
        }
        
        public getServerVersion(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and a serverVersion string.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getServerVersionResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getServerVersionResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Text only; nothing here parses it or compares it with clientVersion.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string serverVersion;
        
        public getServerVersionResponse() {
        }
        
        public getServerVersionResponse(int @return, string serverVersion) {
            this.@return = @return;
            this.serverVersion = serverVersion;
        }
    }
    
    /// <summary>
    /// Session-only request for a count of unread messages.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getUnreadMessageCount", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getUnreadMessageCount {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public getUnreadMessageCount() {
        }
        
        public getUnreadMessageCount(string sessionId) {
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and an int messageCount.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getUnreadMessageCountResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class getUnreadMessageCountResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Always written; a reply missing it reads back as 0.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int messageCount;
        
        public getUnreadMessageCountResponse() {
        }
        
        public getUnreadMessageCountResponse(int @return, int messageCount) {
            this.@return = @return;
            this.messageCount = messageCount;
        }
    }
    
    /// <summary>
    /// Request naming one patient by id, whose reply gives a bool.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="isPatientIdentified", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class isPatientIdentified {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        public isPatientIdentified() {
        }
        
        public isPatientIdentified(string sessionId, string patientId) {
            this.sessionId = sessionId;
            this.patientId = patientId;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and the identified flag.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="isPatientIdentifiedResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class isPatientIdentifiedResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Being a bool, it reads false both when the reply says false and when the element is
        /// missing, so the result code is the only way to tell those cases apart.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool identified;
        
        public isPatientIdentifiedResponse() {
        }
        
        public isPatientIdentifiedResponse(int @return, bool identified) {
            this.@return = @return;
            this.identified = identified;
        }
    }
    
    /// <summary>
    /// Login request carrying the session, an organization id and a key string.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="loginOrganization", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class loginOrganization {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string organizationId;
        
        /// <summary>
        /// Sent as a plain string element at Order 2, like the other string members.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string key;
        
        public loginOrganization() {
        }
        
        public loginOrganization(string sessionId, string organizationId, string key) {
            this.sessionId = sessionId;
            this.organizationId = organizationId;
            this.key = key;
        }
    }
    
    /// <summary>
    /// Reply to loginOrganization with only the int return element.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="loginOrganizationResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class loginOrganizationResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public loginOrganizationResponse() {
        }
        
        public loginOrganizationResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Request that names one message by id and carries a bool state for it.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="markMessageAsRead", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class markMessageAsRead {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string messageId;
        
        /// <summary>
        /// The value is sent exactly as given, true or false; a caller that never sets it sends
        /// false.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool isRead;
        
        public markMessageAsRead() {
        }
        
        public markMessageAsRead(string sessionId, string messageId, bool isRead) {
            this.sessionId = sessionId;
            this.messageId = messageId;
            this.isRead = isRead;
        }
    }
    
    /// <summary>
    /// Result-only reply to markMessageAsRead.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="markMessageAsReadResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class markMessageAsReadResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public markMessageAsReadResponse() {
        }
        
        public markMessageAsReadResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// The only request in this file without a sessionId member; its single body element is a
    /// systemSpecification object named system.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="openSession", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class openSession {
        
        /// <summary>
        /// Order 0 and Form Unqualified, like every first member here; a null reference sends an
        /// empty openSession wrapper.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public systemSpecification system;
        
        public openSession() {
        }
        
        public openSession(systemSpecification system) {
            this.system = system;
        }
    }
    
    /// <summary>
    /// The only response in this file that carries a sessionId, placed at Order 1 after the result
    /// code; every other request has an element of the same name at Order 0.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="openSessionResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class openSessionResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Stays null if the reply omits the element, for example alongside a nonzero result code.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        public openSessionResponse() {
        }
        
        /// <summary>
        /// Takes the result code and the session string in wire order.
        /// </summary>
        public openSessionResponse(int @return, string sessionId) {
            this.@return = @return;
            this.sessionId = sessionId;
        }
    }
    
    /// <summary>
    /// Registration request carrying the session, a product string and one organization object.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="registerOrganization", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class registerOrganization {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string product;
        
        /// <summary>
        /// Same organization type that updateOrganization sends, here at Order 2 after the product.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public organization organization;
        
        public registerOrganization() {
        }
        
        public registerOrganization(string sessionId, string product, organization organization) {
            this.sessionId = sessionId;
            this.product = product;
            this.organization = organization;
        }
    }
    
    /// <summary>
    /// The reply carries the result code followed by three strings: a uid, a number and a key.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="registerOrganizationResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class registerOrganizationResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string valvivexUid;
        
        /// <summary>
        /// The number is also a string, so any leading zeros it has are kept.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string valvivexNumber;
        
        /// <summary>
        /// Order 3 makes the key the last element of the reply.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string key;
        
        public registerOrganizationResponse() {
        }
        
        /// <summary>
        /// Sets all four members in wire order.
        /// </summary>
        public registerOrganizationResponse(int @return, string valvivexUid, string valvivexNumber, string key) {
            this.@return = @return;
            this.valvivexUid = valvivexUid;
            this.valvivexNumber = valvivexNumber;
            this.key = key;
        }
    }
    
    /// <summary>
    /// Registration request carrying the session, a product string, one patient object and a
    /// forceRegistration flag.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="registerPatient", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class registerPatient {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string product;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public patient patient;
        
        /// <summary>
        /// A bool, so it is always written; unset means false.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool forceRegistration;
        
        public registerPatient() {
        }
        
        /// <summary>
        /// Argument order matches Order 0 to 3.
        /// </summary>
        public registerPatient(string sessionId, string product, patient patient, bool forceRegistration) {
            this.sessionId = sessionId;
            this.product = product;
            this.patient = patient;
            this.forceRegistration = forceRegistration;
        }
    }
    
    /// <summary>
    /// The reply carries the result code followed by three strings: a uid, a number and an access
    /// code.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="registerPatientResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class registerPatientResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string valvivexUid;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string valvivexNumber;
        
        /// <summary>
        /// Last element of the reply; it stays null when absent.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessCode;
        
        public registerPatientResponse() {
        }
        
        public registerPatientResponse(int @return, string valvivexUid, string valvivexNumber, string accessCode) {
            this.@return = @return;
            this.valvivexUid = valvivexUid;
            this.valvivexNumber = valvivexNumber;
            this.accessCode = accessCode;
        }
    }
    
    /// <summary>
    /// Same element sequence as acceptAppointments; only the wrapper name rejectAppointments tells
    /// the two requests apart.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="rejectAppointments", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class rejectAppointments {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Flattened list, so each receipt is its own appointmentReceipts element, and null and
        /// empty send the same thing.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("appointmentReceipts", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointmentReceipt[] appointmentReceipts;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        public rejectAppointments() {
        }
        
        /// <summary>
        /// Stores the receipt array by reference, like the accept constructor.
        /// </summary>
        public rejectAppointments(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification) {
            this.sessionId = sessionId;
            this.appointmentReceipts = appointmentReceipts;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// Result-only reply to rejectAppointments.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="rejectAppointmentsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class rejectAppointmentsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public rejectAppointmentsResponse() {
        }
        
        public rejectAppointmentsResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Same element sequence as acceptPrescriptions, with only the wrapper name rejectPrescriptions
    /// differing.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="rejectPrescriptions", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class rejectPrescriptions {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Each prescriptionReceipt is written as a separate prescriptionReceipts element.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("prescriptionReceipts", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public prescriptionReceipt[] prescriptionReceipts;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        public rejectPrescriptions() {
        }
        
        public rejectPrescriptions(string sessionId, prescriptionReceipt[] prescriptionReceipts, bool skipNotification) {
            this.sessionId = sessionId;
            this.prescriptionReceipts = prescriptionReceipts;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// Result-only reply to rejectPrescriptions.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="rejectPrescriptionsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class rejectPrescriptionsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public rejectPrescriptionsResponse() {
        }
        
        public rejectPrescriptionsResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Message request with six body members: the session, a recipient id, a subject, a body, a
    /// thread id and the notification flag.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="sendMessage", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class sendMessage {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string recipientId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string subject;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string body;
        
        /// <summary>
        /// A null thread id is simply omitted, so the request then carries five elements instead of
        /// six.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=4)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string threadId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=5)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        public sendMessage() {
        }
        
        /// <summary>
        /// Parameters follow Order 0 to 5.
        /// </summary>
        public sendMessage(string sessionId, string recipientId, string subject, string body, string threadId, bool skipNotification) {
            this.sessionId = sessionId;
            this.recipientId = recipientId;
            this.subject = subject;
            this.body = body;
            this.threadId = threadId;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and the id of the sent message as a string.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="sendMessageResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class sendMessageResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Stays null if the reply has no messageId element.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string messageId;
        
        public sendMessageResponse() {
        }
        
        public sendMessageResponse(int @return, string messageId) {
            this.@return = @return;
            this.messageId = messageId;
        }
    }
    
    /// <summary>
    /// Language request carrying the session and separate language and country strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="setLanguage", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class setLanguage {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string language;
        
        /// <summary>
        /// A plain string at Order 2; this class does not combine it with language.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string country;
        
        public setLanguage() {
        }
        
        public setLanguage(string sessionId, string language, string country) {
            this.sessionId = sessionId;
            this.language = language;
            this.country = country;
        }
    }
    
    /// <summary>
    /// Result-only reply to setLanguage.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="setLanguageResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class setLanguageResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public setLanguageResponse() {
        }
        
        public setLanguageResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Request that names one patient and carries an identified flag, the same element name that
    /// isPatientIdentifiedResponse returns.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="setPatientIdentified", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class setPatientIdentified {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        /// <summary>
        /// Always written; an unset field sends false.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool identified;
        
        public setPatientIdentified() {
        }
        
        public setPatientIdentified(string sessionId, string patientId, bool identified) {
            this.sessionId = sessionId;
            this.patientId = patientId;
            this.identified = identified;
        }
    }
    
    /// <summary>
    /// Result-only reply to setPatientIdentified.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="setPatientIdentifiedResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class setPatientIdentifiedResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public setPatientIdentifiedResponse() {
        }
        
        public setPatientIdentifiedResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Largest request in this file: after the session come five flattened lists and one settings
    /// object, at Order 1 to 6. The lists sit next to each other, so on the wire only their element
    /// names tell them apart, and renaming one element name changes which list its items land in.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="synchronizeAppointmentsConfiguration", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class synchronizeAppointmentsConfiguration {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Each physician item becomes a physicians element at Order 1.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("physicians", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public physician[] physicians;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute("appointmentTypes", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointmentType[] appointmentTypes;
        
        /// <summary>
        /// The item type is esCalendar, but the element name is calendars.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute("calendars", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public esCalendar[] calendars;
        
        /// <summary>
        /// Relation items, written after all calendars elements because of their Order of 4.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=4)]
        [global::System.Xml.Serialization.XmlElementAttribute("physicianAppointmentTypeRelations", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public physicianAppointmentTypeRelation[] physicianAppointmentTypeRelations;
        
        /// <summary>
        /// The second relation list, at Order 5.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=5)]
        [global::System.Xml.Serialization.XmlElementAttribute("calendarAppointmentTypeRelations", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public calendarAppointmentTypeRelation[] calendarAppointmentTypeRelations;
        
        /// <summary>
        /// A single appointmentConfiguration object written under the element name adminSettings,
        /// after every list.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=6)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointmentConfiguration adminSettings;
        
        public synchronizeAppointmentsConfiguration() {
        }
        
        /// <summary>
        /// Seven parameters in Order 0 to 6; each array is stored by reference.
        /// </summary>
        public synchronizeAppointmentsConfiguration(string sessionId, physician[] physicians, appointmentType[] appointmentTypes, esCalendar[] calendars, physicianAppointmentTypeRelation[] physicianAppointmentTypeRelations, calendarAppointmentTypeRelation[] calendarAppointmentTypeRelations, appointmentConfiguration adminSettings) {
            this.sessionId = sessionId;
            this.physicians = physicians;
            this.appointmentTypes = appointmentTypes;
            this.calendars = calendars;
            this.physicianAppointmentTypeRelations = physicianAppointmentTypeRelations;
            this.calendarAppointmentTypeRelations = calendarAppointmentTypeRelations;
            this.adminSettings = adminSettings;
        }
    }
    
    /// <summary>
    /// Result-only reply to synchronizeAppointmentsConfiguration.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="synchronizeAppointmentsConfigurationResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class synchronizeAppointmentsConfigurationResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public synchronizeAppointmentsConfigurationResponse() {
        }
        
        public synchronizeAppointmentsConfigurationResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Calendar request carrying the session, a calendar id, a from/until range as strings and the
    /// appointments list.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="synchronizeCalendar", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class synchronizeCalendar {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string calendarId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string from;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string until;
        
        /// <summary>
        /// Repeated appointments elements at Order 4; an empty list sends no appointment elements
        /// at all.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=4)]
        [global::System.Xml.Serialization.XmlElementAttribute("appointments", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointment[] appointments;
        
        public synchronizeCalendar() {
        }
        
        /// <summary>
        /// Takes the arguments in wire order, ending with the array.
        /// </summary>
        public synchronizeCalendar(string sessionId, string calendarId, string from, string until, appointment[] appointments) {
            this.sessionId = sessionId;
            this.calendarId = calendarId;
            this.from = from;
            this.until = until;
            this.appointments = appointments;
        }
    }
    
    /// <summary>
    /// The reply carries the result code and a second list of appointment objects.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="synchronizeCalendarResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class synchronizeCalendarResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Uses the same appointment type as the request but the element name orphanedAppointments,
        /// so its items are never read into the appointments field of any request.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("orphanedAppointments", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public appointment[] orphanedAppointments;
        
        public synchronizeCalendarResponse() {
        }
        
        public synchronizeCalendarResponse(int @return, appointment[] orphanedAppointments) {
            this.@return = @return;
            this.orphanedAppointments = orphanedAppointments;
        }
    }
    
    /// <summary>
    /// Request carrying the session, a patient id and a flattened orderableDrug list.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="synchronizeOrderableDrugs", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class synchronizeOrderableDrugs {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        /// <summary>
        /// Same element name and type as the list in getOrderableDrugsResponse.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute("orderableDrugs", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public orderableDrug[] orderableDrugs;
        
        public synchronizeOrderableDrugs() {
        }
        
        public synchronizeOrderableDrugs(string sessionId, string patientId, orderableDrug[] orderableDrugs) {
            this.sessionId = sessionId;
            this.patientId = patientId;
            this.orderableDrugs = orderableDrugs;
        }
    }
    
    /// <summary>
    /// Result-only reply to synchronizeOrderableDrugs.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="synchronizeOrderableDrugsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class synchronizeOrderableDrugsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public synchronizeOrderableDrugsResponse() {
        }
        
        public synchronizeOrderableDrugsResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Request carrying the session and then username and password strings, at Order 1 and 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="testGrantAccessRights", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class testGrantAccessRights {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string username;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        public testGrantAccessRights() {
        }
        
        /// <summary>
        /// Assigns the three strings in wire order.
        /// </summary>
        public testGrantAccessRights(string sessionId, string username, string password) {
            this.sessionId = sessionId;
            this.username = username;
            this.password = password;
        }
    }
    
    /// <summary>
    /// Result-only reply to testGrantAccessRights.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="testGrantAccessRightsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class testGrantAccessRightsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public testGrantAccessRightsResponse() {
        }
        
        public testGrantAccessRightsResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Request carrying the session and one organization object; unlike registerOrganization, it
    /// has no product string.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="updateOrganization", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class updateOrganization {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        /// <summary>
        /// Order 1 organization element; a null reference leaves only the session in the wrapper.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public organization organization;
        
        public updateOrganization() {
        }
        
        public updateOrganization(string sessionId, organization organization) {
            this.sessionId = sessionId;
            this.organization = organization;
        }
    }
    
    /// <summary>
    /// Result-only reply to updateOrganization.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="updateOrganizationResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class updateOrganizationResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public updateOrganizationResponse() {
        }
        
        public updateOrganizationResponse(int @return) {
            this.@return = @return;
        }
    }
    
    /// <summary>
    /// Upload request with five body members: the session, a product string, a patient id, one
    /// medicalContent object and the notification flag.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadMedicalData", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class uploadMedicalData {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sessionId;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string product;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=2)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string patientId;
        
        /// <summary>
        /// Same medicalContent type that downloadMedicalDataResponse returns, sent here at Order 3.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=3)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public medicalContent content;
        
        /// <summary>
        /// Last element, and always present because it is a bool.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=4)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool skipNotification;
        
        public uploadMedicalData() {
        }
        
        /// <summary>
        /// Parameters follow Order 0 to 4.
        /// </summary>
        public uploadMedicalData(string sessionId, string product, string patientId, medicalContent content, bool skipNotification) {
            this.sessionId = sessionId;
            this.product = product;
            this.patientId = patientId;
            this.content = content;
            this.skipNotification = skipNotification;
        }
    }
    
    /// <summary>
    /// Result-only reply to uploadMedicalData, and the last contract before the warning is
    /// restored.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadMedicalDataResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class uploadMedicalDataResponse {
        
        /// <summary>
        /// An int result element, written even when it is 0.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        public uploadMedicalDataResponse() {
        }
        
        public uploadMedicalDataResponse(int @return) {
            this.@return = @return;
        }
    }
}

#pragma warning restore 1591
