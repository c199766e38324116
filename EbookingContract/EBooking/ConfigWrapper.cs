/*
 * Keeps per-user, per-computer and shared settings in one XML tree and exposes them as typed,
 * mostly nullable properties for the configuration interfaces it implements. Each constructor
 * gives the instance its own root element: either a fresh <config> or a deep clone of the element
 * passed in. Most properties then read or edit that tree in place, and Element exposes the live
 * tree while OriginalConfig keeps the input as it was passed. Simple values go through
 * getValue/setValue, which keep attributes under user[@id]/<sub> or
 * user[@id]/machine[@name]/<sub>. Shared messaging values go through
 * getValueFromGlobalElement/setValueToGlobalNode under global/<service>, and read-only overrides
 * come from server/serverAppSettings. Missing nodes are created on demand by find-or-create
 * helpers, so some reads as well as writes add elements to the tree.
 */
using cz.valvivex.com.EBooking;
using EBooking.eMessage;
using EbookingContract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace EBooking
{
    /// <summary>
    /// Implements several configuration interfaces over the single XML tree held in element, plus
    /// an optional UConfWrapper that supplies eMessage and G2 licence strings. No file or database
    /// access happens in this class; the tree is only read and edited in memory, and callers get
    /// the result through Element.
    /// </summary>
    public class ConfigWrapper : IEMessageManagerConfig,
        IEmessageConfig, IG2LicenceConfig, IAppointmentConfig, IConfig, IMainWindowStateConfig, IHelpSupportInfo, IEmailConfig
    {
        /// <summary>
        /// Trace switch named after the lowercased class name ("configwrapper") with default value
        /// "0", so tracing stays off unless the switch is enabled in the diagnostics configuration.
        /// When it is on, the constructors, getValue, setValue and AppConfigContent write "+" and
        /// "-" entry and exit lines tagged with DisplayName and a round-trip ("o") timestamp.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ConfigWrapper).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ConfigWrapper), "0");

        /// <summary>
        /// Root &lt;config&gt; element that every tree-based getter and setter reads and mutates.
        /// New nodes are always created through element.OwnerDocument, because XmlNode.AppendChild
        /// only accepts nodes from the same document. In the cloning constructor this is the
        /// caller's document, even though the clone itself has no parent there.
        /// </summary>
        XmlElement element;
        /// <summary>
        /// Value of the id attribute that selects this user's &lt;user&gt; element. It is placed
        /// inside double-quoted XPath literals, so it must not contain a double quote character.
        /// </summary>
        public readonly string AisUserId;
        /// <summary>
        /// Value of the name attribute that selects the &lt;machine&gt; element below the user
        /// element. Window position, monitor geometry, client build and print headers are kept
        /// there.
        /// </summary>
        public readonly string ComputerName;

        /// <summary>
        /// Creates an empty configuration: a new document whose only node is the &lt;config&gt;
        /// root. Until setters add content, most getters return null or empty arrays, and
        /// OriginalConfig and the eMessage and licence properties stay null.
        /// </summary>
        public ConfigWrapper(string aisUserId, string computerName)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ConfigWrapper.ConfigWrapper|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisUserId, computerName));
            // With XmlResolver set to null, the document resolves no external entities or DTDs.
            var doc = new XmlDocument { XmlResolver = null };
            // AppendChild returns the node it appended, so element becomes the document element
            // itself.
            element = doc.AppendChild(doc.CreateElement("config")) as XmlElement;
            AisUserId = aisUserId;
            ComputerName = computerName;
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ConfigWrapper.ConfigWrapper|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisUserId, computerName));
        }


        /// <summary>
        /// Source of the EMessage* and G2Licence* strings. It is set only when the second
        /// constructor receives uConfXml; while it is null, every one of those properties returns
        /// null.
        /// </summary>
        UConfWrapper uConfWrapper;
        /// <summary>
        /// Wraps an existing configuration. The tree is deep-cloned, so setters change only this
        /// instance's copy and configElement stays as passed, reachable through OriginalConfig.
        /// configElement must not be null, because it is cloned without a check; uConfXml is
        /// optional.
        /// </summary>
        public ConfigWrapper(XmlElement configElement, string aisUserId, string computerName, XmlElement uConfXml = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ConfigWrapper.ConfigWrapper|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisUserId, computerName, configElement));

            // The null check keeps the dump from dereferencing a missing element. The OuterXml
            // string is built even when the switch is off, because arguments are evaluated before
            // WriteLineIf tests its condition.
            if (configElement != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|configElement|{1}", ssIntf.DisplayName, configElement.OuterXml));
            }

            // Holds the caller's element itself, not a copy. Later changes the caller makes to it
            // are therefore visible through OriginalConfig, while changes made through this
            // instance are not.
            originalConfig = configElement;
            // The deep clone (attributes and whole subtree) becomes the working tree. It belongs
            // to configElement's document but has no parent, so edits never appear in the caller's
            // tree.
            element = (XmlElement)configElement.CloneNode(true);
            AisUserId = aisUserId;
            ComputerName = computerName;
            // A UConfWrapper is built only for a supplied element; its contents are read by that
            // class, not here.
            if (uConfXml != null)
            {
                uConfWrapper = new UConfWrapper(uConfXml);
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ConfigWrapper.ConfigWrapper|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisUserId, computerName));
        }

        #region IEMessageManagerConfig Members



        public Guid[] ActiveCalendars
        {
            get
            {
                // The queue only collects ids in document order, and ToArray keeps that order. A
                // missing list yields an empty array, never null.
                Queue<Guid> q = new Queue<Guid>();
                var path = String.Format("user[@id=\"{0}\"]/activeCalendars/calendar/@id", AisUserId);
                foreach (XmlAttribute item in element.SelectNodes(path))
                {
                    // new Guid throws FormatException on a malformed id, and that aborts the whole
                    // read.
                    q.Enqueue(new Guid(item.Value));
                }
                return q.ToArray();
            }
            // Rebuilds the whole list from value. Duplicates are stored as given, and an empty
            // sequence leaves an empty <activeCalendars/> element rather than removing it.
            set
            {
                var calendarsElement = element.OwnerDocument.CreateElement("activeCalendars");
                foreach (var calendarId in value)
                {
                    var node = element.OwnerDocument.CreateElement("calendar");
                    node.SetAttribute("id", calendarId.ToString());
                    calendarsElement.AppendChild(node);
                }
                // getUserElement creates the user element if it is missing, so the first save for
                // a new user also adds its <user> node.
                var machineElement = getUserElement(element, AisUserId);
                var selectedCallendarsElement = machineElement.SelectSingleNode("activeCalendars") as XmlElement;
                // ReplaceChild keeps the list at its old position among the user's children; only
                // a first-time list is appended at the end. Only the first existing
                // activeCalendars element is replaced.
                if (selectedCallendarsElement != null)
                {
                    machineElement.ReplaceChild(calendarsElement, selectedCallendarsElement);
                }
                else
                {
                    machineElement.AppendChild(calendarsElement);
                }
            }
        }

        /// <summary>
        /// Uses the same per-user storage scheme as ActiveCalendars but under
        /// activeDisabledCalendars. The two lists are kept independently, and nothing prevents one
        /// id from appearing in both.
        /// </summary>
        public Guid[] ActiveDisabledCalendars
        {
            get
            {
                Queue<Guid> q = new Queue<Guid>();
                var path = String.Format("user[@id=\"{0}\"]/activeDisabledCalendars/calendar/@id", AisUserId);
                foreach (XmlAttribute item in element.SelectNodes(path))
                {
                    q.Enqueue(new Guid(item.Value));
                }
                return q.ToArray();
            }
            set
            {
                var calendarsElement = element.OwnerDocument.CreateElement("activeDisabledCalendars");
                foreach (var calendarId in value)
                {
                    var node = element.OwnerDocument.CreateElement("calendar");
                    node.SetAttribute("id", calendarId.ToString());
                    calendarsElement.AppendChild(node);
                }
                var machineElement = getUserElement(element, AisUserId);
                var selectedCallendarsElement = machineElement.SelectSingleNode("activeDisabledCalendars") as XmlElement;
                if (selectedCallendarsElement != null)
                {
                    machineElement.ReplaceChild(calendarsElement, selectedCallendarsElement);
                }
                else
                {
                    machineElement.AppendChild(calendarsElement);
                }
            }
        }

        public bool? ActivePatientAppSummaryExpanded
        {
            get
            {
                return getValue<bool>("/infoPanel/@activePatientAppSummaryExpanded", null, true);
            }
            set
            {
                setValue<bool>("infoPanel", "activePatientAppSummaryExpanded", value, null, true);
            }
        }

        /// <summary>
        /// Same infoPanel storage as the neighbouring flags, each in its own attribute, so sections
        /// expand and collapse independently.
        /// </summary>
        public bool? ActivePatientContactsExpanded
        {
            get
            {
                return getValue<bool>("/infoPanel/@activePatientContactsExpanded", null, true);
            }
            set
            {
                setValue<bool>("infoPanel", "activePatientContactsExpanded", value, null, true);
            }
        }

        public bool? ActivePatientInfoExpanded
        {
            get
            {
                return getValue<bool>("/infoPanel/@activePatientInfoExpanded", null, true);
            }
            set
            {
                setValue<bool>("infoPanel", "activePatientInfoExpanded", value, null, true);
            }
        }

        public bool? ActivePatientToDoTasksExpanded
        {
            get
            {
                return getValue<bool>("/infoPanel/@activePatientToDoTasksExpanded", null, true);
            }
            set
            {
                setValue<bool>("infoPanel", "activePatientToDoTasksExpanded", value, null, true);
            }
        }

        /// <summary>
        /// Every email template, each returned as a standalone XmlDocument whose document element
        /// is an imported copy of one global/emailMessageService/template. Callers can edit these
        /// copies without touching this configuration; the result is an empty array when there are
        /// none.
        /// </summary>
        public XmlDocument[] AllEmailTemplates
        {
            get
            {
                Queue<XmlDocument> q = new Queue<XmlDocument>();
                var nodes = element.SelectNodes("global/emailMessageService/template");
                foreach (XmlNode node in nodes)
                {
                    XmlDocument t = new XmlDocument();
                    // ImportNode with deep set to true copies the template and its subtree into t.
                    // Importing is needed because a node from another document cannot be appended
                    // directly.
                    t.AppendChild(t.ImportNode(node, true));
                    q.Enqueue(t);
                }
                return q.ToArray();
            }
            // A null value leaves the stored templates untouched. Otherwise the stored list is
            // replaced by the document elements of value, in the given order.
            set
            {
                if (value != null)
                {
                    XmlElement gElement = getGlobalChildElement(Element, "emailMessageService");
                    // Setting IsEmpty to true removes every child of emailMessageService, not only
                    // template elements, while attributes such as defaultTemplateId and
                    // createICSFile remain.
                    gElement.IsEmpty = true;
                    foreach (XmlDocument item in value)
                    {
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(item.DocumentElement, true));
                    }
                }
            }
        }

        /// <summary>
        /// SMS templates for a date change, exposed the same way as AllEmailTemplates: detached
        /// XmlDocument copies in document order, and an empty array when none exist.
        /// </summary>
        public XmlDocument[] AllSmsForChDateTemplates
        {
            get
            {
                Queue<XmlDocument> q = new Queue<XmlDocument>();
                var nodes = element.SelectNodes("global/shortMessageServiceForChDate/template");
                foreach (XmlNode node in nodes)
                {
                    XmlDocument t = new XmlDocument();
                    t.AppendChild(t.ImportNode(node, true));
                    q.Enqueue(t);
                }
                return q.ToArray();
            }
            set
            {
                if (value != null)
                {
                    XmlElement gElement = getGlobalChildElement(Element, "shortMessageServiceForChDate");
                    // Unlike the email setter, only direct template children are removed here.
                    // Other content under the same element, such as the selectedActivities list,
                    // survives the replacement.
                    foreach (var node in gElement.SelectNodes("template"))
                    {
                        if (node is XmlElement)
                            gElement.RemoveChild((XmlElement)node);
                    }
                    // The new templates are appended after any remaining non-template children, so
                    // their position inside the element can differ from before.
                    foreach (XmlDocument item in value)
                    {
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(item.DocumentElement, true));
                    }
                }
            }
        }

        /// <summary>
        /// Storno SMS templates, handled like the date-change set but under
        /// global/shortMessageServiceForStorno.
        /// </summary>
        public XmlDocument[] AllSmsForStornoTemplates
        {
            get
            {
                Queue<XmlDocument> q = new Queue<XmlDocument>();
                var nodes = element.SelectNodes("global/shortMessageServiceForStorno/template");
                foreach (XmlNode node in nodes)
                {
                    XmlDocument t = new XmlDocument();
                    t.AppendChild(t.ImportNode(node, true));
                    q.Enqueue(t);
                }
                return q.ToArray();
            }
            set
            {
                if (value != null)
                {
                    XmlElement gElement = getGlobalChildElement(Element, "shortMessageServiceForStorno");
                    foreach (var node in gElement.SelectNodes("template"))
                    {
                        if (node is XmlElement)
                            gElement.RemoveChild((XmlElement)node);
                    }
                    foreach (XmlDocument item in value)
                    {
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(item.DocumentElement, true));
                    }
                }
            }
        }

        /// <summary>
        /// Templates for the general SMS service under global/shortMessageService. They sit beside
        /// the selectedActivities list and the reminder settings that use the same element.
        /// </summary>
        public XmlDocument[] AllSmsTemplates
        {
            get
            {
                Queue<XmlDocument> q = new Queue<XmlDocument>();
                var nodes = element.SelectNodes("global/shortMessageService/template");
                foreach (XmlNode node in nodes)
                {
                    XmlDocument t = new XmlDocument();
                    t.AppendChild(t.ImportNode(node, true));
                    q.Enqueue(t);
                }
                return q.ToArray();
            }
            set
            {
                if (value != null)
                {
                    XmlElement gElement = getGlobalChildElement(Element, "shortMessageService");
                    foreach (var node in gElement.SelectNodes("template"))
                    {
                        if (node is XmlElement)
                            gElement.RemoveChild((XmlElement)node);
                    }
                    foreach (XmlDocument item in value)
                    {
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(item.DocumentElement, true));
                    }
                }
            }
        }

        /// <summary>
        /// The integer is written with the invariant culture (2 → "2"). A stored non-integer makes
        /// Convert.ChangeType throw FormatException on read. The element name "enviroment" is
        /// spelled as stored, and the other enviroment settings share it.
        /// </summary>
        public int? AnimationMode
        {
            get
            {
                return getValue<int>("/enviroment/@animationMode", null, true);
            }
            set
            {
                setValue("enviroment", "animationMode", value, null, true);
            }
        }

        /// <summary>
        /// Appointment form flag kept at user level under appointmentForm, with a fallback to the
        /// machine level on read.
        /// </summary>
        public bool? AppBubbleForm
        {
            get
            {
                return getValue<bool>("/appointmentForm/@appBubbleForm", null, true);
            }
            set
            {
                setValue("appointmentForm", "appBubbleForm", value, null, true);
            }
        }

        /// <summary>
        /// obsah vsech appSettings elementu oddelenou dvojteckami a bilymi znaky
        /// </summary>
        public string AppConfigContent
        {
            // Builds a multi-line text. The first line names the process bitness; then each child
            // of the first server/serverAppSettings adds "name: value", using its first attribute.
            // Example: a 64-bit process with children <workinghours value="2"/> and
            // <calendarRefreshPeriodSeconds value="30"/> gives "Platform: x64\nworkinghours:
            // 2\ncalendarRefreshPeriodSeconds: 30".
            get
            {
                // kvuli widows xp doplneno "Platform: "
                var result = String.Format("Platform: {0}", Environment.Is64BitProcess ? "x64" : "x86");
                // Any exception while reading is traced, and the lines built so far are returned.
                // Examples are a missing serverAppSettings (indexing [0] then yields null), a
                // non-element child failing the XmlElement cast, or a child with no attributes.
                try
                {
                    foreach (XmlElement el in element.SelectNodes("server/serverAppSettings")[0].ChildNodes)
                    {
                        var tagName = el.Name;
                        // Only the first attribute is used, whatever its name, so a child written
                        // as <x other="a" value="b"/> reports "a".
                        var value = el.Attributes[0].Value;
                        result = String.Format("{0}\n{1}: {2}", result, tagName, value);
                    }
                }

                catch (Exception ex)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+AppConfigContent-Exception|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
                }

                // Trim only removes leading and trailing whitespace; the newlines between entries
                // stay.
                return result.Trim();
            }
        }

        /// <summary>
        /// User-level appointmentForm flag with a machine fallback on read, like the other
        /// appointmentForm settings.
        /// </summary>
        public bool? AppEditNoCalensFiltr
        {
            get
            {
                return getValue<bool>("/appointmentForm/@appEditNoCalensFiltr", null, true);
            }
            set
            {
                setValue("appointmentForm", "appEditNoCalensFiltr", value, null, true);
            }
        }

        public bool? ShowAppNotifyByClickDoc
        {
            get
            {
                return getValue<bool>("/appointmentForm/@showAppNotifyByClickDoc", null, true);
            }
            set
            {
                setValue("appointmentForm", "showAppNotifyByClickDoc", value, null, true);
            }
        }

        public string[] AppointmentLabel
        {
            get
            {
                Queue<string> q = new Queue<string>();
                var path = String.Format("user[@id=\"{0}\"]/appointmentLabel/item/@name", AisUserId);
                foreach (XmlAttribute item in element.SelectNodes(path))
                {
                    q.Enqueue(item.Value);
                }
                return q.ToArray();
            }
            // Every existing appointmentLabel child is removed, not only the first, before the
            // rebuilt list is appended. The user element therefore ends up with exactly one list,
            // placed at its end.
            set
            {
                var labelElement = element.OwnerDocument.CreateElement("appointmentLabel");
                foreach (var labelId in value)
                {
                    var node = element.OwnerDocument.CreateElement("item");
                    node.SetAttribute("name", labelId.ToString());
                    labelElement.AppendChild(node);
                }
                var machineElement = getUserElement(element, AisUserId);
                XmlElement appElement;
                // The XmlElement string indexer returns the first child element with that name, so
                // the loop repeats until none remain.
                while ((appElement = machineElement["appointmentLabel"]) != null)
                {
                    machineElement.RemoveChild(appElement);
                }
                machineElement.AppendChild(labelElement);
            }
        }

        /// <summary>
        /// Kept in a dedicated appointmentLabelCustomizationEnabled element under a generic value
        /// attribute, rather than as an attribute of a shared element.
        /// </summary>
        public bool? AppointmentLabelCustomizationEnabled
        {
            get
            {
                return getValue<bool>("/appointmentLabelCustomizationEnabled/@value", null, true);
            }
            set
            {
                setValue("appointmentLabelCustomizationEnabled", "value", value, null, true);
            }
        }

        /// <summary>
        /// The attribute name starts with a capital letter as stored; XPath names are
        /// case-sensitive, so the exact spelling matters for existing data.
        /// </summary>
        public bool? AppointmentLabelForceDegreeToSuffix
        {
            get
            {
                return getValue<bool>("/calendarControl/@AppointmentLabelForceDegreeToSuffix", null, true);
            }
            set
            {
                setValue("calendarControl", "AppointmentLabelForceDegreeToSuffix", value, null, true);
            }
        }

        public bool? AppointmentLabelForenameFirst
        {
            get
            {
                return getValue<bool>("/calendarControl/@AppointmentLabelForenameFirst", null, true);
            }
            set
            {
                setValue("calendarControl", "AppointmentLabelForenameFirst", value, null, true);
            }
        }

        /// <summary>
        /// Shared integer for all users in global/shortMessageService. It is written in invariant
        /// form (2 → "2"), and a set to null removes the attribute.
        /// </summary>
        public int? AutoGenerateReminderSmsDaysBefore
        {
            get
            {
                return getValueFromGlobalElement<int>("/shortMessageService/@autoGenerateReminderSmsDaysBefore");
            }
            set
            {
                setValueToGlobalNode("shortMessageService", "autoGenerateReminderSmsDaysBefore", value);
            }
        }

        public int? CalendarRefreshPeriodSeconds
        {
            get
            {
                int? result = null;

                XmlElement overridenConfig = element.SelectSingleNode("server/serverAppSettings/calendarRefreshPeriodSeconds") as XmlElement;

                if (overridenConfig != null)
                {

                    string numberValue = overridenConfig.GetAttribute("value");

                    int numberReult;

                    if (!string.IsNullOrWhiteSpace(numberValue) && int.TryParse(numberValue, out numberReult))
                    {
                        result = numberReult;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// typ velkosti textu kalendarovej kolonky
        /// </summary>
        public CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType
        {
            // Reads textSizeType first. A number that is not a defined member falls back to
            // Normal, while non-numeric text throws from getValue. Only when textSizeType is
            // absent is the older fontMagnified flag consulted: "True" gives Large, and "False" or
            // a missing flag gives Normal.
            get
            {
                var result = CalendarsPanelTextSizeTypes.Normal;

                var textSizeType = getValue<int>("/calendarsPanel/@textSizeType", null, true);
                if (textSizeType.HasValue)
                {
                    if (Enum.IsDefined(typeof(CalendarsPanelTextSizeTypes), textSizeType.Value))
                        result = (CalendarsPanelTextSizeTypes)textSizeType.Value;
                }
                else
                {   // ak nie je definovany typ, skusim zisdit povodny parameter
                    var magnified = getValue<bool>("/calendarsPanel/@fontMagnified", null, true);
                    if (magnified.HasValue && magnified.Value)
                        result = CalendarsPanelTextSizeTypes.Large;
                }

                return result;
            }

            // Writes both attributes at the user level. textSizeType gets the enum's integer.
            // fontMagnified is written as false for every value other than Large, which overwrites
            // an earlier true.
            set
            {
                setValue<int>("calendarsPanel", "textSizeType", (int)value, null, true);
                // definujem aj povodny parameter, kvoli kompatibilite so starou verziou klienta ...
                if (value == CalendarsPanelTextSizeTypes.Large)
                    setValue<bool>("calendarsPanel", "fontMagnified", true, null, true);
                else
                    setValue<bool>("calendarsPanel", "fontMagnified", false, null, true);
            }
        }

        /// <summary>
        /// typ zobrazenia mena v kalendarovej kolonke
        /// </summary>
        public CalendarsPanelDisplNameTypes CalendarsPanelDisplNameType
        {
            // Defaults to ByLength when displNameType is absent or holds an integer that is not a
            // defined member.
            get
            {
                var result = CalendarsPanelDisplNameTypes.ByLength;

                var displNameType = getValue<int>("/calendarsPanel/@displNameType", null, true);
                if (displNameType.HasValue)
                {
                    if (Enum.IsDefined(typeof(CalendarsPanelDisplNameTypes), displNameType.Value))
                        result = (CalendarsPanelDisplNameTypes)displNameType.Value;
                }

                return result;
            }

            set
            {
                setValue<int>("calendarsPanel", "displNameType", (int)value, null, true);
            }
        }

        /// <summary>Typ zoradenia kalendarov v panely kalendarov</summary>
        public CalendarsPanelSortTypes CalendarsPanelSortType
        {
            // Defaults to Custom when sortType is absent or undefined. A non-numeric stored value
            // throws FormatException from getValue instead of falling back.
            get
            {
                var result = CalendarsPanelSortTypes.Custom;

                var mddlwName = getValue<int>("/calendarsPanel/@sortType", null, true);
                if (mddlwName.HasValue)
                {
                    if (Enum.IsDefined(typeof(CalendarsPanelSortTypes), mddlwName.Value))
                        result = (CalendarsPanelSortTypes)mddlwName.Value;
                }

                return result;
            }

            set
            {
                setValue<int>("calendarsPanel", "sortType", (int)value, null, true);
            }
        }


        /// <summary>Zoradenie kalendarov v skupnom kalendari podla nazvu, ak je zapnute</summary>
        public bool CalendarsGroupsSortByName
        {
            // Non-nullable view of a stored flag: a missing attribute reads as false. The setter
            // always writes an explicit value, so after any set the attribute exists.
            get
            {
                bool result = false;

                var sortByName = getValue<bool>("/calendarsGroups/@sortByName", null, true);
                if (sortByName.HasValue)
                {
                    result = sortByName.Value;
                }

                return result;
            }

            set
            {
                setValue<bool>("calendarsGroups", "sortByName", value, null, true);
            }
        }

        /// <summary>V okne na schvalenie terminov, zobrazovat v poznamke len platne data</summary>
        public bool AppForApprovalViewNoteLightVersion
        {
            // Works like CalendarsGroupsSortByName: false when absent, and always stored
            // explicitly at user level by the setter.
            get
            {
                bool result = false;

                var viewNoteLightVersion = getValue<bool>("/appForApproval/@viewNoteLightVersion", null, true);
                if (viewNoteLightVersion.HasValue)
                {
                    result = viewNoteLightVersion.Value;
                }

                return result;
            }

            set
            {
                setValue<bool>("appForApproval", "viewNoteLightVersion", value, null, true);
            }
        }



        /// <summary>
        /// Collapse state of the calendar matrix, stored at user level next to its calMatrixCount.
        /// </summary>
        public bool? CalMatrixCollapsed
        {
            get
            {
                return getValue<bool>("/calendarMatrix/@calMatrixCollapsed", null, true);
            }
            set
            {
                setValue("calendarMatrix", "calMatrixCollapsed", value, null, true);
            }
        }

        /// <summary>
        /// Integer count for the calendar matrix. Note that 0 and null differ: 0 is written as "0",
        /// while null removes the attribute.
        /// </summary>
        public int? CalMatrixCount
        {
            get
            {
                return getValue<int>("/calendarMatrix/@calMatrixCount", null, true);
            }
            set
            {
                setValue("calendarMatrix", "calMatrixCount", value, null, true);
            }
        }

        /// <summary>
        /// Calendar grid resolution per hour; 4 is stored as "4". The value is not range-checked
        /// here, so any int round-trips.
        /// </summary>
        public int? CellsPerHour
        {
            get
            {
                return getValue<int>("/calendarControl/@cellsPerHour", null, true);
            }
            set
            {
                setValue("calendarControl", "cellsPerHour", value, null, true);
            }
        }

        public string ClientBuild
        {
            get
            {
                return getUserMachineString("/assembly/@client");
            }
            set
            {
                setUserMachineString("assembly", "client", value);
            }
        }

        /// <summary>
        /// Shared flag. It is written via Convert.ToString as "True" or "False" and read back by
        /// Convert.ChangeType, which accepts either letter case. A stored "1" would throw
        /// FormatException.
        /// </summary>
        public bool? CreateICSFile
        {
            get
            {
                return getValueFromGlobalElement<bool>("/emailMessageService/@createICSFile");
            }
            set
            {
                setValueToGlobalNode("emailMessageService", "createICSFile", value);
            }
        }

        public bool? DayNoteControlExpanded
        {
            get
            {
                return getValue<bool>("/infoPanel/@dayNoteControlExpanded", null, true);
            }
            set
            {
                setValue("infoPanel", "dayNoteControlExpanded", value, null, true);
            }
        }

        public int? DaysPerView
        {
            get
            {
                return getValue<int>("/calendarControl/@daysPerView", null, true);
            }
            set
            {
                setValue("calendarControl", "daysPerView", value, null, true);
            }
        }

        /// <summary>
        /// User-level flag under calendars; the read falls back to the machine level like the other
        /// getValue calls with userGlobal true.
        /// </summary>
        public bool? DeactivateLoggedUserCalendar
        {
            get
            {
                return getValue<bool>("/calendars/@deactivateLoggedUserCalendar", null, true);
            }
            set
            {
                setValue("calendars", "deactivateLoggedUserCalendar", value, null, true);
            }
        }

        public int? DefaultEmailClientType
        {
            get
            {
                return getValue<int>("/email/@defaultclient", null, true);
            }
            set
            {
                setValue("email", "defaultclient", value, null, true);
            }
        }

        /// <summary>
        /// Chooses the default email template. With a stored default id, it returns a copy of the
        /// template whose id attribute matches. If nothing matches but templates exist, it returns
        /// the first one and writes that template's id back as DefaultEmailTemplateId, so this
        /// getter can change the configuration.
        /// </summary>
        public XmlDocument DefaultEmailTemplate
        {
            get
            {
                var emailTempl = new XmlDocument { XmlResolver = null };
                XmlNode node = null;
                // The array is empty rather than null when no templates exist; the Length test
                // below handles that case.
                var defaultTemplates = AllEmailTemplates;
                var defaultTemplateId = DefaultEmailTemplateId;
                if (defaultTemplates != null && defaultTemplateId.HasValue)
                {
                    // Ordinal string equality against Guid.ToString(), the lowercase hyphenated
                    // "D" form. An id stored in uppercase or with braces does not match and sends
                    // control to the fallback.
                    node = defaultTemplates.Where(x => (x.ChildNodes[0].Attributes["id"].Value == defaultTemplateId.Value.ToString())).FirstOrDefault();
                    if (node == null)
                    {
                        if (defaultTemplates.Length > 0)
                        {
                            var firstTemplate = defaultTemplates.First().FirstChild;
                            emailTempl.AppendChild(emailTempl.ImportNode(firstTemplate, true));
                            // The first template's Id, as reported by
                            // ConfigHelper.GetEmailTemplateFormXml, becomes the stored default, so
                            // the next read finds a direct match.
                            DefaultEmailTemplateId = ConfigHelper.GetEmailTemplateFormXml(defaultTemplates.First()).Id;
                        }
                        else
                        {
                            // A default id is stored but there are no templates: the result is
                            // null, and the stored id is left unchanged.
                            emailTempl = null;
                        }
                    }
                    else
                    {
                        emailTempl.AppendChild(emailTempl.ImportNode(node.FirstChild, true));
                    }
                }
                else if (defaultTemplates != null)
                {
                    // Without a stored id, the first template in document order is returned and
                    // nothing is written back.
                    node = element.SelectSingleNode("global/emailMessageService/template");
                    if (node != null)
                    {
                        emailTempl.AppendChild(emailTempl.ImportNode(node, true));
                    }
                    else
                    {
                        emailTempl = null;
                    }
                }

                return emailTempl;
            }
            // Adds or updates value inside global/emailMessageService (created if missing) and
            // makes it the default. A template with the same id is replaced only when its
            // serialized markup differs; the replacement is appended at the end, which changes
            // template order.
            set
            {
                var gElement = getGlobalChildElement(Element, "emailMessageService");
                // If no template child exists, value is appended without a search.
                if (gElement.SelectSingleNode("template") is XmlElement)
                {
                    // GetElementsByTagName matches template elements at any depth below
                    // emailMessageService, unlike the SMS setters, which select only direct
                    // children.
                    XmlNodeList templates = gElement.GetElementsByTagName("template");
                    bool isExist = false;
                    foreach (XmlElement template in templates)
                    {
                        if (template.Attributes["id"].Value == value.DocumentElement.Attributes["id"].Value)
                        {
                            // Identical markup leaves the tree as it was, so saving an unchanged
                            // template does not reorder the list.
                            if (template.OuterXml != value.OuterXml)
                            {
                                gElement.RemoveChild(template);
                                gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                            }
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                else
                {
                    gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                Guid id;
                // The default id changes only when the template's id attribute parses as a Guid. A
                // non-Guid id still stores the template but keeps the previous default.
                if (Guid.TryParse(value.DocumentElement.Attributes["id"].Value, out id))
                    DefaultEmailTemplateId = id;
            }
        }

        /// <summary>
        /// Shared Guid attribute. It is read with Guid.Parse, so a malformed stored value throws
        /// FormatException, and it is written in "D" form by Convert.ToString.
        /// </summary>
        public Guid? DefaultEmailTemplateId
        {
            get
            {
                return getValueFromGlobalElement<Guid>("/emailMessageService/@defaultTemplateId");
            }
            set
            {
                setValueToGlobalNode("emailMessageService", "defaultTemplateId", value);
            }
        }

        /// <summary>
        /// Same selection as DefaultEmailTemplate, except that an unmatched stored id returns the
        /// first template without rewriting the id. Without a stored id, the first template element
        /// in document order is used. The result is null when no templates exist.
        /// </summary>
        public XmlDocument DefaultSmsForChDateTemplate
        {
            get
            {
                var smsTempl = new XmlDocument { XmlResolver = null };
                var defaultId = DefaultSmsForChDateTemplateId;
                XmlNode node = null;
                var allSmsForChDateTemplates = AllSmsForChDateTemplates;
                if (defaultId.HasValue && allSmsForChDateTemplates != null)
                {
                    // defaultId.ToString() on a Guid? that has a value yields the Guid's "D" text,
                    // the same form setValueToGlobalNode stores.
                    node = allSmsForChDateTemplates.Where(x => (x.FirstChild.Attributes["id"].Value == defaultId.ToString())).FirstOrDefault();
                    if (node != null)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(node.FirstChild, true));
                    }
                    else if (allSmsForChDateTemplates != null && allSmsForChDateTemplates.Length > 0)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(allSmsForChDateTemplates.First().FirstChild, true));
                    }
                    else
                    {
                        smsTempl = null;
                    }
                }
                else
                {
                    node = element.SelectSingleNode("global/shortMessageServiceForChDate/template");
                    if (node != null)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(node, true));
                    }
                    else
                    {
                        smsTempl = null;
                    }
                }
                return smsTempl;
            }
            // Upsert like the DefaultEmailTemplate setter, but matching only direct template
            // children of global/shortMessageServiceForChDate. The stored default follows value
            // when its id parses as a Guid.
            set
            {
                var gElement = getGlobalChildElement(Element, "shortMessageServiceForChDate");
                // A missing service element is created first by getGlobalChildElement, so this
                // test only decides between searching and a plain append.
                if (gElement.SelectSingleNode("template") is XmlElement)
                {
                    XmlNodeList templates = gElement.SelectNodes("template");
                    bool isExist = false;
                    foreach (XmlElement template in templates)
                    {
                        if (template.Attributes["id"].Value == value.DocumentElement.Attributes["id"].Value)
                        {
                            if (template.OuterXml != value.OuterXml)
                            {
                                gElement.RemoveChild(template);
                                gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                            }
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                else
                {
                    gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                Guid id;
                if (Guid.TryParse(value.DocumentElement.Attributes["id"].Value, out id))
                    DefaultSmsForChDateTemplateId = id;
            }
        }

        /// <summary>
        /// Date-change default id under global/shortMessageServiceForChDate; a set to null removes
        /// the attribute, and then the getter falls back to the first template.
        /// </summary>
        public Guid? DefaultSmsForChDateTemplateId
        {
            get
            {
                return getValueFromGlobalElement<Guid>("/shortMessageServiceForChDate/@defaultTemplateId");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForChDate", "defaultTemplateId", value);
            }
        }

        /// <summary>
        /// Storno counterpart of DefaultSmsForChDateTemplate, with the same three outcomes:
        /// matching template, first template, or null when none exist.
        /// </summary>
        public XmlDocument DefaultSmsForStornoTemplate
        {
            get
            {
                var smsTempl = new XmlDocument { XmlResolver = null };
                var defaultId = DefaultSmsForStornoTemplateId;
                XmlNode node = null;
                var allSmsForStornoTemplates = AllSmsForStornoTemplates;
                if (defaultId.HasValue && allSmsForStornoTemplates != null)
                {
                    node = allSmsForStornoTemplates.Where(x => (x.FirstChild.Attributes["id"].Value == defaultId.ToString())).FirstOrDefault();
                    if (node != null)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(node.FirstChild, true));
                    }
                    else if (allSmsForStornoTemplates != null && allSmsForStornoTemplates.Length > 0)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(allSmsForStornoTemplates.First().FirstChild, true));
                    }
                    else
                    {
                        smsTempl = null;
                    }
                }
                else
                {
                    node = element.SelectSingleNode("global/shortMessageServiceForStorno/template");
                    if (node != null)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(node, true));
                    }
                    else
                    {
                        smsTempl = null;
                    }
                }
                return smsTempl;
            }
            set
            {
                var gElement = getGlobalChildElement(Element, "shortMessageServiceForStorno");
                if (gElement.SelectSingleNode("template") is XmlElement)
                {
                    XmlNodeList templates = gElement.SelectNodes("template");
                    bool isExist = false;
                    foreach (XmlElement template in templates)
                    {
                        if (template.Attributes["id"].Value == value.DocumentElement.Attributes["id"].Value)
                        {
                            if (template.OuterXml != value.OuterXml)
                            {
                                gElement.RemoveChild(template);
                                gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                            }
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                else
                {
                    gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                Guid id;
                if (Guid.TryParse(value.DocumentElement.Attributes["id"].Value, out id))
                    DefaultSmsForStornoTemplateId = id;
            }
        }

        public Guid? DefaultSmsForStornoTemplateId
        {
            get
            {
                return getValueFromGlobalElement<Guid>("/shortMessageServiceForStorno/@defaultTemplateId");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForStorno", "defaultTemplateId", value);
            }
        }

        /// <summary>
        /// General SMS counterpart. Like the other SMS defaults, it never rewrites the stored id
        /// when that id matches no template.
        /// </summary>
        public XmlDocument DefaultSmsTemplate
        {
            get
            {
                var smsTempl = new XmlDocument { XmlResolver = null };
                var defaultId = DefaultSmsTemplateId;
                XmlNode node = null;
                var allSmsTemplates = AllSmsTemplates;
                if (defaultId.HasValue && allSmsTemplates != null)
                {
                    node = allSmsTemplates.Where(x => (x.FirstChild.Attributes["id"].Value == defaultId.ToString())).FirstOrDefault();
                    if (node != null)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(node.FirstChild, true));
                    }
                    else if (allSmsTemplates != null && allSmsTemplates.Length > 0)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(allSmsTemplates.First().FirstChild, true));
                    }
                    else
                    {
                        smsTempl = null;
                    }
                }
                else
                {
                    node = element.SelectSingleNode("global/shortMessageService/template");
                    if (node != null)
                    {
                        smsTempl.AppendChild(smsTempl.ImportNode(node, true));
                    }
                    else
                    {
                        smsTempl = null;
                    }
                }
                return smsTempl;
            }
            set
            {
                var gElement = getGlobalChildElement(Element, "shortMessageService");
                if (gElement.SelectSingleNode("template") is XmlElement)
                {
                    XmlNodeList templates = gElement.SelectNodes("template");
                    bool isExist = false;
                    foreach (XmlElement template in templates)
                    {
                        if (template.Attributes["id"].Value == value.DocumentElement.Attributes["id"].Value)
                        {
                            if (template.OuterXml != value.OuterXml)
                            {
                                gElement.RemoveChild(template);
                                gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                            }
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                        gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                else
                {
                    gElement.AppendChild(gElement.OwnerDocument.ImportNode(value.DocumentElement, true));
                }
                Guid id;
                if (Guid.TryParse(value.DocumentElement.Attributes["id"].Value, out id))
                    DefaultSmsTemplateId = id;
            }
        }

        public Guid? DefaultSmsTemplateId
        {
            get
            {
                return getValueFromGlobalElement<Guid>("/shortMessageService/@defaultTemplateId");
            }
            set
            {
                setValueToGlobalNode("shortMessageService", "defaultTemplateId", value);
            }
        }

        /// <summary>
        /// User-level calendarControl flag; like most calendarControl settings, its read falls back
        /// to the current machine.
        /// </summary>
        public bool? DeleteNoteEnabled
        {
            get
            {
                return getValue<bool>("/calendarControl/@deleteNoteEnabled", null, true);
            }
            set
            {
                setValue("calendarControl", "deleteNoteEnabled", value, null, true);
            }
        }

        /// <summary>
        /// The workinghours element holds several flags, including highlightFreeActivityTimes,
        /// which HighLightingEnabled uses.
        /// </summary>
        public bool? DisablePreselectedActivity
        {
            get
            {
                return getValue<bool>("/workinghours/@disablePreselectedActivity", null, true);
            }
            set
            {
                setValue("workinghours", "disablePreselectedActivity", value, null, true);
            }
        }

        /// <summary>
        /// Another workinghours flag, read and written exactly like DisablePreselectedActivity.
        /// </summary>
        public bool? DisplayOnlySelActionWH
        {
            get
            {
                return getValue<bool>("/workinghours/@displayOnlySelActionWH", null, true);
            }
            set
            {
                setValue("workinghours", "displayOnlySelActionWH", value, null, true);
            }
        }

        public bool? DontViewAppInCalendarCenter
        {
            get
            {
                return getValue<bool>("/calendarControl/@dontViewAppInCalendarCenter", null, true);
            }
            set
            {
                setValue("calendarControl", "dontViewAppInCalendarCenter", value, null, true);
            }
        }

        public bool? DontViewCurrentTime
        {
            get
            {
                return getValue<bool>("/calendarControl/@dontViewCurrentTime", null, true);
            }
            set
            {
                setValue("calendarControl", "dontViewCurrentTime", value, null, true);
            }
        }

        /// <summary>
        /// Live root of the working tree, not a copy. Serializing it captures every change made
        /// through the setters, and editing it directly changes what the properties return.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                return element;
            }
        }

        /// <summary>
        /// Shared email alarm flag, stored as alarmAllowed in global/emailMessageService.
        /// </summary>
        public bool? EmailAlarmAlowed
        {
            get
            {
                return getValueFromGlobalElement<bool>("/emailMessageService/@alarmAllowed");
            }
            set
            {
                setValueToGlobalNode("emailMessageService", "alarmAllowed", value);
            }
        }

        /// <summary>
        /// Accepts two stored forms. First it tries "hh:mm" or "d.hh:mm" text: "01:30" gives 1 h 30
        /// min and "1.02:00" gives 26 h. If that parse throws FormatException, the value is read
        /// again as whole hours: "24" gives one day. Any other text throws from the second read.
        /// </summary>
        public TimeSpan? EmailAlarmRemindTime
        {
            get
            {
                var result = default(TimeSpan?);
                try
                {
                    result = getValueFromGlobalElement<TimeSpan>("/emailMessageService/@alarmRemindTime");
                }
                catch (FormatException)
                {
                    var value = getValueFromGlobalElement<int>("/emailMessageService/@alarmRemindTime");
                    if (value.HasValue)
                    {
                        result = TimeSpan.FromHours(value.Value);
                    }
                }
                return result;
            }

            // Always written in the text form by setValueToGlobalNode, with seconds dropped, so
            // the whole-hours form is only read here, never produced.
            set
            {
                setValueToGlobalNode("emailMessageService", "alarmRemindTime", value);
            }
        }

        public bool? EmailTemplateAlwaysSelect
        {
            get
            {
                return getValueFromGlobalElement<bool>("/emailMessageService/@emailTemplateAlwaysSelect");
            }
            set
            {
                setValueToGlobalNode("emailMessageService", "emailTemplateAlwaysSelect", value);
            }
        }

        /// <summary>
        /// Read-only value taken from UConfWrapper when the second constructor was given uConfXml;
        /// otherwise null. Like the other EMessage properties, it has no setter here.
        /// </summary>
        public string EMessageDbId
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessageDbId; } return result; }
        }

        public string EMessageLogin
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessageLogin; } return result; }

        }

        public string EMessagePassword
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessagePassword; } return result; }
        }

        public string EMessagePhoneNumberMO
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessagePhoneNumberMO; } return result; }
        }

        public string EMessageProvider
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessageProvider; } return result; }
        }

        public string EMessageReceiveAllowed
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessageReceiveAllowed; } return result; }
        }

        public string EMessageReceiveNotification
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessageReceiveNotification; } return result; }
        }

        public string EMessageSMSData
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessageSMSData; } return result; }
        }

        public string EMessageUrl
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.EMessageUrl; } return result; }
        }

        public bool? EventIcons
        {
            get
            {
                return getValue<bool>("/calendarControl/@eventIcons", null, true);
            }
            set
            {
                setValue("calendarControl", "eventIcons", value, null, true);
            }
        }

        /// <summary>
        /// Read-only server override that yields true only when the attribute is exactly "1". Any
        /// other text, or a missing attribute, gives null, never false.
        /// </summary>
        public bool? FullPatientInfo
        {
            get
            {
                bool? result = null;

                XmlAttribute overridenConfig = element.SelectSingleNode("server/serverAppSettings/fullPatientInfo/@value") as XmlAttribute;

                if (overridenConfig != null && overridenConfig.Value.Equals("1"))
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Machine-level window flag (userGlobal false), so each computer keeps its own fullscreen
        /// layout.
        /// </summary>
        public bool? FullScreenWithVisiblePanel
        {
            get
            {
                return getValue<bool>("/window/@fullScreenWithVisiblePanel", null, false);
            }
            set
            {
                setValue("window", "fullScreenWithVisiblePanel", value, null, false);
            }
        }

        /// <summary>
        /// Licence key from UConfWrapper, or null without it. G2LicenceSerial below follows the
        /// same rule.
        /// </summary>
        public string G2LicenceKey
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.G2LicenceKey; } return result; }
        }

        public string G2LicenceSerial
        {
            get { var result = default(string); if (uConfWrapper != null) { result = uConfWrapper.G2LicenceSerial; } return result; }
        }

        /// <summary>
        /// The getter goes through getUserElement, so reading this for an unknown user adds an
        /// empty user element to the tree. Text that DateTime.TryParse cannot read under the
        /// current culture gives null.
        /// </summary>
        public DateTime? HelpModifiedDate
        {
            get
            {
                DateTime? result = null;

                XmlAttribute overridenConfig = getUserElement(element, AisUserId).SelectSingleNode("helpModifiedDate/@date") as XmlAttribute;

                DateTime resultParsedValue;

                if (overridenConfig != null && DateTime.TryParse(overridenConfig.Value, out resultParsedValue))
                {
                    result = resultParsedValue;
                }
                return result;
            }
            // Creates helpModifiedDate even when clearing. A value is written in the "s" pattern
            // (yyyy-MM-ddTHH:mm:ss), which drops fractional seconds and any offset.
            set
            {
                var userElement = getUserElement(element, AisUserId);

                XmlElement helpModifiedDateElemwnt = userElement.SelectSingleNode("helpModifiedDate") as XmlElement;

                if (helpModifiedDateElemwnt == null)
                {
                    helpModifiedDateElemwnt = (XmlElement)userElement.AppendChild(element.OwnerDocument.CreateElement("helpModifiedDate"));
                }
                if (value.HasValue)
                {
                    helpModifiedDateElemwnt.SetAttribute("date", value.Value.ToString("s"));
                }
                else
                {
                    // Clearing removes only the date attribute; the now empty helpModifiedDate
                    // element stays in place.
                    if (helpModifiedDateElemwnt.HasAttribute("date"))
                    {
                        helpModifiedDateElemwnt.RemoveAttribute("date");
                    }
                }
            }
        }

        /// <summary>
        /// The property name differs from the stored attribute, which is highlightFreeActivityTimes
        /// under workinghours.
        /// </summary>
        public bool? HighLightingEnabled
        {
            get
            {
                return getValue<bool>("/workinghours/@highlightFreeActivityTimes", null, true);
            }
            set
            {
                setValue("workinghours", "highlightFreeActivityTimes", value, null, true);
            }
        }

        public int? HoursPerView
        {
            get
            {
                return getValue<int>("/calendarControl/@hoursPerView", null, true);
            }
            set
            {
                setValue("calendarControl", "hoursPerView", value, null, true);
            }
        }

        /// <summary>
        /// Stored in its own isAppEventsExpanded element under a generic value attribute.
        /// </summary>
        public bool? IsAppEventsExpanded
        {
            get
            {
                return getValue<bool>("/isAppEventsExpanded/@value", null, true);
            }
            set
            {
                setValue("isAppEventsExpanded", "value", value, null, true);
            }
        }

        public bool? IsCalendarsPanelRadioMode
        {
            get
            {
                return getValue<bool>("/calendarsPanel/@isCalendarsPanelRadioMode", null, true);
            }
            set
            {
                setValue("calendarsPanel", "isCalendarsPanelRadioMode", value, null, true);
            }
        }

        public bool? IsFullscreen
        {
            get
            {
                return getValue<bool>("/window/@isFullScreen", null, false);
            }
            set
            {
                setValue("window", "isFullScreen", value, null, false);
            }
        }

        /// <summary>
        /// Queueing flags share one g2queue element at user level; NoAutoQueueing below is an
        /// independent attribute beside this one.
        /// </summary>
        public bool? IsManualQueueing
        {
            get
            {
                return getValue<bool>("/g2queue/@isManualQueueing", null, true);
            }
            set
            {
                setValue("g2queue", "isManualQueueing", value, null, true);
            }
        }

        public bool? NoAutoQueueing
        {
            get
            {
                return getValue<bool>("/g2queue/@noAutoQueueing", null, true);
            }
            set
            {
                setValue("g2queue", "noAutoQueueing", value, null, true);
            }
        }

        /// <summary>
        /// true pokud je zaplý nový režim pracovních asistentů
        /// </summary>
        public bool? IsNewWorkingHours
        {
            // Three outcomes from server/serverAppSettings/workinghours. A missing element gives
            // null. A value of "2" gives true. Any other value, or no value attribute
            // (GetAttribute then returns ""), gives false.
            get
            {
                bool? result = null;

                XmlElement overridenConfig = element.SelectSingleNode("server/serverAppSettings/workinghours") as XmlElement;

                if (overridenConfig != null)
                {
                    result =  overridenConfig.GetAttribute("value") == "2";                    
                }

                return result;
            }

        }

        /// <summary>
        /// zda-li běží program v režimu ServerLife klienta
        /// </summary>
        public bool? IsServerLifeClient
        {
            // Never null: true exactly when ServerLifeClientServer holds non-whitespace text, and
            // false when the element is absent.
            get
            {
                return !string.IsNullOrWhiteSpace(ServerLifeClientServer);
            }
        }

        /// <summary>
        /// Linked calendar ids per user, read in stored order. A malformed id throws
        /// FormatException from new Guid.
        /// </summary>
        public Guid[] LinkedCalendars
        {
            get
            {
                Queue<Guid> q = new Queue<Guid>();
                var path = String.Format("user[@id=\"{0}\"]/linkedCalendars/calendar/@id", AisUserId);
                foreach (XmlAttribute item in element.SelectNodes(path))
                {
                    q.Enqueue(new Guid(item.Value));
                }
                return q.ToArray();
            }
            // Removes every linkedCalendars child, then appends the new list. Unlike
            // ActiveCalendars, which replaces in place, the list therefore always moves to the end
            // of the user element.
            set
            {
                XmlElement linkedCalendarsElement = element.OwnerDocument.CreateElement("linkedCalendars");
                foreach (var calendarId in value)
                {
                    XmlElement node = element.OwnerDocument.CreateElement("calendar");
                    node.SetAttribute("id", calendarId.ToString());
                    linkedCalendarsElement.AppendChild(node);
                }
                var machineElement = getUserElement(element, AisUserId);
                XmlElement selectedCallendarsElement;
                while ((selectedCallendarsElement = machineElement["linkedCalendars"]) != null)
                {
                    machineElement.RemoveChild(selectedCallendarsElement);
                }
                machineElement.AppendChild(linkedCalendarsElement);
            }
        }

        public bool? MarkAreaByActionDuration
        {
            get
            {
                return getValue<bool>("/enviroment/@markAreaByActionDuration", null, true);
            }
            set
            {
                setValue("enviroment", "markAreaByActionDuration", value, null, true);
            }
        }

        /// <summary>
        /// Flag for marking excused absences, stored with a lowercase p in
        /// markNotPresentButExcusedpatients.
        /// </summary>
        public bool? MarkNotPresentButExcusedPatients
        {
            get
            {
                return getValue<bool>("/presence/@markNotPresentButExcusedpatients", null, true);
            }
            set
            {
                setValue("presence", "markNotPresentButExcusedpatients", value, null, true);
            }
        }

        public bool? MarkNotPresentNotExcusedPatients
        {
            get
            {
                return getValue<bool>("/presence/@markpatients", null, true);
            }
            set
            {
                setValue("presence", "markpatients", value, null, true);
            }
        }

        /// <summary>
        /// The monitor name is stored per machine as Base64 of its UTF-8 bytes, so any characters
        /// survive as an attribute value; "A", for example, is stored as "QQ==". Malformed Base64
        /// makes Convert.FromBase64String throw FormatException.
        /// </summary>
        public string MonitorName
        {
            get
            {
                string result = default(string);
                var monitorNameBase64 = getUserMachineString("/monitor/@monitorNameB64");
                if (monitorNameBase64 != null)
                {
                    result = Encoding.UTF8.GetString(Convert.FromBase64String(monitorNameBase64));
                }
                return result;
            }
            // A set to null removes the attribute through setUserMachineString; the monitor
            // element itself stays.
            set
            {
                string monitorNameBase64;
                if (value != null)
                {
                    monitorNameBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
                }
                else
                {
                    monitorNameBase64 = null;
                }
                setUserMachineString("monitor", "monitorNameB64", monitorNameBase64);
            }
        }

        /// <summary>
        /// Machine-level coordinate written with the invariant culture (1.5 → "1.5"), so a locale
        /// with a decimal comma does not change the stored text.
        /// </summary>
        public double? MonitorWorkingAreaX1
        {
            get
            {
                return getValue<double>("/monitor/@x1", null, false);
            }
            set
            {
                setMonitorWorkingArea("x1", value);
            }
        }

        /// <summary>
        /// This setter calls setValue directly; it has the same machine-level effect as
        /// setMonitorWorkingArea, which the other three use.
        /// </summary>
        public double? MonitorWorkingAreaX2
        {
            get
            {
                return getValue<double>("/monitor/@x2", null, false);
            }
            set
            {
                setValue("monitor", "x2", value, null, false);
            }
        }

        public double? MonitorWorkingAreaY1
        {
            get
            {
                return getValue<double>("/monitor/@y1", null, false);
            }
            set
            {
                setMonitorWorkingArea("y1", value);
            }
        }

        public double? MonitorWorkingAreaY2
        {
            get
            {
                return getValue<double>("/monitor/@y2", null, false);
            }
            set
            {
                setMonitorWorkingArea("y2", value);
            }
        }

        /// <summary>
        /// The attribute name starts with capitals, as stored; it is read and written at user
        /// level.
        /// </summary>
        public bool? NationalHolidayFakeApps
        {
            get
            {
                return getValue<bool>("/calendarControl/@NationalHolidayFakeApps", null, true);
            }
            set
            {
                setValue("calendarControl", "NationalHolidayFakeApps", value, null, true);
            }
        }

        /// <summary>
        /// Threshold for excused absences, kept beside the other presence counts as its own
        /// attribute.
        /// </summary>
        public int? NotPresButExcMinAmountOfAbsences
        {
            get
            {
                return getValue<int>("/presence/@notPresButExcMinAmountOfAbsences", null, true);
            }
            set
            {
                setValue("presence", "notPresButExcMinAmountOfAbsences", value, null, true);
            }
        }

        public int? NotPresButExcusedAmountLastApps
        {
            get
            {
                return getValue<int>("/presence/@notPresButExcusedAmountLastApps", null, true);
            }
            set
            {
                setValue("presence", "notPresButExcusedAmountLastApps", value, null, true);
            }
        }

        /// <summary>
        /// The not-excused count uses the older attribute name amountlastapps, and the matching
        /// threshold below uses minamountambsences.
        /// </summary>
        public int? NotPresNotExcAmountLastApps
        {
            get
            {
                return getValue<int>("/presence/@amountlastapps", null, true);
            }
            set
            {
                setValue("presence", "amountlastapps", value, null, true);
            }
        }

        public int? NotPresNotExcMinAmountOfAbsences
        {
            get
            {
                return getValue<int>("/presence/@minamountambsences", null, true);
            }
            set
            {
                setValue("presence", "minamountambsences", value, null, true);
            }
        }

        /// <summary>
        /// Integer month count stored in the shared enviroment element at user level.
        /// </summary>
        public int? NumberOfMonthsBackForPatAppointmentsSearch
        {
            get
            {
                return getValue<int>("/enviroment/@numberOfMonthsBackForPatAppointmentsSearch", null, true);
            }
            set
            {
                setValue("enviroment", "numberOfMonthsBackForPatAppointmentsSearch", value, null, true);
            }
        }

        /// <summary>
        /// The caller's element from the second constructor, held by reference; it is null after
        /// the first constructor.
        /// </summary>
        private XmlElement originalConfig;

        /// <summary>
        /// konfigurace pouzita k vytvoreni instance
        /// </summary>
        public XmlElement OriginalConfig
        {
            get
            {
                return originalConfig;
            }
        }

        public bool? Overlap
        {
            get
            {
                return getValue<bool>("/calendarControl/@overlap", null, true);
            }
            set
            {
                setValue("calendarControl", "overlap", value, null, true);
            }
        }

        public bool? PatientNote
        {
            get
            {
                // Returns true whatever is stored. The setter still writes its value to
                // patient/@patientNote at user level.
                return true;
            }
            set
            {
                setValue("patient", "patientNote", value, null, true);
            }
        }

        public bool? PatientNoteControlExpanded
        {
            get
            {
                return getValue<bool>("/infoPanel/@patientNoteControlExpanded", null, true);
            }
            set
            {
                setValue("infoPanel", "patientNoteControlExpanded", value, null, true);
            }
        }

        /// <summary>
        /// User-level flag in the same patient element that PatientNote writes to.
        /// </summary>
        public bool? PatientSearchNoteDissabled
        {
            get
            {
                return getValue<bool>("/patient/@patientSearchNoteDissabled", null, true);
            }
            set
            {
                setValue("patient", "patientSearchNoteDissabled", value, null, true);
            }
        }

        public bool? PermanentDisplayNumberOfOrders
        {
            get
            {
                return getValue<bool>("/enviroment/@permanentDisplayNumberOfOrders", null, true);
            }
            set
            {
                setValue("enviroment", "permanentDisplayNumberOfOrders", value, null, true);
            }
        }

        /// <summary>
        /// Raw shared string with no conversion. setGlobalString creates global/emailMessageService
        /// on demand, and a set to null removes the attribute.
        /// </summary>
        public string PrefferedEmailClientType
        {
            get
            {
                return getSmsGlobalString("/emailMessageService/@preferedClientType");
            }
            set
            {
                setGlobalString("emailMessageService", "preferedClientType", value);
            }
        }

        /// <summary>
        /// One of the printForm settings marked Obsolete; it is still read at user level with a
        /// machine fallback and written at user level.
        /// </summary>
        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintDayForAllCalendars
        {
            get
            {
                return getValue<bool>("/printForm/@printDayForAllCalendars", null, true);
            }
            set
            {
                setValue("printForm", "printDayForAllCalendars", value, null, true);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public int? PrintFontSize
        {
            get
            {
                return getValue<int>("/printForm/@printFontSize", null, true);
            }
            set
            {
                setValue("printForm", "printFontSize", value, null, true);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public string PrintHeader
        {
            get
            {
                // Unlike the flag-type print settings, the header text is kept per machine under
                // user[@id]/machine[@name]/printForm.
                return getUserMachineString("/printForm/@printHeader");
            }
            set
            {
                setUserMachineString("printForm", "printHeader", value);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public string PrintHeaderDailyPlan
        {
            get
            {
                return getUserMachineString("/printForm/@printHeaderDailyPlan");
            }
            set
            {
                setUserMachineString("printForm", "printHeaderDailyPlan", value);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintIsuranceCompany
        {
            get
            {
                return getValue<bool>("/printForm/@printIsuranceCompany", null, true);
            }
            set
            {
                setValue("printForm", "printIsuranceCompany", value, null, true);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintPhoneNumber
        {
            get
            {
                return getValue<bool>("/printForm/@printPhoneNumber", null, true);
            }
            set
            {
                setValue("printForm", "printPhoneNumber", value, null, true);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintSummaryDelka
        {
            get
            {
                return getValue<bool>("/printForm/@printSummaryDelka", null, true);
            }
            set
            {
                setValue("printForm", "printSummaryDelka", value, null, true);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintSummaryLekar
        {
            get
            {
                return getValue<bool>("/printForm/@printSummaryLekar", null, true);
            }
            set
            {
                setValue("printForm", "printSummaryLekar", value, null, true);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintTimeFromValueOnly
        {
            get
            {
                return getValue<bool>("/printForm/@printTimeFromValueOnly", null, true);
            }
            set
            {
                setValue("printForm", "printTimeFromValueOnly", value, null, true);
            }
        }

        [Obsolete("nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintWorkingHoursWithNoApp
        {
            get
            {
                return getValue<bool>("/printForm/@printWorkingHoursWithNoApp", null, true);
            }
            set
            {
                setValue("printForm", "printWorkingHoursWithNoApp", value, null, true);
            }
        }
        /// <summary>
        /// User-level appointmentForm flag controlling category search, stored as
        /// searchInCtlCategory.
        /// </summary>
        public bool? SearchInCtlCategory
        {
            get
            {
                return getValue<bool>("/appointmentForm/@searchInCtlCategory", null, true);
            }
            set
            {
                setValue("appointmentForm", "searchInCtlCategory", value, null, true);
            }
        }


        [Obsolete("uklada sa sem len Label ...ID cinnosti je ulozene v SelectedActivityID")]
        public string SelectedActivity
        {
            // Read only from the user level. getUserGlobalString has no machine fallback, unlike
            // getValue with userGlobal.
            get
            {
                return getUserGlobalString("/selectedTypes/@selectedActivity");
            }
            set
            {
                setUserGlobalString("selectedTypes", "selectedActivity", value);
            }
        }

        /// <summary>
        /// The Guid is stored in "D" form by Convert.ToString and read back with Guid.Parse, since
        /// Convert.ChangeType has no conversion from string to Guid.
        /// </summary>
        public Guid? SelectedActivityID
        {
            get
            {
                return getValue<Guid>("/selectedTypes/@selectedActivityID", null, true);
            }
            set
            {
                setValue("selectedTypes", "selectedActivityID", value, null, true);
            }
        }

        /// <summary>
        /// Selected calendar ids per user, read in stored order, with an empty array when none
        /// exist.
        /// </summary>
        public Guid[] SelectedCalendars
        {
            get
            {
                Queue<Guid> q = new Queue<Guid>();
                var path = String.Format("user[@id=\"{0}\"]/selectedCalendars/calendar/@id", AisUserId);
                foreach (XmlAttribute item in element.SelectNodes(path))
                {
                    q.Enqueue(new Guid(item.Value));
                }
                return q.ToArray();
            }
            set
            {
                XmlElement selectedCalendarsElement = element.OwnerDocument.CreateElement("selectedCalendars");
                foreach (var calendarId in value)
                {
                    XmlElement node = element.OwnerDocument.CreateElement("calendar");
                    node.SetAttribute("id", calendarId.ToString());
                    selectedCalendarsElement.AppendChild(node);
                }
                var machineElement = getUserElement(element, AisUserId);
                XmlElement selectedCallendarsElement;
                // Removes every selectedCalendars child before appending the new list, so exactly
                // one list remains, at the end of the user element.
                while ((selectedCallendarsElement = machineElement["selectedCalendars"]) != null)
                {
                    machineElement.RemoveChild(selectedCallendarsElement);
                }
                machineElement.AppendChild(selectedCalendarsElement);
            }
        }

        /// <summary>
        /// vyber volne casoveho bloku na zakladne predtypovania/pouzitia
        /// tj ak zmenime vyber volneho casoveho bloku na napr ordinacne hodiny,
        /// budu, ordinacne hodiny vyhľadávane tým spôsobom,
        /// že sa pri aktualizácii vyhľadaného typu času vyberie posledný uložený čas.
        /// </summary>
        public Guid? SelectedFreeTimeBlockID
        {
            // Guid kept next to SelectedActivityID in the selectedTypes element at user level.
            get
            {
                return getValue<Guid>("/selectedTypes/@selectedFreeTimeBlockID", null, true);
            }
            set
            {
                setValue("selectedTypes", "selectedFreeTimeBlockID", value, null, true);
            }
        }

        /// <summary>
        /// vyhleadane volne casove bloky kombinovo
        /// </summary>
        public Guid[] SelectedFreeTimeBlocks
        {
            // Ids read from item elements, not calendar elements, under
            // user[@id]/selectedFreeTimeBlocks.
            get
            {
                Queue<Guid> q = new Queue<Guid>();
                var path = String.Format("user[@id=\"{0}\"]/selectedFreeTimeBlocks/item/@id", AisUserId);
                foreach (XmlAttribute item in element.SelectNodes(path))
                {
                    q.Enqueue(new Guid(item.Value));
                }
                return q.ToArray();
            }
            set
            {
                XmlElement selFreeTimeBlocksElement = element.OwnerDocument.CreateElement("selectedFreeTimeBlocks");
                foreach (var freeTimeId in value)
                {
                    XmlElement node = element.OwnerDocument.CreateElement("item");
                    node.SetAttribute("id", freeTimeId.ToString());
                    selFreeTimeBlocksElement.AppendChild(node);
                }
                var machineElement = getUserElement(element, AisUserId);
                // Replaces the first existing list in place, or appends it when there is none, as
                // ActiveCalendars does.
                XmlElement selectedFreeTimeBlocksElement = machineElement.SelectSingleNode("selectedFreeTimeBlocks") as XmlElement;
                if (selectedFreeTimeBlocksElement != null)
                {
                    machineElement.ReplaceChild(selFreeTimeBlocksElement, selectedFreeTimeBlocksElement);
                }
                else
                {
                    machineElement.AppendChild(selFreeTimeBlocksElement);
                }
            }
        }

        /// <summary>
        /// Stored in global/emailMessageServiceForChDate, an element that none of the template
        /// properties use.
        /// </summary>
        public bool? SendEmailAfterChDate
        {
            get
            {
                return getValueFromGlobalElement<bool>("/emailMessageServiceForChDate/@sendEmailAfterChDate");
            }
            set
            {
                setValueToGlobalNode("emailMessageServiceForChDate", "sendEmailAfterChDate", value);
            }
        }

        public bool? SendEmailAfterSave
        {
            get
            {
                return getValueFromGlobalElement<bool>("/emailMessageService/@sendEmailAfterSave");
            }
            set
            {
                setValueToGlobalNode("emailMessageService", "sendEmailAfterSave", value);
            }
        }

        /// <summary>
        /// Shared flag in the date-change SMS element, stored as sendSmsAfterChDate.
        /// </summary>
        public bool? SendSmsAfterChDate
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForChDate/@sendSmsAfterChDate");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForChDate", "sendSmsAfterChDate", value);
            }
        }

        public bool? SendSmsAfterSave
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageService/@sendSmsAfterSave");
            }
            set
            {
                setValueToGlobalNode("shortMessageService", "sendSmsAfterSave", value);
            }
        }

        /// <summary>
        /// Shared flag in the storno SMS element; getValueFromGlobalElement returns null when it is
        /// absent.
        /// </summary>
        public bool? SendSmsAfterStorno
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForStorno/@sendSmsAfterStorno");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForStorno", "sendSmsAfterStorno", value);
            }
        }

        /// <summary>
        /// IP serveru, na ktorom pobezi server life klient
        /// </summary>
        public string ServerLifeClientServer
        {
            // Read-only value. It is null when the serverLifeClient element is absent, and an
            // empty string when the element exists without a value attribute; IsServerLifeClient
            // treats both as false.
            get
            {
                string result = null;

                XmlElement overridenConfig = element.SelectSingleNode("server/serverAppSettings/serverLifeClient") as XmlElement;

                if (overridenConfig != null)
                {
                    result = overridenConfig.GetAttribute("value");
                }

                return result;
            }
        }

        /// <summary>
        /// typ ServerLifeClienta
        /// </summary>
        public string ServerLifeClientType
        {
            // Read-only; same null and empty-string rules as ServerLifeClientServer, applied to
            // serverLifeClientType.
            get
            {
                string result = null;

                XmlElement overridenConfig = element.SelectSingleNode("server/serverAppSettings/serverLifeClientType") as XmlElement;

                if (overridenConfig != null)
                {
                    result = overridenConfig.GetAttribute("value");
                }

                return result;
            }
        }

        /// <summary>
        /// User-level appointmentForm flag with a machine fallback on read.
        /// </summary>
        public bool? ShowActivityByCategory
        {
            get
            {
                return getValue<bool>("/appointmentForm/@showActivityByCategory", null, true);
            }
            set
            {
                setValue("appointmentForm", "showActivityByCategory", value, null, true);
            }
        }

        public bool? ShowForeignDataInUserCalendar
        {
            get
            {
                return getValue<bool>("/calendarControl/@ShowForeignDataInUserCalendar", null, true);
            }
            set
            {
                setValue("calendarControl", "ShowForeignDataInUserCalendar", value, null, true);
            }
        }

        public bool? ShowPatientActivityCount
        {
            get
            {
                return getValue<bool>("/appointmentForm/@showPatientActivityCount", null, true);
            }
            set
            {
                setValue("appointmentForm", "showPatientActivityCount", value, null, true);
            }
        }

        /// <summary>
        /// Shared flag under global/shortMessageServiceForChDate, separate from the general and
        /// storno smsAutoGenerate attributes.
        /// </summary>
        public bool? SmsForChDateAutoGenerate
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForChDate/@smsAutoGenerate");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForChDate", "smsAutoGenerate", value);
            }
        }

        /// <summary>
        /// Activity names for date-change SMS, read from the name attribute of each child, with ""
        /// when the attribute is missing.
        /// </summary>
        public string[] SmsForChDateSelectedActivities
        {
            get
            {
                Queue<string> q = new Queue<string>();
                // GetGlobalShortMessageServiceForChDateNode appends the service element under an
                // existing global element if it is missing, so even this read can add an empty
                // element.
                var selActNode = GetGlobalShortMessageServiceForChDateNode().SelectSingleNode("selectedActivities");
                if (selActNode != null)
                {
                    // Every child is cast to XmlElement; a comment or text child here would make
                    // the cast throw.
                    foreach (XmlElement item in selActNode.ChildNodes)
                    {
                        q.Enqueue(item.GetAttribute("name"));
                    }
                }
                return q.ToArray();
            }
            set
            {
                // A null value is ignored. Otherwise the first selectedActivities list is removed
                // and the rebuilt one is appended at the end of the service element.
                if (value != null)
                {
                    var smsNode = GetGlobalShortMessageServiceForChDateNode();

                    XmlElement smsSelectedAct = Element.OwnerDocument.CreateElement("selectedActivities");
                    foreach (var label in value)
                    {
                        XmlElement node = Element.OwnerDocument.CreateElement("activity");
                        node.SetAttribute("name", label);
                        smsSelectedAct.AppendChild(node);
                    }
                    var selectedActNode = smsNode.SelectSingleNode("selectedActivities");
                    if (selectedActNode != null)
                    {
                        smsNode.RemoveChild(selectedActNode);
                    }
                    smsNode.AppendChild(smsSelectedAct);
                }
            }
        }

        public bool? SmsForChDateTemplateAlwaysSelect
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForChDate/@smsTemplateAlwaysSelect");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForChDate", "smsTemplateAlwaysSelect", value);
            }
        }

        public bool? SmsForStornoAutoGenerate
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForStorno/@smsAutoGenerate");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForStorno", "smsAutoGenerate", value);
            }
        }

        /// <summary>
        /// Storno counterpart of SmsForChDateSelectedActivities, with the same create-on-read
        /// behaviour of its node getter.
        /// </summary>
        public string[] SmsForStornoSelectedActivities
        {
            get
            {
                Queue<string> q = new Queue<string>();
                var selActNode = GetGlobalShortMessageServiceForStornoNode().SelectSingleNode("selectedActivities");
                if (selActNode != null)
                {
                    foreach (XmlElement item in selActNode.ChildNodes)
                    {
                        q.Enqueue(item.GetAttribute("name"));
                    }
                }
                return q.ToArray();
            }
            set
            {
                if (value != null)
                {
                    var smsNode = GetGlobalShortMessageServiceForStornoNode();

                    XmlElement smsSelectedAct = Element.OwnerDocument.CreateElement("selectedActivities");
                    foreach (var label in value)
                    {
                        XmlElement node = Element.OwnerDocument.CreateElement("activity");
                        node.SetAttribute("name", label);
                        smsSelectedAct.AppendChild(node);
                    }
                    var selectedActNode = smsNode.SelectSingleNode("selectedActivities");
                    if (selectedActNode != null)
                    {
                        smsNode.RemoveChild(selectedActNode);
                    }
                    smsNode.AppendChild(smsSelectedAct);
                }
            }
        }

        public bool? SmsForStornoTemplateAlwaysSelect
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForStorno/@smsTemplateAlwaysSelect");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForStorno", "smsTemplateAlwaysSelect", value);
            }
        }

        /// <summary>
        /// General SMS auto mode. SmsInAutoModeForReminder falls back to this attribute when its
        /// own is absent.
        /// </summary>
        public bool? SmsInAutoMode
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageService/@smsInAutoMode");
            }
            set
            {
                setValueToGlobalNode("shortMessageService", "smsInAutoMode", value);
            }
        }

        public bool? SmsInAutoModeAfterChDate
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForChDate/@smsInAutoMode");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForChDate", "smsInAutoMode", value);
            }
        }

        public bool? SmsInAutoModeAfterStorno
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageServiceForStorno/@smsInAutoMode");
            }
            set
            {
                setValueToGlobalNode("shortMessageServiceForStorno", "smsInAutoMode", value);
            }
        }

        public bool? SmsInAutoModeForReminder
        {
            get
            {
                // The reminder-specific attribute wins. If it is absent and the general one is
                // "True", the result is true; if both are absent, the result is null.
                var result = getValueFromGlobalElement<bool>("/shortMessageServiceForReminder/@smsInAutoMode");
                if (result == null)
                    result = getValueFromGlobalElement<bool>("/shortMessageService/@smsInAutoMode");

                return result;
            }
            // Writes only the reminder attribute, so setting null makes later reads fall back to
            // the general flag again.
            set
            {
                setValueToGlobalNode("shortMessageServiceForReminder", "smsInAutoMode", value);
            }
        }

        /// <summary>
        /// Reminder calendar ids from global/shortMessageServiceForReminder/selectedCalendars. The
        /// node getter creates that service element if it is missing.
        /// </summary>
        public Guid[] SmsSelectedCalendarsForReminder
        {
            get
            {
                Queue<Guid> q = new Queue<Guid>();
                var selCalNode = GetGlobalShortMessageServiceForReminderNode().SelectSingleNode("selectedCalendars");
                if (selCalNode != null)
                {
                    foreach (XmlElement item in selCalNode.ChildNodes)
                    {
                        // The id attribute of every child must be a valid Guid; an empty or
                        // malformed one makes new Guid throw.
                        q.Enqueue(new Guid(item.GetAttribute("id")));
                    }
                }
                return q.ToArray();
            }
            set
            {
                if (value != null)
                {
                    var smsNode = GetGlobalShortMessageServiceForReminderNode();

                    XmlElement smsSelectedCal = Element.OwnerDocument.CreateElement("selectedCalendars");
                    foreach (var calendar in value)
                    {
                        XmlElement node = Element.OwnerDocument.CreateElement("calendar");
                        node.SetAttribute("id", calendar.ToString());
                        smsSelectedCal.AppendChild(node);
                    }
                    var selectedActNode = smsNode.SelectSingleNode("selectedCalendars");
                    if (selectedActNode != null)
                    {
                        smsNode.RemoveChild(selectedActNode);
                    }
                    smsNode.AppendChild(smsSelectedCal);
                }
            }
        }

        /// <summary>
        /// Activity names for the general SMS service, read from the same element that holds its
        /// templates.
        /// </summary>
        public string[] SmsSelectedActivities
        {
            get
            {
                Queue<string> q = new Queue<string>();
                var selActNode = GetGlobalShortMessageServiceNode().SelectSingleNode("selectedActivities");
                if (selActNode != null)
                {
                    foreach (XmlElement item in selActNode.ChildNodes)
                    {
                        q.Enqueue(item.GetAttribute("name"));
                    }
                }
                return q.ToArray();
            }
            set
            {
                if (value != null)
                {
                    var smsNode = GetGlobalShortMessageServiceNode();

                    XmlElement smsSelectedAct = Element.OwnerDocument.CreateElement("selectedActivities");
                    foreach (var label in value)
                    {
                        XmlElement node = Element.OwnerDocument.CreateElement("activity");
                        node.SetAttribute("name", label);
                        smsSelectedAct.AppendChild(node);
                    }
                    var selectedActNode = smsNode.SelectSingleNode("selectedActivities");
                    if (selectedActNode != null)
                    {
                        smsNode.RemoveChild(selectedActNode);
                    }
                    smsNode.AppendChild(smsSelectedAct);
                }
            }
        }

        public bool? SmsTemplateAlwaysSelect
        {
            get
            {
                return getValueFromGlobalElement<bool>("/shortMessageService/@smsTemplateAlwaysSelect");
            }
            set
            {
                setValueToGlobalNode("shortMessageService", "smsTemplateAlwaysSelect", value);
            }
        }

        /// <summary>
        /// Integer text size kept in the enviroment element at user level.
        /// </summary>
        public int? StyleTextSize
        {
            get
            {
                return getValue<int>("/enviroment/@styleTextSize", null, true);
            }
            set
            {
                setValue("enviroment", "styleTextSize", value, null, true);
            }
        }

        /// <summary>
        /// Guid of the top calendar, in selectedTypes at user level, stored in "D" form.
        /// </summary>
        public Guid? TopSelectedCalendar
        {
            get
            {
                return getValue<Guid>("/selectedTypes/@topSelectedCalendar", null, true);
            }
            set
            {
                setValue("selectedTypes", "topSelectedCalendar", value, null, true);
            }
        }

        public DateTime? UploadedConfigurationOutOfDateLastMessageboxShown
        {
            get
            {
                // A DateTime round-trips through the invariant "MM/dd/yyyy HH:mm:ss" form that
                // Convert.ToString produces, so fractional seconds and the DateTimeKind are not
                // kept.
                return getValue<DateTime>("/timekeeper/@eservicesUploadReminder", null, true);
            }
            set
            {
                setValue("timekeeper", "eservicesUploadReminder", value, null, true);
            }
        }

        public bool? ViewByDate
        {
            get
            {
                return getValue<bool>("/calendarControl/@viewByDate", null, true);
            }
            set
            {
                setValue("calendarControl", "viewByDate", value, null, true);
            }
        }

        public bool? ViewDaysVertical
        {
            get
            {
                return getValue<bool>("/calendarControl/@viewDaysVertical", null, true);
            }
            set
            {
                setValue("calendarControl", "viewDaysVertical", value, null, true);
            }
        }

        public int? ViewHourMax
        {
            get
            {
                return getValue<int>("/calendarControl/@viewHourMax", null, true);
            }
            set
            {
                setValue("calendarControl", "viewHourMax", value, null, true);
            }
        }

        public int? ViewHourMin
        {
            get
            {
                return getValue<int>("/calendarControl/@viewHourMin", null, true);
            }
            set
            {
                setValue("calendarControl", "viewHourMin", value, null, true);
            }
        }

        public TimeSpan? ViewTopTime
        {
            get
            {
                // Unlike the other calendarControl settings, no userGlobal argument is passed, so
                // both read and write use the machine level only. Only the exact "hh:mm" form
                // parses: "07:30" gives 7 h 30 min, and "7:30" throws.
                return getValue<TimeSpan>("/calendarControl/@viewTopTime", a => TimeSpan.ParseExact(a, "hh\\:mm", CultureInfo.InvariantCulture));
            }
            set
            {
                // The converter formats the value as "hh:mm", so seconds and whole days are not
                // stored.
                setValue<TimeSpan>("calendarControl", "viewTopTime", value, t => t.ToString("hh\\:mm", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Window bounds are machine-level doubles, written with the invariant culture so that the
        /// stored text does not depend on locale.
        /// </summary>
        public double? WindowX1
        {
            get
            {
                return getValue<double>("/window/@x1", null, false);
            }
            set
            {
                setValue("window", "x1", value, null, false);
            }
        }

        public double? WindowX2
        {
            get
            {
                return getValue<double>("/window/@x2", null, false);
            }
            set
            {
                setValue("window", "x2", value, null, false);
            }
        }

        public double? WindowY1
        {
            get
            {
                return getValue<double>("/window/@y1", null, false);
            }
            set
            {
                setValue("window", "y1", value, null, false);
            }
        }

        public double? WindowY2
        {
            get
            {
                return getValue<double>("/window/@y2", null, false);
            }
            set
            {
                setValue("window", "y2", value, null, false);
            }
        }
        /// <summary>
        /// User-level calendarControl flag, read with a machine fallback like its neighbours.
        /// </summary>
        public bool? WorkingTimeOnly
        {
            get
            {
                return getValue<bool>("/calendarControl/@workingTimeOnly", null, true);
            }
            set
            {
                setValue("calendarControl", "workingTimeOnly", value, null, true);
            }
        }

        /// <summary>
        /// Lookup only: it returns null when the element is missing, unlike the SMS node getters
        /// below, which create their element.
        /// </summary>
        public XmlElement GetGlobalemailMessageServiceNode()
        {
            return element.SelectSingleNode("global/emailMessageService") as XmlElement;
        }

        /// <summary>
        /// Finds or creates the service element under an existing global element; a newly created
        /// one is appended and stays in the tree after the call.
        /// </summary>
        public XmlElement GetGlobalShortMessageServiceForChDateNode()
        {
            XmlElement smsNode = null;
            smsNode = element.SelectSingleNode("global/shortMessageServiceForChDate") as XmlElement;
            if (smsNode == null)
            {
                // The new element is added only under an existing global element; this method does
                // not create global.
                smsNode = element.OwnerDocument.CreateElement("shortMessageServiceForChDate");
                (element.SelectSingleNode("global") as XmlElement).AppendChild(smsNode);
            }

            return smsNode;
        }

        public XmlElement GetGlobalShortMessageServiceForStornoNode()
        {
            XmlElement smsNode = null;
            smsNode = element.SelectSingleNode("global/shortMessageServiceForStorno") as XmlElement;
            if (smsNode == null)
            {
                smsNode = element.OwnerDocument.CreateElement("shortMessageServiceForStorno");
                (element.SelectSingleNode("global") as XmlElement).AppendChild(smsNode);
            }

            return smsNode;
        }

        public XmlElement GetGlobalShortMessageServiceNode()
        {
            XmlElement smsNode = null;
            smsNode = element.SelectSingleNode("global/shortMessageService") as XmlElement;
            if (smsNode == null)
            {
                smsNode = element.OwnerDocument.CreateElement("shortMessageService");
                (element.SelectSingleNode("global") as XmlElement).AppendChild(smsNode);
            }

            return smsNode;
        }

        public XmlElement GetGlobalShortMessageServiceForReminderNode()
        {
            XmlElement smsNode = null;
            smsNode = element.SelectSingleNode("global/shortMessageServiceForReminder") as XmlElement;
            if (smsNode == null)
            {
                smsNode = element.OwnerDocument.CreateElement("shortMessageServiceForReminder");
                (element.SelectSingleNode("global") as XmlElement).AppendChild(smsNode);
            }

            return smsNode;
        }

        /// <summary>
        /// Finds or creates global/&lt;name&gt;, creating global as well when needed. Only the
        /// first matching child counts. It is static, so callers pass the root explicitly.
        /// </summary>
        internal static XmlElement getGlobalChildElement(XmlElement element, string globalElemChildName)
        {
            XmlElement elementSearch = element.SelectSingleNode("global/" + globalElemChildName) as XmlElement;
            if (elementSearch == null)
            {
                XmlElement config = element.SelectSingleNode("global") as XmlElement;
                if (config == null)
                {
                    // A freshly created global element is detached until it is appended to element
                    // below.
                    config = element.OwnerDocument.CreateElement("global");
                }
                elementSearch = element.OwnerDocument.CreateElement(globalElemChildName);
                config.AppendChild(elementSearch);
                // If global already existed, AppendChild moves it to the end of element rather
                // than duplicating it, because a node that is already in the tree is removed from
                // its old place first.
                element.AppendChild(config);
            }
            return elementSearch;
        }

        /// <summary>
        /// Returns the &lt;machine&gt; for computerName below the user's element, creating the user
        /// and machine nodes as needed. computerName goes into a double-quoted XPath literal.
        /// </summary>
        internal static XmlElement getMachineElement(XmlElement element, string aisUserId, string computerName)
        {
            var userElement = getUserElement(element, aisUserId);
            var path = String.Format("machine[@name=\"{0}\"]", computerName);
            XmlElement machineElement = userElement.SelectSingleNode(path) as XmlElement;
            if (machineElement == null)
            {
                XmlElement node = userElement.OwnerDocument.CreateElement("machine");
                node.SetAttribute("name", computerName);
                machineElement = (XmlElement)userElement.AppendChild(node);
            }

            return machineElement;
        }

        /// <summary>
        /// Finds or creates &lt;user id="…"&gt; directly below the root. A new one is appended as
        /// the root's last child, and only the first match counts when ids repeat.
        /// </summary>
        internal static XmlElement getUserElement(XmlElement element, string aisUserId)
        {
            var path = String.Format("user[@id=\"{0}\"]", aisUserId);
            var userElement = element.SelectSingleNode(path) as XmlElement;
            if (userElement == null)
            {
                XmlElement node = element.OwnerDocument.CreateElement("user");
                node.SetAttribute("id", aisUserId);
                userElement = (XmlElement)element.AppendChild(node);
            }

            return userElement;
        }

        string getSmsGlobalString(string param)
        {
            var result = default(string);
            var path = "global" + param;
            var value = element.SelectSingleNode(path) as XmlAttribute;
            if (value != null)
            {
                result = value.Value;
            }
            return result;
        }

        string getUserGlobalString(string param)
        {
            var result = default(string);
            var path = String.Format("user[@id=\"{0}\"]{1}", AisUserId, param);
            var value = element.SelectSingleNode(path) as XmlAttribute;
            if (value != null)
            {
                result = value.Value;
            }
            return result;
        }

        string getUserMachineString(string param)
        {
            var result = default(string);
            var path = String.Format("user[@id=\"{0}\"]/machine[@name=\"{1}\"]{2}", AisUserId, ComputerName, param);
            var value = element.SelectSingleNode(path) as XmlAttribute;
            if (value != null)
            {
                result = value.Value;
            }
            return result;
        }

        /// <summary>
        /// Resolves the stored text, then converts it. A supplied converter is used as is. A Guid
        /// goes through Guid.Parse. Other types go through Convert.ChangeType with the invariant
        /// culture: "1.5" becomes 1.5 and "True" becomes true. Conversion failures propagate;
        /// missing text gives null.
        /// </summary>
        T? getValue<T>(string param, Converter<string, T> convert = null, bool userGlobal = false) where T : struct
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ConfigWrapper.getUserMachineValue|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), typeof(T).Name, param));

            T? result = default(T?);
            string value = null;
            // With userGlobal, any text at user level wins, even an empty string, which then fails
            // conversion instead of falling back to the machine value.
            if (userGlobal)
            {
                value = getUserGlobalString(param);
                if (value == null)
                {
                    value = getUserMachineString(param);
                }
            }
            else
            {
                value = getUserMachineString(param);
            }

            if (value != null)
            {
                if (convert == null)
                {
                    // Convert.ChangeType has no conversion from string to Guid, so Guid needs its
                    // own branch.
                    if (typeof(T).Equals(typeof(Guid)))
                        result = (T)(object)Guid.Parse(value);
                    else
                        result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }

                else
                {
                    result = convert(value);
                }
            }
            else
            {
                result = null;
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ConfigWrapper.getUserMachineValue|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));

            return result;
        }

        /// <summary>
        /// Reads a shared attribute under global and converts it: a Guid via Guid.Parse, a TimeSpan
        /// via one of two exact patterns, and anything else via Convert.ChangeType with the
        /// invariant culture. Missing text gives null; bad text throws.
        /// </summary>
        T? getValueFromGlobalElement<T>(string param) where T : struct
        {
            T? result = default(T?);
            var value = getSmsGlobalString(param);
            if (value != null)
            {
                if (typeof(T).Equals(typeof(Guid)))
                    result = (T)(object)Guid.Parse(value);
                else if (typeof(T).Equals(typeof(TimeSpan)))
                {
                    try
                    {
                        // A dot selects the pattern with days: "1.02:30" gives 1 day 2 h 30 min,
                        // and "02:30" gives 2 h 30 min. Seconds are not accepted by either
                        // pattern.
                        if (value.Contains("."))
                        {
                            result = (T)(object)TimeSpan.ParseExact(value, "d\\.hh\\:mm", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            result = (T)(object)TimeSpan.ParseExact(value, "hh\\:mm", CultureInfo.InvariantCulture);
                        }
                    }
                    catch (FormatException)
                    {
                        // The exception is rethrown unchanged, so that EmailAlarmRemindTime can
                        // catch it and retry the text as a whole number of hours.
                        throw;
                    }
                }
                else
                    result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                result = default(T?);
            }
            return result;
        }

        /// <summary>
        /// Finds or creates global/&lt;subElementName&gt; in the same way as getGlobalChildElement,
        /// then sets the attribute, or removes it for null.
        /// </summary>
        void setGlobalString(string subElementName, string param, string value)
        {
            XmlElement xElement = element.SelectSingleNode("global/" + subElementName) as XmlElement;
            if (xElement == null)
            {
                XmlElement config = element.SelectSingleNode("global") as XmlElement;
                if (config == null)
                {
                    config = element.OwnerDocument.CreateElement("global");
                }

                xElement = element.OwnerDocument.CreateElement(subElementName);
                config.AppendChild(xElement);
                // As in getGlobalChildElement, re-appending an existing global moves it to be the
                // root's last child.
                element.AppendChild(config);
            }
            if (value != null)
            {
                xElement.SetAttribute(param, value);
            }
            else
            {
                xElement.RemoveAttribute(param);
            }
        }

        /// <summary>
        /// Machine-level monitor coordinate, with no converter.
        /// </summary>
        void setMonitorWorkingArea(string param, double? value)
        {
            setValue("monitor", param, value, null, false);
        }

        /// <summary>
        /// Writes at user level only: it finds or creates &lt;subElementName&gt; under the user
        /// element, then sets the attribute or, for null, removes it. RemoveAttribute on a missing
        /// attribute does nothing.
        /// </summary>
        void setUserGlobalString(string subElementName, string param, string value)
        {
            var userElement = getUserElement(element, AisUserId);
            XmlElement xElement = userElement.SelectSingleNode(subElementName) as XmlElement;
            if (xElement == null)
            {
                XmlElement node = userElement.OwnerDocument.CreateElement(subElementName);
                xElement = (XmlElement)userElement.AppendChild(node);
            }
            if (value != null)
            {
                xElement.SetAttribute(param, value);
            }
            else
            {
                xElement.RemoveAttribute(param);
            }
        }

        void setUserMachineString(string subElementName, string param, string value)
        {
            var machineElement = getMachineElement(element, AisUserId, ComputerName);
            XmlElement xElement = machineElement.SelectSingleNode(subElementName) as XmlElement;
            if (xElement == null)
            {
                XmlElement node = machineElement.OwnerDocument.CreateElement(subElementName);
                xElement = (XmlElement)machineElement.AppendChild(node);
            }
            if (value != null)
            {
                xElement.SetAttribute(param, value);
            }
            else
            {
                xElement.RemoveAttribute(param);
            }
        }

        /// <summary>
        /// Turns value into text and stores it at user level when userGlobal is true, otherwise at
        /// machine level. A null value removes the attribute, so a later getValue returns null, or,
        /// at user level, falls through to any machine value.
        /// </summary>
        void setValue<T>(string subElementName, string param, T? value, Converter<T, string> convert = null, bool userGlobal = false) where T : struct
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ConfigWrapper.setValue|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), typeof(T).Name, subElementName, param));

            if (value != null)
            {
                string v = null;
                if (value != null)
                {
                    if (convert != null)
                    {
                        // For a Guid the converter is bypassed and value.ToString() gives the "D"
                        // form.
                        if (typeof(T).Equals(typeof(Guid)))
                            v = value.ToString();
                        else
                            v = convert(value.Value);
                    }
                    else
                    {
                        // With the invariant culture, true becomes "True", 1.5 becomes "1.5", and
                        // a Guid becomes its "D" form; these are the forms getValue parses back.
                        v = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                    }

                }
                if (userGlobal)
                {
                    setUserGlobalString(subElementName, param, v);
                }
                else
                {
                    setUserMachineString(subElementName, param, v);
                }
            }
            else
            {   // ak do hashmapy nastavujeme null, tak tento zaznam treba zmazat
                // Removing the attribute still creates the sub-element if it is absent and leaves
                // it in place, possibly empty.
                if (userGlobal)
                {
                    setUserGlobalString(subElementName, param, null);
                }
                else
                {
                    setUserMachineString(subElementName, param, null);
                }
            }


            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ConfigWrapper.setValue|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Writes a shared attribute under global/&lt;subElementName&gt; via setGlobalString,
        /// formatting a TimeSpan as minutes-precision text and anything else with Convert.ToString
        /// and the invariant culture. A null value removes the attribute.
        /// </summary>
        void setValueToGlobalNode<T>(string subElementName, string param, T? value) where T : struct
        {
            if (value != null)
            {
                string v = null;
                if (value.Value is TimeSpan)
                {
                    // The day count decides the pattern: 1 day 2 h becomes "1.02:00", and 2 h 30
                    // min becomes "02:30". Seconds are dropped, and getValueFromGlobalElement
                    // reads both forms back.
                    if (((TimeSpan)(object)value.Value).Days > 0)
                    {
                        v = ((TimeSpan)(object)value.Value).ToString("d\\.hh\\:mm", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        v = ((TimeSpan)(object)value.Value).ToString("hh\\:mm", CultureInfo.InvariantCulture);
                    }
                    setGlobalString(subElementName, param, v);
                }
                else
                {
                    // Non-TimeSpan values use the invariant culture: true becomes "True", 3
                    // becomes "3", and a Guid becomes its "D" form, which Guid.Parse reads back.
                    v = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                    setGlobalString(subElementName, param, v);
                }
            }
            else
            {
                setGlobalString(subElementName, param, null);
            }
        }
        #endregion


    }
}
