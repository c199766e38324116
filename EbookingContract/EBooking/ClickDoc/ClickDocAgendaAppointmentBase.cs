/*
 * Converts a raw ClickDoc appointment element into a fixed data layout that the derived agenda
 * appointment class reads. It also exposes the appointment ids and row version shared by
 * appointment wrappers. The constructor always builds a new XmlDocument and maps each source child
 * onto its normalized name. It leaves the local AIS id slots empty, except local_appointment_id,
 * and stores the result in Element. The input element is only read, so later writes through
 * setters change the new document and not the caller's XML.
 */
using System;
using System.Xml;
using cz.valvivex.com.EBooking;

namespace EBooking.ClickDoc
{
    /* Entita pro zapouzdreni dat ze zdroje dat ClickDoc */

    public class ClickDocAgendaAppointmentBase : IAppointmentBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="el">AppointmentInfo</param>
        public ClickDocAgendaAppointmentBase(XmlElement el)
        {
            // Element holds the transformed copy, not el. A null el leaves Element null, and then
            // the AppointmentIdAis and RowVersion accessors of this class throw
            // NullReferenceException when used.
            Element = AgendaXmlElementTransform(el);
        }

        /// <summary>
        /// This is the AIS appointment id, copied from the source local_appointment_id during the
        /// transform. ToAppointment reuses it as the Appointment Id when it parses as a non-empty
        /// Guid.
        /// </summary>
        public string AppointmentIdAis
        {
            get
            {
                string value = null;
                XmlNode node1 = Element.SelectSingleNode("local_appointment_id");
                if (node1 != null)
                {
                    value = node1.InnerText;
                }
                return value;
            }
            set
            {
                // Null removes the node, and any other value overwrites its text or appends a new
                // node. Assigning null when no node exists changes nothing.
                XmlNode node1 = Element.SelectSingleNode("local_appointment_id");
                if (node1 != null)
                {
                    if (value == null)
                    {
                        node1.ParentNode.RemoveChild(node1);
                    }
                    else
                    {
                        node1.InnerText = value;
                    }
                }
                else if (value != null)
                {
                    Element.AppendChild(Element.OwnerDocument.CreateElement("local_appointment_id")).InnerText = value;
                }
            }
        }

        public string AppointmentIdClickDoc
        {
            get
            {
                string value2 = null;
                if (Element != null)
                {
                    // This is the ClickDoc-side id, which the transform copies from the source id
                    // child.
                    XmlNode node2 = Element.SelectSingleNode("remote_appointment_id");
                    if (node2 != null)
                    {
                        value2 = node2.InnerText;
                    }
                }
                return value2;
            }
        }

        /// <summary>
        /// After construction this is the root data element of its own document. Every accessor
        /// here and in the derived class queries it with paths relative to that root.
        /// </summary>
        public XmlElement Element { get; set; }

        public int RowVersion
        {
            get
            {
                int result = 0;
                XmlNode node1 = Element.SelectSingleNode("row_version");
                if (node1 != null)
                {
                    // TryParse sets result to 0 on failure, so a missing, empty or non-numeric
                    // row_version all read as 0.
                    int.TryParse(node1.InnerText, out result);
                }
                return result;
            }
        }

        /// <summary>
        /// Each expected child is looked up in the source by name, taking the first direct child
        /// match, and a correspondingly named child is appended to the new root in a fixed order.
        /// The target element is appended even when the source child is absent, so every normalized
        /// element exists after the transform, though some may carry no value.
        /// </summary>
        private XmlElement AgendaXmlElementTransform(XmlElement agendaXmlElm)
        {
            //<data>
            //  <type>[patient,general]</type>
            //  <remote_agenda_id>cal1</remote_agenda_id>
            //  <local_agenda_id></local_agenda_id>
            //  <remote_resource_id>cal1</remote_resource_id>
            //  <local_resource_id></local_resource_id>
            //  <remote_person_id>lola1</remote_person_id>
            //  <local_person_id></local_person_id>
            //  <remote_appointment_id>cal1_patient1</remote_appointment_id>
            //  <local_appointment_id></local_appointment_id>
            //  <remote_label_id>1</remote_label_id>
            //  <local_label_id></local_label_id>
            //  <date>2017-06-28</date>
            //  <start_time>2017-06-28 17:30</start_time>
            //  <end_time>2017-06-28 18:00</end_time>
            //  <first_name>XXX</first_name>
            //  <last_name>XXX</last_name>
            //  <birthday>1984-08-12</birthday>
            //  <note></note>
            //  <deleted>false</deleted>
            //  <last_modify_time>2017-06-26 10:53:07</last_modify_time>
            //  <label_background_color>#00ffff</label_background_color>
            //  <label_text_color>#000000</label_text_color>
            //  <row_version>123</row_version>
            //  <approval>approved</approval>
            //  <raw_origin_data>
            //      <gsm></gsm>
            //      <phone></phone>
            //      <email></email>
            //      <nationality_insurance_number></nationality_insurance_number>
            //      <reason_for_contact>Důvod kontaktu</reason_for_contact>
            //      <send_reminder_sms>1</send_reminder_sms>
            //      <!-- URCUJE, zda za nekolik hodin pred domluvenou schuzkou se bude vypouštět sms -->
            //      <first_visit>1</first_visit> 
            //      <!-- URCUJE, zda je schuzka první navštěvou pacienta u nablidkujícího in [0, 1]-->
            //  </raw_origin_data>
            //  <source_agenda_list>&lt;example&gt;&lt;/example&gt;</source_agenda_list>
            //</data>

            if (agendaXmlElm == null)
            {
                // A null source yields a null Element instead of an empty data root.
                return null;
            }

            // A fresh document makes the result independent of the source element's document.
            XmlDocument newXmldoc = new XmlDocument();
            newXmldoc.AppendChild(newXmldoc.CreateElement("data"));
            XmlElement newXmlEl = newXmldoc.DocumentElement;

            // type
            XmlNode node;
            AppointmentDataType dataType = AppointmentDataType.GeneralAppointment;
            node = agendaXmlElm.SelectSingleNode("appointment_create_type");
            if (node != null)
            {
                // Only the exact text patient selects PatientAppointment. Any other value, or a
                // missing child, gives GeneralAppointment.
                dataType = node.InnerText == "patient" ? AppointmentDataType.PatientAppointment : AppointmentDataType.GeneralAppointment;
            }
            else
            {
                dataType = AppointmentDataType.GeneralAppointment;
            }
            // The enum is stored as its integer text, which the AppDataType getter parses back
            // with Enum.TryParse.
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("type")).InnerText = ((int)dataType).ToString();

            // remote_agenda_id
            node = agendaXmlElm.SelectSingleNode("agenda_id");
            // Source names differ from normalized ones: agenda_id becomes remote_agenda_id,
            // patient_id becomes remote_person_id, id becomes remote_appointment_id, label_id
            // becomes remote_label_id, name becomes first_name, surname becomes last_name, and
            // updated_at becomes last_modify_time.
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("remote_agenda_id")).InnerText = (node == null) ? null : node.InnerText;

            // local_agenda_id
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("local_agenda_id")).InnerText = null;

            // remote_resource_id
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("remote_resource_id")).InnerText = null;

            // local_resource_id
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("local_resource_id")).InnerText = null;

            // remote_person_id
            node = agendaXmlElm.SelectSingleNode("patient_id");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("remote_person_id")).InnerText = (node == null) ? null : node.InnerText;

            // local_person_id
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("local_person_id")).InnerText = null;

            // remote_appointment_id
            node = agendaXmlElm.SelectSingleNode("id");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("remote_appointment_id")).InnerText = (node == null) ? null : node.InnerText;

            // local_appointment_id
            node = agendaXmlElm.SelectSingleNode("local_appointment_id");
            // Unlike the other local ids, local_appointment_id is carried over from the source, so
            // an appointment that already has an AIS id keeps it.
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("local_appointment_id")).InnerText = (node == null) ? null : node.InnerText;

            // remote_label_id
            node = agendaXmlElm.SelectSingleNode("label_id");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("remote_label_id")).InnerText = (node == null) ? null : node.InnerText;

            // local_label_id
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("local_label_id")).InnerText = null;

            // date
            node = agendaXmlElm.SelectSingleNode("start_time");
            // date is the text before the first space of start_time. For example, a date followed
            // by 17:30 gives just the date part, and text without a space is copied whole. The
            // start_time line below reuses the same node.
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("date")).InnerText = (node == null) ? null : node.InnerText.Split(' ')[0];

            // start_time
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("start_time")).InnerText = (node == null) ? null : node.InnerText;

            // end_time
            node = agendaXmlElm.SelectSingleNode("end_time");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("end_time")).InnerText = (node == null) ? null : node.InnerText;

            // first_name
            node = agendaXmlElm.SelectSingleNode("name");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("first_name")).InnerText = (node == null) ? null : node.InnerText;

            // last_name
            node = agendaXmlElm.SelectSingleNode("surname");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("last_name")).InnerText = (node == null) ? null : node.InnerText;

            // birthday
            node = agendaXmlElm.SelectSingleNode("birthday");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("birthday")).InnerText = (node == null) ? null : node.InnerText;

            // note
            node = agendaXmlElm.SelectSingleNode("note");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("note")).InnerText = (node == null) ? null : node.InnerText;

            // subject
            node = agendaXmlElm.SelectSingleNode("subject");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("subject")).InnerText = (node == null) ? null : node.InnerText;

            // deleted
            node = agendaXmlElm.SelectSingleNode("deleted_at");
            // deleted depends only on whether deleted_at has text. A timestamp gives true, and an
            // absent or empty node gives false, so the Deleted getter always receives one of these
            // two words.
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("deleted")).InnerText = (node == null || String.IsNullOrEmpty(node.InnerText)) ? "false" : "true";

            // last_modify_time
            node = agendaXmlElm.SelectSingleNode("updated_at");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("last_modify_time")).InnerText = (node == null) ? null : node.InnerText;

            // label_background_color
            node = agendaXmlElm.SelectSingleNode("label_background_color");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("label_background_color")).InnerText = (node == null) ? null : node.InnerText;

            // label_text_color
            node = agendaXmlElm.SelectSingleNode("label_text_color");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("label_text_color")).InnerText = (node == null) ? null : node.InnerText;

            // row_version
            node = agendaXmlElm.SelectSingleNode("row_version");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("row_version")).InnerText = (node == null) ? null : node.InnerText;

            // approval
            node = agendaXmlElm.SelectSingleNode("approval");
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("approval")).InnerText = (node == null) ? null : node.InnerText;

            // raw_origin_data/gsm
            node = agendaXmlElm.SelectSingleNode("gsm");
            // raw_origin_data is created on the first lookup and found by each later lookup, so
            // every contact and flag child ends up under one container.
            XmlNode rodNode = newXmlEl.SelectSingleNode("raw_origin_data");
            if (rodNode == null)
            {
                rodNode = newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("raw_origin_data"));
            }
            rodNode.AppendChild(newXmlEl.OwnerDocument.CreateElement("gsm")).InnerText = (node == null) ? null : node.InnerText;

            // raw_origin_data/phone
            node = agendaXmlElm.SelectSingleNode("phone");
            rodNode = newXmlEl.SelectSingleNode("raw_origin_data");
            if (rodNode == null)
            {
                rodNode = newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("raw_origin_data"));
            }
            rodNode.AppendChild(newXmlEl.OwnerDocument.CreateElement("phone")).InnerText = (node == null) ? null : node.InnerText;

            // raw_origin_data/email
            node = agendaXmlElm.SelectSingleNode("email");
            rodNode = newXmlEl.SelectSingleNode("raw_origin_data");
            if (rodNode == null)
            {
                rodNode = newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("raw_origin_data"));
            }
            rodNode.AppendChild(newXmlEl.OwnerDocument.CreateElement("email")).InnerText = (node == null) ? null : node.InnerText;

            // raw_origin_data/nationality_insurance_number
            node = agendaXmlElm.SelectSingleNode("nationality_insurance_number");
            rodNode = newXmlEl.SelectSingleNode("raw_origin_data");
            if (rodNode == null)
            {
                rodNode = newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("raw_origin_data"));
            }
            rodNode.AppendChild(newXmlEl.OwnerDocument.CreateElement("nationality_insurance_number")).InnerText = (node == null) ? null : node.InnerText;

            // raw_origin_data/reason_for_contact
            node = agendaXmlElm.SelectSingleNode("reason_for_contact");
            rodNode = newXmlEl.SelectSingleNode("raw_origin_data");
            if (rodNode == null)
            {
                rodNode = newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("raw_origin_data"));
            }
            rodNode.AppendChild(newXmlEl.OwnerDocument.CreateElement("reason_for_contact")).InnerText = (node == null) ? null : node.InnerText;

            // raw_origin_data/send_reminder_sms
            node = agendaXmlElm.SelectSingleNode("send_reminder_sms");
            rodNode = newXmlEl.SelectSingleNode("raw_origin_data");
            if (rodNode == null)
            {
                rodNode = newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("raw_origin_data"));
            }
            rodNode.AppendChild(newXmlEl.OwnerDocument.CreateElement("send_reminder_sms")).InnerText = (node == null) ? null : node.InnerText;

            // raw_origin_data/first_visit
            node = agendaXmlElm.SelectSingleNode("first_visit");
            rodNode = newXmlEl.SelectSingleNode("raw_origin_data");
            if (rodNode == null)
            {
                rodNode = newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("raw_origin_data"));
            }
            // first_visit and send_reminder_sms are copied as raw text. FirstVisit treats only 1
            // as true, and SendSMSReminder passes the text to XmlConvert.ToBoolean.
            rodNode.AppendChild(newXmlEl.OwnerDocument.CreateElement("first_visit")).InnerText = (node == null) ? null : node.InnerText;

            // source_agenda_list
            newXmlEl.AppendChild(newXmlEl.OwnerDocument.CreateElement("source_agenda_list")).InnerXml = agendaXmlElm.InnerXml;

            // The returned root also carries the complete source content, copied as serialized
            // inner XML into source_agenda_list.
            return newXmlEl;
        }
    }
}
