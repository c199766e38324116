#pragma warning disable 1591

namespace ebooking.web.services.aisDat1 {
    
    
    /// <summary>
    /// Carries the three identifiers and the note returned for a booked appointment, all as
    /// strings. DebuggerStepThrough makes the debugger step over these accessors. Because the
    /// elements are declared without IsNullable, a null property is left out of the XML rather than
    /// sent as an empty element.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class appointmentReceipt : wsObject {
        
        /// <summary>
        /// Backing fields are read and written only through the matching properties. The setters
        /// store whatever they receive, including null or empty strings.
        /// </summary>
        private string appointmentIdAisField;
        
        private string appointmentUidField;
        
        private string calendarIdField;
        
        private string institutionNoteField;
        
        /// <summary>
        /// Order values 0 to 3 fix the element sequence on the wire. XmlSerializer rejects a type
        /// where some serialized members carry Order and others do not. Any property added here
        /// therefore needs its own Order value, normally the next one, 4.
        /// </summary>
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
        
        /// <summary>
        /// calendarId is plain text, and nothing in this class links it to the esCalendar type
        /// declared further down.
        /// </summary>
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
        public string institutionNote {
            get {
                return this.institutionNoteField;
            }
            set {
                this.institutionNoteField = value;
            }
        }
    }
    
    /// <summary>
    /// Declares no members of its own, so an instance serializes with only what wsObject declares.
    /// The XmlType namespace still names it for the wire.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class bookableTime : wsObject {
    }
    
    /// <summary>
    /// A pair of free-text strings: no set of allowed type values is enforced here. A patient can
    /// hold any number of these pairs.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class contactDetail : wsObject {
        
        private string typeField;
        
        private string valueField;
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <summary>
        /// Inside this setter the bare word value is the setter's implicit parameter, not this
        /// property. The property itself could only be reached as this.value, so the assignment
        /// below stores the incoming string.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <summary>
    /// Reports a failure as a numeric code plus two strings, a message and details, written in the
    /// order code, details, message.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class errorObject : wsObject {
        
        /// <summary>
        /// Being an int, the code starts at 0 in a new errorObject until one is assigned.
        /// </summary>
        private int errorCodeField;
        
        private string errorDetailsField;
        
        private string errorMessageField;
        
        /// <summary>
        /// errorCode has no Specified companion, so it is always written. A reply that omits the
        /// element deserializes to 0, so a zero code cannot be told apart from a missing one.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public int errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string errorDetails {
            get {
                return this.errorDetailsField;
            }
            set {
                this.errorDetailsField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string errorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
            }
        }
    }
    
    /// <summary>
    /// Patient record holding names, birth date, gender, two identifiers and contact details,
    /// serialized in Order 0 to 7.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class patient : wsObject {
        
        /// <summary>
        /// The birth date is kept as a string, so no date format is parsed or checked when it is
        /// set or serialized.
        /// </summary>
        private string birthDateField;
        
        private contactDetail[] contactDetailsField;
        
        private string familyNameField;
        
        /// <summary>
        /// genderField and genderFieldSpecified work as a pair. XmlSerializer writes the gender
        /// element only when the flag is true, and it sets the flag to true when it reads that
        /// element.
        /// </summary>
        private gender genderField;
        
        private bool genderFieldSpecified;
        
        private string givenNameField;
        
        private string titleField;
        
        private string valvivexNumberField;
        
        private string valvivexUidField;
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string birthDate {
            get {
                return this.birthDateField;
            }
            set {
                this.birthDateField = value;
            }
        }
        
        /// <summary>
        /// With XmlElement on an array and no XmlArray attribute, each contactDetail is written as
        /// its own contactDetails element directly inside patient, with no wrapping element. A null
        /// array writes none. For example, two entries give two consecutive contactDetails elements
        /// between birthDate and familyName.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("contactDetails", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public contactDetail[] contactDetails {
            get {
                return this.contactDetailsField;
            }
            set {
                this.contactDetailsField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string familyName {
            get {
                return this.familyNameField;
            }
            set {
                this.familyNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public gender gender {
            get {
                return this.genderField;
            }
            set {
                this.genderField = value;
            }
        }
        
        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML. Code that assigns gender must also set
        /// this to true, or the value is dropped from the serialized patient without any error.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool genderSpecified {
            get {
                return this.genderFieldSpecified;
            }
            set {
                this.genderFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        public string givenName {
            get {
                return this.givenNameField;
            }
            set {
                this.givenNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public string title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <summary>
        /// The two trailing identifiers, Order 6 and 7, are strings like the other fields, so any
        /// number format is left to the service.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public string valvivexNumber {
            get {
                return this.valvivexNumberField;
            }
            set {
                this.valvivexNumberField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        public string valvivexUid {
            get {
                return this.valvivexUidField;
            }
            set {
                this.valvivexUidField = value;
            }
        }
    }
    
    /// <summary>
    /// Names a system and its version as two free-text strings, with name written first.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class systemSpecification : wsObject {
        
        private string nameField;
        
        private string versionField;
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    /// <summary>
    /// This class and every class below it declare no members. They exist as distinct types in the
    /// service namespace, so code can tell them apart by type even though each serializes only what
    /// wsObject provides.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class appointmentConfiguration : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class appointmentType : wsObject {
    }
    
    /// <summary>
    /// esCalendar carries no calendar identifier of its own. The calendarId string on
    /// appointmentReceipt is the only calendar reference with a value in this set of types.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class esCalendar : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class medicalContent : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class message : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class orderableDrug : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class organization : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class physician : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class physicianAppointmentTypeRelation : wsObject {
    }
    
    /// <summary>
    /// prescription and prescriptionReceipt are separate types but, unlike appointmentReceipt, have
    /// no fields of their own.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class prescription : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class prescriptionReceipt : wsObject {
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class timeLockSequence : wsObject {
    }
    
    /// <summary>
    /// timeSlot, the last type here, is likewise empty. Members added to any of these empty classes
    /// would need XmlElement attributes with their own Order sequence, to match the populated
    /// classes and satisfy XmlSerializer's all-or-none Order rule.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
    public class timeSlot : wsObject {
    }
    
}

#pragma warning restore 1591
