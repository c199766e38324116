/*
 * Converts email and SMS templates to and from small XML documents rooted at a template element,
 * and picks animation durations from a config's animation mode. The email reader needs every node
 * and a valid id. The SMS reader returns null when the document or root is missing. Each writer
 * produces the shape its matching reader expects. SMSTemplate also splits its content into text
 * runs and typed placeholders, using start and end marker characters.
 */
using System;
using System.Collections.Generic;
using EbookingContract;


namespace EBooking
{
    public class ConfigHelper
    {
        /// <summary>
        /// Guid.Parse throws if the id attribute is missing or malformed, and a missing body or
        /// subject node throws on InnerText. Both XPaths start at the document, so the root element
        /// must be named template.
        /// </summary>
        public static EmailTemplate GetEmailTemplateFormXml(System.Xml.XmlDocument x)
        {
            return new EmailTemplate
            {
                Id = Guid.Parse(x.DocumentElement.GetAttribute("id")),
                Name = x.DocumentElement.GetAttribute("name"),
                Body = x.SelectSingleNode("template/body").InnerText,
                Subject = x.SelectSingleNode("template/subject").InnerText                
            };
        }
        public static SMSTemplate GetSmsTemplateFromXml(System.Xml.XmlDocument xmlDoc)
        {
            SMSTemplate smst = null;
            if (xmlDoc != null)
            {
                // Unlike the email reader, a wrong or missing root yields null here instead of an
                // exception.
                System.Xml.XmlElement testTemplateRootElement = xmlDoc.SelectSingleNode("template") as System.Xml.XmlElement;

                if (testTemplateRootElement != null)
                {
                    smst = new SMSTemplate();
                    Guid parsedGuid;
                    // A missing or unparsable id leaves Id at its default, Guid.Empty, rather than
                    // failing the load.
                    if (Guid.TryParse(testTemplateRootElement.GetAttribute("id"), out parsedGuid)) smst.Id = parsedGuid;
                    smst.Name = testTemplateRootElement.GetAttribute("name");
                    // The whole text of the root is the message, matching how
                    // GetXmlFromSmsTemplate stores Content directly in the root.
                    smst.Content = testTemplateRootElement.InnerText;
                }
            }
            return smst;
        }
        public static System.Xml.XmlDocument GetXmlFromEmailTemplate(EmailTemplate template)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            var root = (System.Xml.XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("template"));
            // Name.ToString() throws when Name is null, so callers must set it before saving.
            root.SetAttribute("id", template.Id.ToString()); root.SetAttribute("name", template.Name.ToString());
            // Subject is written before body. The reader finds both by path, so their order does
            // not matter for a round trip.
            var subject = root.AppendChild(xmlDoc.CreateElement("subject"));
            var body = root.AppendChild(xmlDoc.CreateElement("body"));
            subject.InnerText = template.Subject; body.InnerText = template.Body;
            return xmlDoc;
        }
        public static System.Xml.XmlDocument GetXmlFromSmsTemplate(SMSTemplate template)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            var root = (System.Xml.XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("template"));
            root.SetAttribute("id", template.Id.ToString()); root.SetAttribute("name", template.Name.ToString());
            root.InnerText = template.Content;
            return xmlDoc;
        }
        public const int animationTime0 = 0;
        private const int animationTime1 = 100;
        private const int animationTime2 = 300;
        private const int animationAppointmentTime1 = 300;
        private const int animationAppointmentTime2 = 800;
        private const int animationFadeTime1 = 250;
        private const int animationFadeTime2 = 100;
        private const int animationDropTime1 = 350;
        private const int animationDropTime2 = 700;
        private const int animationScrollTime1 = 400;
        private const int animationScrollTime2 = 600;

        /// <summary>
        /// Modes 0, 1 and 2 map to 0, 350 and 700 ms. Any other mode, or a null config, gives 0. A
        /// null mode is first set to 1, so it gives 350.
        /// </summary>
        public int getAnimationDropTime(IConfig config)
        {
            int time = 0;
            if (config != null)
            {
                initDefaultAnimationTime(config);
                if (config.AnimationMode == 0)
                {
                    time = 0;
                }
                else if (config.AnimationMode == 1)
                {
                    time = animationDropTime1;
                }
                else if (config.AnimationMode == 2)
                {
                    time = animationDropTime2;
                }
            }
            return time;
        }
        /// <summary>
        /// Mode 1 gives 250 ms and mode 2 gives 100 ms, so the second mode is shorter here, unlike
        /// the drop, scroll and general times.
        /// </summary>
        public int getAnimationFadeTime(IConfig config)
        {
            int time = 0;
            if (config != null)
            {
                initDefaultAnimationTime(config);
                if (config.AnimationMode == 0)
                {
                    time = 0;
                }
                else if (config.AnimationMode == 1)
                {
                    time = animationFadeTime1;
                }
                else if (config.AnimationMode == 2)
                {
                    time = animationFadeTime2;
                }
            }
            return time;
        }
        /// <summary>
        /// Mode 1 gives 400 ms and mode 2 gives 600 ms. Other values give 0.
        /// </summary>
        public int getAnimationScrollTime(IConfig config)
        {
            int time = 0;
            if (config != null)
            {
                initDefaultAnimationTime(config);
                if (config.AnimationMode == 0)
                {
                    time = 0;
                }
                else if (config.AnimationMode == 1)
                {
                    time = animationScrollTime1;
                }
                else if (config.AnimationMode == 2)
                {
                    time = animationScrollTime2;
                }
            }
            return time;
        }
        /// <summary>
        /// Mode 1 gives 100 ms and mode 2 gives 300 ms. Other values give 0.
        /// </summary>
        public int getAnimationTime(IConfig config)
        {
            int time = 0;
            if (config != null)
            {
                initDefaultAnimationTime(config);
                if (config.AnimationMode == 0)
                {
                    time = 0;
                }
                else if (config.AnimationMode == 1)
                {
                    time = animationTime1;
                }
                else if (config.AnimationMode == 2)
                {
                    time = animationTime2;
                }
            }
            return time;
        }

        /// <summary>
        /// Writes mode 1 into the caller's config when none is set, so the default persists on that
        /// object after any getter call.
        /// </summary>
        static void initDefaultAnimationTime(IConfig config)
        {
            if (config != null)
            {
                if (!config.AnimationMode.HasValue)
                {
                    config.AnimationMode = 1;
                }
            }
        }
    }
    public class EmailTemplate
    {
        public string Body { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Subject { get; set; }

        public override string ToString() { return Name; }
    }
    public class MessageTemplateElement
    {
        /// <summary>
        /// Type of this piece of the message. Text pieces carry their literal in value, and
        /// placeholder pieces leave value null.
        /// </summary>
        public messageTemplateItemType type;
        public string value;
    }
    public class SMSTemplate
    {
        string content;
        System.Guid id;
        string name;
        public string Content
        {
            get { return content; }
            set { content = value; }
        }
        public System.Guid Id
        {
            get { return id; }
            set { id = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Rebuilt on every read by scanning content once, so content must not be null. Characters
        /// between a start and an end marker form a placeholder name. For example, "Hi " + start +
        /// "pacient" + end + "!" yields Text "Hi ", PatientName, and Text "!".
        /// </summary>
        public List<MessageTemplateElement> templateElemets
        {
            get
            {
                List<MessageTemplateElement> smsTempElem = new List<MessageTemplateElement>();

                bool _isInPlachodler = false;
                string stringForPlaceholder = "";
                string stringForText = "";

                foreach (char testChar in content.ToCharArray())
                {
                    if (testChar == '\u2402')//start of placeholder
                    {
                        // Every start marker flushes the pending text, even when it is empty.
                        // Content that begins with a placeholder therefore starts with an empty
                        // Text element.
                        smsTempElem.Add(new MessageTemplateElement { value = stringForText, type = messageTemplateItemType.Text });
                        stringForText = "";
                        _isInPlachodler = true;                        
                    }                    
                    else if (testChar == '\u2403')//end of placeholder
                    {
                        _isInPlachodler = false;
                        messageTemplateItemType itemType = messageTemplateItemType.Unknown;
                        // Upper-casing makes the name match regardless of case, so "pacient" and
                        // "PACIENT" both give PatientName. Names outside the six listed become
                        // Unknown.
                        stringForPlaceholder = stringForPlaceholder.ToUpper();
                        if (stringForPlaceholder == "PACIENT")        itemType = messageTemplateItemType.PatientName;
                        if (stringForPlaceholder == "ČAS")        itemType = messageTemplateItemType.Time;
                        if (stringForPlaceholder == "LÉKAŘ")      itemType = messageTemplateItemType.PhysicianName;
                        if (stringForPlaceholder == "DATUM")      itemType = messageTemplateItemType.Date;
                        if (stringForPlaceholder == "ČINNOST")  itemType = messageTemplateItemType.Activity;
                        if (stringForPlaceholder == "LÉKAŘ_TEL") itemType = messageTemplateItemType.PhysicianPhone;
                        smsTempElem.Add(new MessageTemplateElement { value = null, type = itemType });
                        // Resetting here keeps one placeholder's name from leaking into the next.
                        stringForPlaceholder = "";
                    }
                    else if (_isInPlachodler)
                    {
                        stringForPlaceholder += testChar;
                    }
                    else
                    {
                        stringForText += testChar;
                    }
                }

                // Trailing text after the last placeholder is added only if non-empty. Placeholder
                // characters with no closing marker are not emitted at all.
                if (stringForText != "") smsTempElem.Add(new MessageTemplateElement { value = stringForText, type = messageTemplateItemType.Text });

                return smsTempElem;
            }
        }

    }
}
