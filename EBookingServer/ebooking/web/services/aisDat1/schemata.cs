#pragma warning disable 1591

namespace ebooking.web.services.aisDat1 {
    
    
    /// <summary>
    /// Address sent as an XML type in the service namespace; its child elements are unqualified, so
    /// city and its siblings carry no namespace of their own. Orders 0 to 7 fix the sequence city,
    /// country, district, houseNumber, poBox, postalCode, region, street. XmlSerializer requires an
    /// Order on every serialized element of the class once any element has one, so a new property
    /// needs the next free number. A null string is left out of the output rather than written as
    /// an empty element.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class address : wsObject {
        
        /// <summary>
        /// Backing fields hold exactly what the setters store: nothing is trimmed, checked or
        /// defaulted, so empty and null strings pass straight through.
        /// </summary>
        private string cityField;
        
        private string countryField;
        
        private string districtField;
        
        private string houseNumberField;
        
        private string poBoxField;
        
        private string postalCodeField;
        
        private string regionField;
        
        private string streetField;
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string city {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string district {
            get {
                return this.districtField;
            }
            set {
                this.districtField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public string houseNumber {
            get {
                return this.houseNumberField;
            }
            set {
                this.houseNumberField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        public string poBox {
            get {
                return this.poBoxField;
            }
            set {
                this.poBoxField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public string postalCode {
            get {
                return this.postalCodeField;
            }
            set {
                this.postalCodeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public string region {
            get {
                return this.regionField;
            }
            set {
                this.regionField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        public string street {
            get {
                return this.streetField;
            }
            set {
                this.streetField = value;
            }
        }
    }
    
    /// <summary>
    /// Appointment record with fifteen ordered elements, from appointmentIdAis at 0 to until at 14;
    /// statusSpecified has no order number because it is never written.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class appointment : wsObject {
        
        private string appointmentIdAisField;
        
        private string appointmentUidField;
        
        private string calendarIdField;
        
        /// <summary>
        /// date, from, until and patientTime are kept as raw strings, so no date or time format is
        /// checked here; the text a caller stores is sent as it is, and received text is kept
        /// without parsing.
        /// </summary>
        private string dateField;
        
        private string fromField;
        
        private string institutionNoteField;
        
        private string noteField;
        
        /// <summary>
        /// Nested patient object, written as a child element; when it is null the element is
        /// omitted.
        /// </summary>
        private patient patientField;
        
        private string patientTimeField;
        
        private string physicianExIdField;
        
        private string physicianField;
        
        private appointmentStatus statusField;
        
        private bool statusFieldSpecified;
        
        private string typeExIdField;
        
        private string typeField;
        
        private string untilField;

        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string appointmentIdAis {
            get {
                return this.appointmentIdAisField;
            }
            set {
                this.appointmentIdAisField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string appointmentUid {
            get {
                return this.appointmentUidField;
            }
            set {
                this.appointmentUidField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string calendarId {
            get {
                return this.calendarIdField;
            }
            set {
                this.calendarIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public string date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        public string from {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public string institutionNote {
            get {
                return this.institutionNoteField;
            }
            set {
                this.institutionNoteField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public string note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        public patient patient {
            get {
                return this.patientField;
            }
            set {
                this.patientField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=8)]
        public string patientTime {
            get {
                return this.patientTimeField;
            }
            set {
                this.patientTimeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=9)]
        public string physician {
            get {
                return this.physicianField;
            }
            set {
                this.physicianField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=10)]
        public string physicianExId {
            get {
                return this.physicianExIdField;
            }
            set {
                this.physicianExIdField = value;
            }
        }
        
        /// <summary>
        /// XmlSerializer writes status only while statusSpecified is true, and on reading it sets
        /// statusSpecified to true when a status element is present. Setting status without also
        /// setting statusSpecified to true sends no status element at all.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=11)]
        public appointmentStatus status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <summary>
        /// XmlIgnore keeps this flag out of the XML; the serializer pairs it with status through
        /// the Specified suffix of its name, so renaming either property breaks the pairing.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool statusSpecified {
            get {
                return this.statusFieldSpecified;
            }
            set {
                this.statusFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=12)]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=13)]
        public string typeExId {
            get {
                return this.typeExIdField;
            }
            set {
                this.typeExIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=14)]
        public string until {
            get {
                return this.untilField;
            }
            set {
                this.untilField = value;
            }
        }
    }
    
    /// <summary>
    /// Ties a calendar to an appointment type through their ExId strings, together with the
    /// bookableTime entries for that pair, in the order appointmentTypeExId, bookableTimes,
    /// calendarExId.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class calendarAppointmentTypeRelation : wsObject {
        
        private string appointmentTypeExIdField;
        
        private bookableTime[] bookableTimesField;
        
        private string calendarExIdField;
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string appointmentTypeExId {
            get {
                return this.appointmentTypeExIdField;
            }
            set {
                this.appointmentTypeExIdField = value;
            }
        }
        
        /// <summary>
        /// Each array item becomes its own bookableTimes element directly inside the relation, with
        /// no wrapper element around the list. IsNullable makes a null item appear as an empty
        /// element marked xsi:nil instead of being dropped, while a null array writes no
        /// bookableTimes element at all.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("bookableTimes", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=1)]
        public bookableTime[] bookableTimes {
            get {
                return this.bookableTimesField;
            }
            set {
                this.bookableTimesField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string calendarExId {
            get {
                return this.calendarExIdField;
            }
            set {
                this.calendarExIdField = value;
            }
        }
    }
    
    /// <summary>
    /// WCF message contract for the reply body. IsWrapped puts both members inside one
    /// createAppointmentsResponse element in the service namespace, with return first and
    /// appointmentReceipts second as set by their MessageBodyMember Order. Unlike the classes above
    /// it uses public fields and has no base class.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="createAppointmentsResponse", WrapperNamespace="http://www.valvivex.com/assist", 
        IsWrapped=true)]
    public class createAppointmentsResponse {
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @return;
        
        /// <summary>
        /// Receipts appear as repeated appointmentReceipts elements with no enclosing list element.
        /// A null array and an empty array both write no element, so a reader cannot tell the two
        /// apart from the XML alone.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.valvivex.com/assist", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute("appointmentReceipts", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ebooking.web.services.aisDat1.appointmentReceipt[] appointmentReceipts;
        
        /// <summary>
        /// Leaves return at 0 and appointmentReceipts null, so the object can be created empty and
        /// then filled field by field.
        /// </summary>
        public createAppointmentsResponse() {
        }
        
        /// <summary>
        /// Sets both fields directly. The array reference is stored as passed, so later changes the
        /// caller makes to that array also show up in this response.
        /// </summary>
        public createAppointmentsResponse(int @return, ebooking.web.services.aisDat1.appointmentReceipt[] appointmentReceipts) {
            this.@return = @return;
            this.appointmentReceipts = appointmentReceipts;
        }
    }
}

#pragma warning restore 1591
