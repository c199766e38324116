/*
 * Keeps configuration values in a local ConfigWrapper and forwards changes to a server as
 * ConfigPart records, so readers get values at once while writes also reach the server. Most
 * setters compare the new value with the one inner holds. When they differ, the setter pushes a
 * ConfigPart onto a subject and then stores the value in inner; the part carries a property name,
 * a location key, a sub-element path and a parameter name. The constructor subscribes to that
 * subject through BufferWithTimeout with a 100 ms window and keeps only the last part per property
 * name in each batch. It then passes the batch to the server's SetConfigPart in one call.
 * Template-collection setters also rebuild an XML node taken from inner and send that node as the
 * part's value. Dispose ends the subscription; setters called afterwards still update inner.
 */
using EbookingContract;
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Reactive.Subjects;


namespace EBooking
{
    /// <summary>
    /// One instance serves every listed config interface, so all consumers share one inner store
    /// and one subject. A value set through one interface is visible through the others at once,
    /// while the server sees it only after the batch it falls into is flushed.
    /// </summary>
    public class ConfigWrapperNew :
        IConfig,
        cz.valvivex.com.EBooking.IAppointmentConfig,
        IEmessageConfig,
        IEmailConfig,
        IHelpSupportInfo,
        IMainWindowStateConfig,
        eMessage.IEMessageManagerConfig,
        IG2LicenceConfig,
        IDisposable
    {
        public readonly string AisUserId;
        public readonly string ComputerName;
        /// <summary>
        /// The single channel for outgoing changes. Setters call OnNext on whatever thread they run
        /// on, and the subscription built in the constructor is the only observer.
        /// </summary>
        private ISubject<ConfigPart> configPartSubject;
        /// <summary>
        /// Kept so Dispose can detach the batching pipeline; it is set to null once disposed, so a
        /// second Dispose only traces.
        /// </summary>
        private IDisposable configPartSubjectSubscription;
        /// <summary>
        /// The configuration element given to the constructor, exposed unchanged through Element.
        /// inner is built from the same element.
        /// </summary>
        private XmlElement element;
        /// <summary>
        /// The local store behind every getter, so reads never wait for the server. Setters write
        /// here after publishing, or before publishing in the string-array setters.
        /// </summary>
        private ConfigWrapper inner;
        /// <summary>
        /// Receives each deduplicated batch through SetConfigPart. The call's result is not used.
        /// </summary>
        private IDataManagerServerConfigAsync server;

        /// <summary>
        /// inner must exist before any setter runs, and the subscription must exist before the
        /// first OnNext, or early parts would reach a subject with no observer. uConfXml is only
        /// handed on to inner.
        /// </summary>
        public ConfigWrapperNew(IDataManagerServerConfigAsync server, XmlElement configElement, string aisUserId, string computerName, XmlElement uConfXml = null)
        {
            // Entry trace, written only when the switch is enabled. The prefixes follow one
            // pattern throughout: + marks entry, - marks exit and x marks a caught exception; each
            // line carries a round-trip ("o") timestamp.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+ConfigWrapper.ConfigWrapper|{1}|{2}|{3}|{4}",
                ssIntf.DisplayName,
                DateTime.Now.ToString("o"),
                aisUserId,
                computerName,
                configElement
                ));
            this.element = configElement;
            this.server = server;
            // inner receives the same element, user id, computer name and optional extra XML, so
            // both objects start from the same configuration.
            this.inner = new ConfigWrapper(configElement, aisUserId, computerName, uConfXml);

            // Subject<T> from Rx both receives OnNext calls and serves as the observable source of
            // the pipeline below.
            this.configPartSubject = new Subject<ConfigPart>();
            // Parts are collected over a 100 ms window, so a burst of setter calls, such as window
            // coordinates during a resize, turns into one server call. Each batch arrives as a
            // ConfigPart array, since the handler reads its Length.
            this.configPartSubjectSubscription = this.configPartSubject
                .BufferWithTimeout(TimeSpan.FromMilliseconds(100))
                .Subscribe(
                configParts =>
                {
                    try
                    {
                        // Only the latest part per PropertyName survives, in the order each name
                        // first appeared. Example: [WindowX1=10, WindowY1=5, WindowX1=20] becomes
                        // [WindowX1=20, WindowY1=5]. Parts with different PropertyName strings,
                        // such as the two sent for the text size type, both survive.
                        configParts = configParts.GroupBy(cp => cp.PropertyName)
                            .Select(spgroup => spgroup.Last())
                            .ToArray();
                        // Traces the comma-joined property names of the batch before the server
                        // call.
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+configPartSubjectSubscription.Subscribe|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), configParts != null ? string.Join(",", configParts.Select(x => x.PropertyName)) : null));
                        // The whole deduplicated batch goes to the server in one call. An
                        // exception here is caught below, so one failed batch does not end the
                        // subscription and later batches are still sent.
                        this.server.SetConfigPart(configParts);
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-configPartSubjectSubscription.Subscribe|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), configParts != null ? configParts.Length : -1));
                    }
                    catch (Exception exi)
                    {
                        // Written with Trace.WriteLine, not WriteLineIf, so failures are logged
                        // even when the switch is disabled. The failed batch is not retried.
                        Trace.WriteLine(string.Format("[{0}]|xconfigPartSubjectSubscription-Subscribe|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), exi.ToString()));
                    }
                },
                ex => { valvivex.lib.ValvivexContainer.FailException(ex, "configPartSubjectSubscription", new StackTrace(true), (string[])null, (object)null); });
            // Exit trace for the constructor, carrying the user id and computer name.
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-ConfigWrapper.ConfigWrapper|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), aisUserId, computerName));


        }

        /// <summary>
        /// A Guid list whose comparison depends on order. Assigning [b, a] when [a, b] is stored
        /// counts as a change and publishes the whole new array.
        /// </summary>
        public Guid[] ActiveCalendars
        {
            get
            {
                return this.inner.ActiveCalendars;
            }
            set
            {
                if (!isGuidsArraysEquals(value, this.inner.ActiveCalendars))
                {
                    // The part refers to the caller's array itself. Publishing comes before the
                    // store, so the part describes the change even if storing in inner throws.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ActiveCalendars", ElementLocation = "user_SomeElementWithNoParameter_GuidLIst", SubElement = "activeCalendars/calendar", ParameterName = "id", Value = value });
                    this.inner.ActiveCalendars = value;
                }
            }
        }

        /// <summary>
        /// Uses the same list location key as ActiveCalendars but a different sub-element path.
        /// Because its PropertyName differs, both lists survive deduplication when they change in
        /// the same 100 ms batch.
        /// </summary>
        public Guid[] ActiveDisabledCalendars
        {
            get
            {
                return this.inner.ActiveDisabledCalendars;
            }
            set
            {
                if (!isGuidsArraysEquals(value, this.inner.ActiveDisabledCalendars))
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ActiveDisabledCalendars", ElementLocation = "user_SomeElementWithNoParameter_GuidLIst", SubElement = "activeDisabledCalendars/calendar", ParameterName = "id", Value = value });
                    this.inner.ActiveDisabledCalendars = value;
                }
            }
        }

        /// <summary>
        /// bool? comparison is lifted: a null compared with false counts as a change, so setting
        /// null over a stored false publishes a part whose Value is null.
        /// </summary>
        public bool? ActivePatientAppSummaryExpanded
        {
            get
            {
                return this.inner.ActivePatientAppSummaryExpanded;
            }
            set
            {
                if (value != this.inner.ActivePatientAppSummaryExpanded)
                {
                    // The infoPanel expansion flags share one user sub-element and differ only in
                    // ParameterName; each still has its own PropertyName, so several of them
                    // toggled together are all kept.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ActivePatientAppSummaryExpanded", ElementLocation = "user", SubElement = "infoPanel", ParameterName = "activePatientAppSummaryExpanded", Value = value });
                    this.inner.ActivePatientAppSummaryExpanded = value;
                }
            }
        }

        public bool? ActivePatientContactsExpanded
        {
            get
            {
                return this.inner.ActivePatientContactsExpanded;
            }
            set
            {
                if (value != this.inner.ActivePatientContactsExpanded)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ActivePatientContactsExpanded", ElementLocation = "user", SubElement = "infoPanel", ParameterName = "activePatientContactsExpanded", Value = value });
                    this.inner.ActivePatientContactsExpanded = value;
                }
            }
        }

        public bool? ActivePatientInfoExpanded
        {
            get
            {
                return this.inner.ActivePatientInfoExpanded;
            }
            set
            {
                if (value != this.inner.ActivePatientInfoExpanded)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ActivePatientInfoExpanded", ElementLocation = "user", SubElement = "infoPanel", ParameterName = "activePatientInfoExpanded", Value = value });
                    this.inner.ActivePatientInfoExpanded = value;
                }
            }
        }

        public bool? ActivePatientToDoTasksExpanded
        {
            get
            {
                return this.inner.ActivePatientToDoTasksExpanded;
            }
            set
            {
                if (value != this.inner.ActivePatientToDoTasksExpanded)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ActivePatientToDoTasksExpanded", ElementLocation = "user", SubElement = "infoPanel", ParameterName = "activePatientToDoTasksExpanded", Value = value });
                    this.inner.ActivePatientToDoTasksExpanded = value;
                }
            }
        }

        /// <summary>
        /// Setting this replaces the whole e-mail template set. The XML node from inner is rebuilt
        /// and sent whole, rather than one part per template.
        /// </summary>
        public XmlDocument[] AllEmailTemplates
        {
            get
            {
                return this.inner.AllEmailTemplates;
            }
            set
            {

                // Compared without regard to order (see isXmlDoccumentArrayEquals). If the set is
                // judged unchanged, no node is touched and nothing is published.
                if (!isXmlDoccumentArrayEquals(value, this.inner.AllEmailTemplates))
                {
                    // The node is edited in place, and the same node object becomes the part's
                    // Value.
                    var globalemailMessageService = this.inner.GetGlobalemailMessageServiceNode();
                    // Setting IsEmpty to true on an XML element removes all its child nodes. Here
                    // the whole node is cleared, while the SMS variants below remove only their
                    // template children.
                    globalemailMessageService.IsEmpty = true;
                    foreach (var node in value)
                    {
                        // ImportNode makes a deep copy owned by the node's document; appending a
                        // node from another XmlDocument directly would throw. Only each document's
                        // root element is imported.
                        globalemailMessageService.AppendChild(globalemailMessageService.OwnerDocument.ImportNode(node.DocumentElement, true));
                    }
                    // The global_Element location key with empty sub-element and parameter names
                    // sends the rebuilt node itself. This differs from the scalar parts, which
                    // name a single parameter.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AllEmailTemplates", ElementLocation = "global_Element", SubElement = "", ParameterName = "", Value = globalemailMessageService });
                }

                // Assigned outside the change check, so inner receives the array even when no part
                // was published.
                this.inner.AllEmailTemplates = value;
            }
        }

        /// <summary>
        /// Same rebuild as the e-mail templates, but for the change-of-date SMS node. Only existing
        /// template children are removed, so other children of the node stay.
        /// </summary>
        public XmlDocument[] AllSmsForChDateTemplates
        {
            get
            {
                return this.inner.AllSmsForChDateTemplates;
            }
            set
            {
                if (!isXmlDoccumentArrayEquals(value, this.inner.AllSmsForChDateTemplates))
                {
                    var globalshortMessageServiceForChDate = this.inner.GetGlobalShortMessageServiceForChDateNode();
                    // When the node has no content there is nothing to remove, so the removal step
                    // is skipped and new templates are appended directly.
                    if (!globalshortMessageServiceForChDate.IsEmpty)
                    {
                        // A relative path: it selects only direct child elements named template.
                        var nl = globalshortMessageServiceForChDate.SelectNodes("template");
                        if (nl != null)
                        {
                            foreach (XmlNode node in nl)
                            {
                                globalshortMessageServiceForChDate.RemoveChild(node);
                            }
                        }

                    }

                    foreach (var node in value)
                    {
                        // Each new template's root is deep-imported into the node's own document
                        // before appending, as in the e-mail setter.
                        globalshortMessageServiceForChDate.AppendChild(globalshortMessageServiceForChDate.OwnerDocument.ImportNode(node.DocumentElement, true));
                    }
                    // The published Value is the live node, not a string copy of it.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AllSmsForChDateTemplates", ElementLocation = "global_Element", SubElement = "", ParameterName = "", Value = globalshortMessageServiceForChDate });
                }

                // As with the other template sets, inner is assigned whether or not a part was
                // sent.
                this.inner.AllSmsForChDateTemplates = value;
            }
        }

        /// <summary>
        /// The cancellation-SMS counterpart of the change-of-date templates. It follows the same
        /// remove, import and publish steps on the node inner returns for that set.
        /// </summary>
        public XmlDocument[] AllSmsForStornoTemplates
        {
            get
            {
                return this.inner.AllSmsForStornoTemplates;
            }
            set
            {
                if (!isXmlDoccumentArrayEquals(value, this.inner.AllSmsForStornoTemplates))
                {
                    // Template children are removed only when the node is not empty, so
                    // non-template content under it survives the rebuild.
                    var globalshortMessageServiceForStorno = this.inner.GetGlobalShortMessageServiceForStornoNode();
                    if (!globalshortMessageServiceForStorno.IsEmpty)
                    {
                        var nl = globalshortMessageServiceForStorno.SelectNodes("template");
                        if (nl != null)
                        {
                            foreach (XmlNode node in nl)
                            {
                                globalshortMessageServiceForStorno.RemoveChild(node);
                            }
                        }

                    }

                    foreach (var node in value)
                    {
                        globalshortMessageServiceForStorno.AppendChild(globalshortMessageServiceForStorno.OwnerDocument.ImportNode(node.DocumentElement, true));
                    }
                    // Published under its own PropertyName, so a batch holding several template
                    // sets sends each rebuilt node.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AllSmsForStornoTemplates", ElementLocation = "global_Element", SubElement = "", ParameterName = "", Value = globalshortMessageServiceForStorno });
                }

                this.inner.AllSmsForStornoTemplates = value;
            }
        }

        /// <summary>
        /// The plain SMS template set, rebuilt the same way on the node from
        /// GetGlobalShortMessageServiceNode.
        /// </summary>
        public XmlDocument[] AllSmsTemplates
        {
            get
            {
                return this.inner.AllSmsTemplates;
            }
            set
            {
                if (!isXmlDoccumentArrayEquals(value, this.inner.AllSmsTemplates))
                {
                    var globalshortMessageService = this.inner.GetGlobalShortMessageServiceNode();
                    if (!globalshortMessageService.IsEmpty)
                    {
                        var nl = globalshortMessageService.SelectNodes("template");
                        if (nl != null)
                        {
                            foreach (XmlNode node in nl)
                            {
                                globalshortMessageService.RemoveChild(node);
                            }
                        }
                    }

                    foreach (var node in value)
                    {
                        globalshortMessageService.AppendChild(globalshortMessageService.OwnerDocument.ImportNode(node.DocumentElement, true));
                    }
                    // Sends the rebuilt node after all new templates have been appended, so the
                    // part reflects the complete set.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AllSmsTemplates", ElementLocation = "global_Element", SubElement = "", ParameterName = "", Value = globalshortMessageService });
                }

                this.inner.AllSmsTemplates = value;
            }
        }

        /// <summary>
        /// int? comparison: 2 against null counts as a change, and 2 against 2 publishes nothing.
        /// </summary>
        public int? AnimationMode
        {
            get
            {
                return this.inner.AnimationMode;
            }
            set
            {
                if (value != this.inner.AnimationMode)
                {
                    // Sent under the user location with the enviroment sub-element; the key
                    // strings are handed on unchanged for the server to resolve.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AnimationMode", ElementLocation = "user", SubElement = "enviroment", ParameterName = "animationMode", Value = value });
                    this.inner.AnimationMode = value;
                }

            }
        }

        /// <summary>
        /// Stored with the other appointmentForm flags; each flag has its own ParameterName within
        /// that sub-element.
        /// </summary>
        public bool? AppBubbleForm
        {
            get
            {
                return this.inner.AppBubbleForm;
            }
            set
            {
                if (value != this.inner.AppBubbleForm)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AppBubbleForm", ElementLocation = "user", SubElement = "appointmentForm", ParameterName = "appBubbleForm", Value = value });
                    this.inner.AppBubbleForm = value;
                }
            }
        }

        /// <summary>
        /// Read-only pass-through. No setter exists, so it never produces a part.
        /// </summary>
        public string AppConfigContent => this.inner.AppConfigContent;

        /// <summary>
        /// Another appointmentForm flag; the same lifted null-versus-false rule decides whether it
        /// is published.
        /// </summary>
        public bool? AppEditNoCalensFiltr
        {
            get
            {
                return this.inner.AppEditNoCalensFiltr;
            }
            set
            {
                if (value != this.inner.AppEditNoCalensFiltr)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AppEditNoCalensFiltr", ElementLocation = "user", SubElement = "appointmentForm", ParameterName = "appEditNoCalensFiltr", Value = value });
                    this.inner.AppEditNoCalensFiltr = value;
                }
            }
        }

        /// <summary>
        /// Sits with the other appointmentForm flags; unchanged values produce no part.
        /// </summary>
        public bool? ShowAppNotifyByClickDoc
        {
            get
            {
                return this.inner.ShowAppNotifyByClickDoc;
            }
            set
            {
                if (value != this.inner.ShowAppNotifyByClickDoc)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ShowAppNotifyByClickDoc", ElementLocation = "user", SubElement = "appointmentForm", ParameterName = "showAppNotifyByClickDoc", Value = value });
                    this.inner.ShowAppNotifyByClickDoc = value;
                }
            }
        }

        /// <summary>
        /// A string list whose comparison depends on order. Example: ["x","y"] against stored
        /// ["x","z"] joins to "x,y" against "x,z", so the new list is published.
        /// </summary>
        public string[] AppointmentLabel
        {
            get
            {
                return this.inner.AppointmentLabel;
            }
            set
            {
                if (!isStringArraysEquals(value, this.inner.AppointmentLabel))
                {
                    // The StringList location key with a two-step path; ParameterName names the
                    // field that each list item carries.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AppointmentLabel", ElementLocation = "user_SomeElementWithNoParameter_StringList", SubElement = "appointmentLabel/item", ParameterName = "name", Value = value });
                    this.inner.AppointmentLabel = value;
                }
            }
        }

        /// <summary>
        /// This flag has its own sub-element, and the value goes under a parameter literally called
        /// value.
        /// </summary>
        public bool? AppointmentLabelCustomizationEnabled
        {
            get
            {
                return this.inner.AppointmentLabelCustomizationEnabled;
            }
            set
            {
                if (value != this.inner.AppointmentLabelCustomizationEnabled)
                {
                    // Publish happens before the store, matching most scalar setters.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AppointmentLabelCustomizationEnabled", ElementLocation = "user", SubElement = "appointmentLabelCustomizationEnabled", ParameterName = "value", Value = value });
                    this.inner.AppointmentLabelCustomizationEnabled = value;
                }
            }
        }
        /// <summary>
        /// One of the calendarControl flags whose ParameterName keeps the property's capitalised
        /// spelling.
        /// </summary>
        public bool? AppointmentLabelForceDegreeToSuffix
        {
            get
            {
                return this.inner.AppointmentLabelForceDegreeToSuffix;
            }
            set
            {
                if (value != this.inner.AppointmentLabelForceDegreeToSuffix)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AppointmentLabelForceDegreeToSuffix", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "AppointmentLabelForceDegreeToSuffix", Value = value });
                    this.inner.AppointmentLabelForceDegreeToSuffix = value;
                }
            }
        }

        /// <summary>
        /// Same calendarControl pattern; the parameter name matches the property name exactly.
        /// </summary>
        public bool? AppointmentLabelForenameFirst
        {
            get
            {
                return this.inner.AppointmentLabelForenameFirst;
            }
            set
            {
                if (value != this.inner.AppointmentLabelForenameFirst)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AppointmentLabelForenameFirst", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "AppointmentLabelForenameFirst", Value = value });
                    this.inner.AppointmentLabelForenameFirst = value;
                }
            }
        }

        /// <summary>
        /// Sent under the global location key with shortMessageService, like the other messaging
        /// settings, rather than under user.
        /// </summary>
        public int? AutoGenerateReminderSmsDaysBefore
        {
            get
            {
                return this.inner.AutoGenerateReminderSmsDaysBefore;
            }
            set
            {
                if (value != this.inner.AutoGenerateReminderSmsDaysBefore)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AutoGenerateReminderSmsDaysBefore", ElementLocation = "global", SubElement = "shortMessageService", ParameterName = "autoGenerateReminderSmsDaysBefore", Value = value });
                    this.inner.AutoGenerateReminderSmsDaysBefore = value;
                }
            }
        }

        /// <summary>
        /// Read-only refresh interval taken from inner; nothing is published for it.
        /// </summary>
        public int? CalendarRefreshPeriodSeconds => this.inner.CalendarRefreshPeriodSeconds;

        /// <summary>
        /// One change produces two parts: the numeric size type and a derived boolean. Both have
        /// distinct PropertyNames and so survive deduplication together.
        /// </summary>
        public CalendarsPanelTextSizeTypes CalendarsPanelTextSizeType
        {
            get
            {
                return this.inner.CalendarsPanelTextSizeType;
            }
            set
            {
                if (value != this.inner.CalendarsPanelTextSizeType)
                {
                    // The enum is cast to int, so its numeric value is what the server receives.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CalendarsPanelTextSizeType", ElementLocation = "user", SubElement = "calendarsPanel", ParameterName = "textSizeType", Value = (int)value });
                    // fontMagnified is true only for Large. Example: switching from Large to any
                    // other size publishes textSizeType with the new number and fontMagnified
                    // false.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CalendarsPanelFontMagnified", ElementLocation = "user", SubElement = "calendarsPanel", ParameterName = "fontMagnified", Value = value == CalendarsPanelTextSizeTypes.Large });
                    this.inner.CalendarsPanelTextSizeType = value;
                }
            }

        }

        /// <summary>
        /// Enum stored as its int value under calendarsPanel/displNameType.
        /// </summary>
        public CalendarsPanelDisplNameTypes CalendarsPanelDisplNameType
        {
            get
            {
                return this.inner.CalendarsPanelDisplNameType;
            }
            set
            {
                if (value != this.inner.CalendarsPanelDisplNameType)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CalendarsPanelDisplNameType", ElementLocation = "user", SubElement = "calendarsPanel", ParameterName = "displNameType", Value = (int)value });
                    this.inner.CalendarsPanelDisplNameType = value;
                }
            }
        }

        /// <summary>
        /// The sort type also travels as an int, in the same calendarsPanel sub-element as the
        /// other panel settings.
        /// </summary>
        public CalendarsPanelSortTypes CalendarsPanelSortType
        {
            get
            {
                return this.inner.CalendarsPanelSortType;
            }
            set
            {
                if (value != this.inner.CalendarsPanelSortType)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CalendarsPanelSortType", ElementLocation = "user", SubElement = "calendarsPanel", ParameterName = "sortType", Value = (int)value });
                    this.inner.CalendarsPanelSortType = value;
                }
            }
        }

        /// <summary>
        /// A plain bool: there is no null state, so only a true/false flip publishes.
        /// </summary>
        public bool CalendarsGroupsSortByName
        {
            get
            {
                return this.inner.CalendarsGroupsSortByName;
            }
            set
            {
                if (value != this.inner.CalendarsGroupsSortByName)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CalendarsGroupsSortByName", ElementLocation = "user", SubElement = "calendarsGroups", ParameterName = "sortByName", Value = value });
                    this.inner.CalendarsGroupsSortByName = value;
                }
            }
        }

        /// <summary>
        /// A non-nullable flag stored in its own appForApproval sub-element.
        /// </summary>
        public bool AppForApprovalViewNoteLightVersion
        {
            get
            {
                return this.inner.AppForApprovalViewNoteLightVersion;
            }
            set
            {
                if (value != this.inner.AppForApprovalViewNoteLightVersion)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "AppForApprovalViewNoteLightVersion", ElementLocation = "user", SubElement = "appForApproval", ParameterName = "viewNoteLightVersion", Value = value });
                    this.inner.AppForApprovalViewNoteLightVersion = value;
                }
            }
        }

        /// <summary>
        /// One of two calendarMatrix settings; collapsed state and count are sent as separate
        /// parts.
        /// </summary>
        public bool? CalMatrixCollapsed
        {
            get
            {
                return this.inner.CalMatrixCollapsed;
            }
            set
            {
                if (value != this.inner.CalMatrixCollapsed)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CalMatrixCollapsed", ElementLocation = "user", SubElement = "calendarMatrix", ParameterName = "calMatrixCollapsed", Value = value });
                    this.inner.CalMatrixCollapsed = value;
                }
            }
        }

        /// <summary>
        /// An int? count; a change from null to 0 counts as a change.
        /// </summary>
        public int? CalMatrixCount
        {
            get
            {
                return this.inner.CalMatrixCount;
            }
            set
            {
                if (value != this.inner.CalMatrixCount)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CalMatrixCount", ElementLocation = "user", SubElement = "calendarMatrix", ParameterName = "calMatrixCount", Value = value });
                    this.inner.CalMatrixCount = value;
                }
            }
        }

        /// <summary>
        /// calendarControl setting; equal values, null included, are skipped.
        /// </summary>
        public int? CellsPerHour
        {
            get
            {
                return this.inner.CellsPerHour;
            }
            set
            {
                if (value != this.inner.CellsPerHour)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CellsPerHour", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "cellsPerHour", Value = value });
                    this.inner.CellsPerHour = value;
                }
            }
        }

        /// <summary>
        /// A string compared by value. It goes to the user_Machine location under assembly/client,
        /// next to the other machine-specific entries.
        /// </summary>
        public string ClientBuild
        {
            get
            {
                return this.inner.ClientBuild;
            }
            set
            {
                if (value != this.inner.ClientBuild)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ClientBuild", ElementLocation = "user_Machine", SubElement = "assembly", ParameterName = "client", Value = value });
                    this.inner.ClientBuild = value;
                }
            }
        }

        /// <summary>
        /// Global e-mail service flag.
        /// </summary>
        public bool? CreateICSFile
        {
            get
            {
                return this.inner.CreateICSFile;
            }
            set
            {
                if (value != this.inner.CreateICSFile)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "CreateICSFile", ElementLocation = "global", SubElement = "emailMessageService", ParameterName = "createICSFile", Value = value });
                    this.inner.CreateICSFile = value;
                }
            }
        }

        /// <summary>
        /// Another infoPanel expansion flag.
        /// </summary>
        public bool? DayNoteControlExpanded
        {
            get
            {
                return this.inner.DayNoteControlExpanded;
            }
            set
            {
                if (value != this.inner.DayNoteControlExpanded)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DayNoteControlExpanded", ElementLocation = "user", SubElement = "infoPanel", ParameterName = "dayNoteControlExpanded", Value = value });
                    this.inner.DayNoteControlExpanded = value;
                }
            }
        }

        /// <summary>
        /// Stored in calendarControl beside HoursPerView; each has its own part.
        /// </summary>
        public int? DaysPerView
        {
            get
            {
                return this.inner.DaysPerView;
            }
            set
            {
                if (value != this.inner.DaysPerView)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DaysPerView", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "daysPerView", Value = value });
                    this.inner.DaysPerView = value;
                }
            }
        }

        /// <summary>
        /// Sent under the calendars sub-element.
        /// </summary>
        public bool? DeactivateLoggedUserCalendar
        {
            get
            {
                return this.inner.DeactivateLoggedUserCalendar;
            }
            set
            {
                if (value != this.inner.DeactivateLoggedUserCalendar)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DeactivateLoggedUserCalendar", ElementLocation = "user", SubElement = "calendars", ParameterName = "deactivateLoggedUserCalendar", Value = value });
                    this.inner.DeactivateLoggedUserCalendar = value;
                }
            }
        }

        /// <summary>
        /// An int? stored under the user's email sub-element as defaultclient.
        /// </summary>
        public int? DefaultEmailClientType
        {
            get
            {
                return this.inner.DefaultEmailClientType;
            }
            set
            {
                if (value != this.inner.DefaultEmailClientType)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultEmailClientType", ElementLocation = "user", SubElement = "email", ParameterName = "defaultclient", Value = value });
                    this.inner.DefaultEmailClientType = value;
                }
            }
        }

        /// <summary>
        /// The root element goes to the server; the template id is handled in a separate step
        /// below.
        /// </summary>
        public XmlDocument DefaultEmailTemplate
        {
            get
            {
                return this.inner.DefaultEmailTemplate;
            }
            set
            {
                // isXmlDocummentNotEqual treats any null as a change, so even setting null over
                // null publishes a part whose Value is null.
                if (this.isXmlDocummentNotEqual(value, this.inner.DefaultEmailTemplate))
                {
                    // The global_Template location key, with the service name as sub-element.
                    // Value is the root element, or null when the document is null.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultEmailTemplate", ElementLocation = "global_Template", SubElement = "emailMessageService", ParameterName = "", Value = value?.DocumentElement });
                    this.inner.DefaultEmailTemplate = value;
                }
                // Runs whether or not the document changed. It republishes the id when inner has
                // none or when the root's id attribute text differs from the stored Guid's default
                // lowercase, hyphenated string. Example: the same id written in upper case
                // compares unequal and is published again.
                if (value != null && (!this.inner.DefaultEmailTemplateId.HasValue || value.DocumentElement.Attributes["id"].Value != this.inner.DefaultEmailTemplateId.Value.ToString()))
                {
                    var result = value.DocumentElement.Attributes["id"].Value;
                    var value1 = Guid.Empty;
                    // A text that does not parse as a Guid publishes nothing. On success, only the
                    // id part is sent; this setter assigns nothing to DefaultEmailTemplateId in
                    // inner.
                    if (Guid.TryParse(result, out value1))
                    {
                        this.setDefaultEmailTemplateId(value1);
                    }
                }

            }
        }

        /// <summary>
        /// Setting the id directly publishes through the shared helper, so it produces the same
        /// part as the id step of the template setter.
        /// </summary>
        public Guid? DefaultEmailTemplateId
        {
            get
            {
                return this.inner.DefaultEmailTemplateId;
            }
            set
            {
                if (value != this.inner.DefaultEmailTemplateId)
                {
                    // The helper only publishes; the store in inner follows on the next line.
                    this.setDefaultEmailTemplateId(value);
                    this.inner.DefaultEmailTemplateId = value;
                }
            }
        }

        /// <summary>
        /// Change-of-date SMS default template: the root goes as a global_Template part, and the id
        /// is checked separately.
        /// </summary>
        public XmlDocument DefaultSmsForChDateTemplate
        {
            get
            {
                return this.inner.DefaultSmsForChDateTemplate;
            }
            set
            {
                if (this.isXmlDocummentNotEqual(value, this.inner.DefaultSmsForChDateTemplate))
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultSmsForChDateTemplate", ElementLocation = "global_Template", SubElement = "shortMessageServiceForChDate", ParameterName = "", Value = value?.DocumentElement });
                    this.inner.DefaultSmsForChDateTemplate = value;
                }
                // Same id rule as for the e-mail default: a missing stored id or differing id text
                // triggers a publish when the attribute parses as a Guid.
                if (value != null && (!this.inner.DefaultSmsForChDateTemplateId.HasValue || value.DocumentElement.Attributes["id"].Value != this.inner.DefaultSmsForChDateTemplateId.Value.ToString()))
                {
                    var result = value.DocumentElement.Attributes["id"].Value;
                    var value1 = Guid.Empty;
                    if (Guid.TryParse(result, out value1))
                    {
                        this.setDefaultSmsForChDateTemplateId(value1);
                    }
                }
            }
        }

        /// <summary>
        /// The id path for the change-of-date default; it reuses the same helper as the template
        /// setter.
        /// </summary>
        public Guid? DefaultSmsForChDateTemplateId
        {
            get
            {
                return this.inner.DefaultSmsForChDateTemplateId;
            }
            set
            {
                if (value != this.inner.DefaultSmsForChDateTemplateId)
                {
                    this.setDefaultSmsForChDateTemplateId(value);
                    this.inner.DefaultSmsForChDateTemplateId = value;
                }
            }
        }

        /// <summary>
        /// Cancellation-SMS default template, handled like the other defaults.
        /// </summary>
        public XmlDocument DefaultSmsForStornoTemplate
        {
            get
            {
                return this.inner.DefaultSmsForStornoTemplate;
            }
            set
            {
                if (this.isXmlDocummentNotEqual(value, this.inner.DefaultSmsForStornoTemplate))
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultSmsForStornoTemplate", ElementLocation = "global_Template", SubElement = "shortMessageServiceForStorno", ParameterName = "", Value = value?.DocumentElement });
                    this.inner.DefaultSmsForStornoTemplate = value;
                }
                // Runs after the template step and independently of it, so a template judged
                // unchanged can still republish its id.
                if (value != null && (!this.inner.DefaultSmsForStornoTemplateId.HasValue || value.DocumentElement.Attributes["id"].Value != this.inner.DefaultSmsForStornoTemplateId.Value.ToString()))
                {

                    var result = value.DocumentElement.Attributes["id"].Value;
                    var value1 = Guid.Empty;
                    if (Guid.TryParse(result, out value1))
                    {
                        this.setDefaultSmsForStornoTemplateId(value1);
                    }
                }
            }
        }

        /// <summary>
        /// The direct id setter for the cancellation default.
        /// </summary>
        public Guid? DefaultSmsForStornoTemplateId
        {
            get
            {
                return this.inner.DefaultSmsForStornoTemplateId;
            }
            set
            {
                if (value != this.inner.DefaultSmsForStornoTemplateId)
                {
                    this.setDefaultSmsForStornoTemplateId(value);
                    this.inner.DefaultSmsForStornoTemplateId = value;
                }
            }
        }

        /// <summary>
        /// The plain SMS default template, with the same two-step handling of document and id.
        /// </summary>
        public XmlDocument DefaultSmsTemplate
        {
            get
            {
                return this.inner.DefaultSmsTemplate;
            }
            set
            {
                if (this.isXmlDocummentNotEqual(value, this.inner.DefaultSmsTemplate))
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultSmsTemplate", ElementLocation = "global_Template", SubElement = "shortMessageService", ParameterName = "", Value = value?.DocumentElement });
                    this.inner.DefaultSmsTemplate = value;
                }
                if (value != null && (!this.inner.DefaultSmsTemplateId.HasValue || value.DocumentElement.Attributes["id"].Value != this.inner.DefaultSmsTemplateId.Value.ToString()))
                {
                    var result = value.DocumentElement.Attributes["id"].Value;
                    var value1 = Guid.Empty;
                    if (Guid.TryParse(result, out value1))
                    {
                        this.setDefaultSmsTemplateId(value1);
                    }
                }
            }
        }

        /// <summary>
        /// The direct id setter for the plain SMS default; publishing and storing happen only on a
        /// real change.
        /// </summary>
        public Guid? DefaultSmsTemplateId
        {
            get
            {
                return this.inner.DefaultSmsTemplateId;
            }
            set
            {
                if (value != this.inner.DefaultSmsTemplateId)
                {
                    this.setDefaultSmsTemplateId(value);
                    this.inner.DefaultSmsTemplateId = value;

                }
            }
        }

        /// <summary>
        /// calendarControl flag, published only on change.
        /// </summary>
        public bool? DeleteNoteEnabled
        {
            get
            {
                return this.inner.DeleteNoteEnabled;
            }
            set
            {
                if (value != this.inner.DeleteNoteEnabled)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DeleteNoteEnabled", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "deleteNoteEnabled", Value = value });
                    this.inner.DeleteNoteEnabled = value;
                }

            }
        }

        /// <summary>
        /// Stored under the workinghours sub-element.
        /// </summary>
        public bool? DisablePreselectedActivity
        {
            get
            {
                return this.inner.DisablePreselectedActivity;
            }
            set
            {
                if (value != this.inner.DisablePreselectedActivity)
                {

                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DisablePreselectedActivity", ElementLocation = "user", SubElement = "workinghours", ParameterName = "disablePreselectedActivity", Value = value });
                    this.inner.DisablePreselectedActivity = value;
                }
            }
        }

        /// <summary>
        /// Only the publish depends on the comparison; inner is assigned on every set, including
        /// unchanged values.
        /// </summary>
        public bool? DisplayOnlySelActionWH
        {
            get
            {
                return this.inner.DisplayOnlySelActionWH;
            }
            set
            {
                if (value != this.inner.DisplayOnlySelActionWH)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DisplayOnlySelActionWH", ElementLocation = "user", SubElement = "workinghours", ParameterName = "displayOnlySelActionWH", Value = value });

                }
                // Outside the change check, so inner receives even an equal value.
                this.inner.DisplayOnlySelActionWH = value;

            }

        }


        /// <summary>
        /// calendarControl flag with the usual publish-then-store order.
        /// </summary>
        public bool? DontViewAppInCalendarCenter
        {
            get
            {
                return this.inner.DontViewAppInCalendarCenter;
            }
            set
            {
                if (value != this.inner.DontViewAppInCalendarCenter)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DontViewAppInCalendarCenter", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "dontViewAppInCalendarCenter", Value = value });
                    this.inner.DontViewAppInCalendarCenter = value;

                }
            }


        }

        /// <summary>
        /// calendarControl flag; lifted comparison means null and false are treated as different.
        /// </summary>
        public bool? DontViewCurrentTime
        {
            get
            {
                return this.inner.DontViewCurrentTime;
            }
            set
            {
                if (value != this.inner.DontViewCurrentTime)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DontViewCurrentTime", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "dontViewCurrentTime", Value = value });
                    this.inner.DontViewCurrentTime = value;

                }
            }
        }

        /// <summary>
        /// Returns the constructor's element, not inner's OriginalConfig.
        /// </summary>
        public XmlElement Element => this.element;

        /// <summary>
        /// Global e-mail flag stored as alarmAllowed.
        /// </summary>
        public bool? EmailAlarmAlowed
        {
            get
            {
                return this.inner.EmailAlarmAlowed;
            }
            set
            {
                if (value != this.inner.EmailAlarmAlowed)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "EmailAlarmAlowed", ElementLocation = "global", SubElement = "emailMessageService", ParameterName = "alarmAllowed", Value = value });
                    this.inner.EmailAlarmAlowed = value;
                }


            }
        }

        /// <summary>
        /// TimeSpan? comparison: 00:30 against 00:30 is equal, and any difference, or null against
        /// a value, publishes.
        /// </summary>
        public TimeSpan? EmailAlarmRemindTime
        {
            get
            {
                return this.inner.EmailAlarmRemindTime;
            }
            set
            {
                if (value != this.inner.EmailAlarmRemindTime)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "EmailAlarmRemindTime", ElementLocation = "global", SubElement = "emailMessageService", ParameterName = "alarmRemindTime", Value = value });
                    this.inner.EmailAlarmRemindTime = value;
                }

            }
        }

        /// <summary>
        /// Global e-mail service flag.
        /// </summary>
        public bool? EmailTemplateAlwaysSelect
        {
            get
            {
                return this.inner.EmailTemplateAlwaysSelect;
            }
            set
            {
                if (value != this.inner.EmailTemplateAlwaysSelect)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "EmailTemplateAlwaysSelect", ElementLocation = "global", SubElement = "emailMessageService", ParameterName = "emailTemplateAlwaysSelect", Value = value });
                    this.inner.EmailTemplateAlwaysSelect = value;
                }

            }
        }

        /// <summary>
        /// The eMessage values are read-only pass-throughs; no member here sends them to the
        /// server.
        /// </summary>
        public string EMessageDbId => this.inner.EMessageDbId;

        public string EMessageLogin => this.inner.EMessageLogin;

        public string EMessagePassword => this.inner.EMessagePassword;

        public string EMessagePhoneNumberMO => this.inner.EMessagePhoneNumberMO;

        public string EMessageProvider => this.inner.EMessageProvider;

        public string EMessageReceiveAllowed => this.inner.EMessageReceiveAllowed;

        public string EMessageReceiveNotification => this.inner.EMessageReceiveNotification;

        public string EMessageSMSData => this.inner.EMessageSMSData;

        public string EMessageUrl => this.inner.EMessageUrl;

        /// <summary>
        /// calendarControl flag.
        /// </summary>
        public bool? EventIcons
        {
            get
            {
                return this.inner.EventIcons;
            }
            set
            {
                if (value != this.inner.EventIcons)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "EventIcons", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "eventIcons", Value = value });
                    this.inner.EventIcons = value;
                }

            }
        }
        /// <summary>
        /// Read-only; it comes from inner and is never published.
        /// </summary>
        public bool? FullPatientInfo => this.inner.FullPatientInfo;

        /// <summary>
        /// Sent to the user_Machine location under window, beside the window coordinates and
        /// fullscreen flag.
        /// </summary>
        public bool? FullScreenWithVisiblePanel
        {
            get
            {
                return this.inner.FullScreenWithVisiblePanel;
            }
            set
            {
                if (value != this.inner.FullScreenWithVisiblePanel)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "FullScreenWithVisiblePanel", ElementLocation = "user_Machine", SubElement = "window", ParameterName = "fullScreenWithVisiblePanel", Value = value });
                    this.inner.FullScreenWithVisiblePanel = value;
                }
            }
        }

        /// <summary>
        /// Licence values are read-only pass-throughs.
        /// </summary>
        public string G2LicenceKey => this.inner.G2LicenceKey;

        public string G2LicenceSerial => this.inner.G2LicenceSerial;

        /// <summary>
        /// DateTime? equality compares ticks only, so two values that differ only in Kind count as
        /// equal and publish nothing.
        /// </summary>
        public DateTime? HelpModifiedDate
        {
            get
            {
                return this.inner.HelpModifiedDate;
            }
            set
            {
                if (value != this.inner.HelpModifiedDate)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "HelpModifiedDate", ElementLocation = "user", SubElement = "helpModifiedDate", ParameterName = "date", Value = value });
                    this.inner.HelpModifiedDate = value;
                }
            }
        }

        /// <summary>
        /// The published parameter name, highlightFreeActivityTimes, differs from the property
        /// name. inner is assigned even when nothing was published.
        /// </summary>
        public bool? HighLightingEnabled
        {
            get
            {
                return this.inner.HighLightingEnabled;
            }
            set
            {
                if (value != this.inner.HighLightingEnabled)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "HighLightingEnabled", ElementLocation = "user", SubElement = "workinghours", ParameterName = "highlightFreeActivityTimes", Value = value });
                }
                // Assigned on every set, outside the change check.
                this.inner.HighLightingEnabled = value;

            }
        }

        /// <summary>
        /// calendarControl setting sent as hoursPerView.
        /// </summary>
        public int? HoursPerView
        {
            get
            {
                return this.inner.HoursPerView;
            }
            set
            {
                if (value != this.inner.HoursPerView)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "HoursPerView", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "hoursPerView", Value = value });
                    this.inner.HoursPerView = value;
                }
            }
        }

        /// <summary>
        /// Has its own sub-element, with the value under a parameter named value.
        /// </summary>
        public bool? IsAppEventsExpanded
        {
            get
            {
                return this.inner.IsAppEventsExpanded;
            }
            set
            {
                if (value != this.inner.IsAppEventsExpanded)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "IsAppEventsExpanded", ElementLocation = "user", SubElement = "isAppEventsExpanded", ParameterName = "value", Value = value });
                    this.inner.IsAppEventsExpanded = value;
                }
            }
        }

        /// <summary>
        /// calendarsPanel flag.
        /// </summary>
        public bool? IsCalendarsPanelRadioMode
        {
            get
            {
                return this.inner.IsCalendarsPanelRadioMode;
            }
            set
            {
                if (value != this.inner.IsCalendarsPanelRadioMode)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "IsCalendarsPanelRadioMode", ElementLocation = "user", SubElement = "calendarsPanel", ParameterName = "isCalendarsPanelRadioMode", Value = value });
                    this.inner.IsCalendarsPanelRadioMode = value;
                }
            }
        }

        /// <summary>
        /// Machine-specific, stored under window with the other window state.
        /// </summary>
        public bool? IsFullscreen
        {
            get
            {
                return this.inner.IsFullscreen;
            }
            set
            {
                if (value != this.inner.IsFullscreen)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "IsFullscreen", ElementLocation = "user_Machine", SubElement = "window", ParameterName = "isFullScreen", Value = value });
                    this.inner.IsFullscreen = value;
                }
            }
        }

        /// <summary>
        /// One of two g2queue flags; each is published separately.
        /// </summary>
        public bool? IsManualQueueing
        {
            get
            {
                return this.inner.IsManualQueueing;
            }
            set
            {
                if (value != this.inner.IsManualQueueing)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "IsManualQueueing", ElementLocation = "user", SubElement = "g2queue", ParameterName = "isManualQueueing", Value = value });
                    this.inner.IsManualQueueing = value;
                }
            }
        }

        /// <summary>
        /// The second g2queue flag.
        /// </summary>
        public bool? NoAutoQueueing
        {
            get
            {
                return this.inner.NoAutoQueueing;
            }
            set
            {
                if (value != this.inner.NoAutoQueueing)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "NoAutoQueueing", ElementLocation = "user", SubElement = "g2queue", ParameterName = "noAutoQueueing", Value = value });
                    this.inner.NoAutoQueueing = value;
                }
            }
        }


        /// <summary>
        /// Read-only values from inner with no setter, so they never produce parts.
        /// </summary>
        public bool? IsNewWorkingHours => this.inner.IsNewWorkingHours;

        public bool? IsServerLifeClient => this.inner.IsServerLifeClient;

        /// <summary>
        /// Guid list under linkedCalendars/calendar, compared element by element in order.
        /// </summary>
        public Guid[] LinkedCalendars
        {
            get
            {
                return this.inner.LinkedCalendars;
            }
            set
            {
                if (!isGuidsArraysEquals(value, this.inner.LinkedCalendars))
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "LinkedCalendars", ElementLocation = "user_SomeElementWithNoParameter_GuidLIst", SubElement = "linkedCalendars/calendar", ParameterName = "id", Value = value });

                    this.inner.LinkedCalendars = value;
                }

            }
        }

        /// <summary>
        /// Publishes only on change but assigns inner on every set.
        /// </summary>
        public bool? MarkAreaByActionDuration
        {
            get
            {
                return this.inner.MarkAreaByActionDuration;
            }
            set
            {
                if (value != this.inner.MarkAreaByActionDuration)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MarkAreaByActionDuration", ElementLocation = "user", SubElement = "enviroment", ParameterName = "markAreaByActionDuration", Value = value });

                }
                this.inner.MarkAreaByActionDuration = value;
            }
        }

        /// <summary>
        /// presence setting; its parameter name differs in letter case from the property.
        /// </summary>
        public bool? MarkNotPresentButExcusedPatients
        {
            get
            {
                return this.inner.MarkNotPresentButExcusedPatients;
            }
            set
            {
                if (value != this.inner.MarkNotPresentButExcusedPatients)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MarkNotPresentButExcusedPatients", ElementLocation = "user", SubElement = "presence", ParameterName = "markNotPresentButExcusedpatients", Value = value });
                    this.inner.MarkNotPresentButExcusedPatients = value;
                }
            }
        }

        /// <summary>
        /// The parameter name is markpatients, not the property's name; deduplication still keys on
        /// PropertyName.
        /// </summary>
        public bool? MarkNotPresentNotExcusedPatients
        {
            get
            {
                return this.inner.MarkNotPresentNotExcusedPatients;
            }
            set
            {
                if (value != this.inner.MarkNotPresentNotExcusedPatients)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MarkNotPresentNotExcusedPatients", ElementLocation = "user", SubElement = "presence", ParameterName = "markpatients", Value = value });
                    this.inner.MarkNotPresentNotExcusedPatients = value;
                }
            }
        }

        /// <summary>
        /// No comparison: every set stores the value and publishes again, even when it is
        /// unchanged.
        /// </summary>
        public string MonitorName
        {
            get
            {
                return this.inner.MonitorName;
            }
            set
            {
                this.inner.MonitorName = value;
                // The value published is read back from inner after the assignment, so the part
                // carries whatever inner holds, not necessarily the raw argument.
                this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MonitorName", ElementLocation = "user_Machine", SubElement = "monitor", ParameterName = "monitorNameB64", Value = this.inner.MonitorName });
            }
        }

        /// <summary>
        /// The monitor coordinates use the parameter names x1, x2, y1 and y2, like the window
        /// coordinates, but under the monitor sub-element, so the two sets are stored apart.
        /// </summary>
        public double? MonitorWorkingAreaX1
        {
            get
            {
                return this.inner.MonitorWorkingAreaX1;
            }
            set
            {
                if (value != this.inner.MonitorWorkingAreaX1)
                {
                    // double? equality is exact: 100.0 against 100.0000001 publishes.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MonitorWorkingAreaX1", ElementLocation = "user_Machine", SubElement = "monitor", ParameterName = "x1", Value = value });

                    this.inner.MonitorWorkingAreaX1 = value;
                }
            }
        }

        /// <summary>
        /// Monitor right edge. A repeated equal value produces no part.
        /// </summary>
        public double? MonitorWorkingAreaX2
        {
            get
            {
                return this.inner.MonitorWorkingAreaX2;
            }
            set
            {
                if (value != this.inner.MonitorWorkingAreaX2)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MonitorWorkingAreaX2", ElementLocation = "user_Machine", SubElement = "monitor", ParameterName = "x2", Value = value });

                    this.inner.MonitorWorkingAreaX2 = value;
                }
            }
        }

        /// <summary>
        /// Monitor top edge, sent under monitor/y1.
        /// </summary>
        public double? MonitorWorkingAreaY1
        {
            get
            {
                return this.inner.MonitorWorkingAreaY1;
            }
            set
            {
                if (value != this.inner.MonitorWorkingAreaY1)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MonitorWorkingAreaY1", ElementLocation = "user_Machine", SubElement = "monitor", ParameterName = "y1", Value = value });
                    this.inner.MonitorWorkingAreaY1 = value;
                }
            }
        }

        /// <summary>
        /// Monitor bottom edge.
        /// </summary>
        public double? MonitorWorkingAreaY2
        {
            get
            {
                return this.inner.MonitorWorkingAreaY2;
            }
            set
            {
                if (value != this.inner.MonitorWorkingAreaY2)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "MonitorWorkingAreaY2", ElementLocation = "user_Machine", SubElement = "monitor", ParameterName = "y2", Value = value });
                    this.inner.MonitorWorkingAreaY2 = value;
                }
            }
        }
        /// <summary>
        /// calendarControl flag whose parameter name keeps the property's capitalisation.
        /// </summary>
        public bool? NationalHolidayFakeApps
        {
            get
            {
                return this.inner.NationalHolidayFakeApps;
            }
            set
            {
                if (value != this.inner.NationalHolidayFakeApps)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "NationalHolidayFakeApps", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "NationalHolidayFakeApps", Value = value });

                    this.inner.NationalHolidayFakeApps = value;
                }
            }
        }

        /// <summary>
        /// calendarControl flag sent as workingTimeOnly.
        /// </summary>
        public bool? WorkingTimeOnly
        {
            get
            {
                return this.inner.WorkingTimeOnly;
            }
            set
            {
                if (value != this.inner.WorkingTimeOnly)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "WorkingTimeOnly", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "workingTimeOnly", Value = value });
                    this.inner.WorkingTimeOnly = value;
                }
            }
        }

        /// <summary>
        /// presence threshold. The four presence counts share one sub-element, each with its own
        /// parameter name.
        /// </summary>
        public int? NotPresButExcMinAmountOfAbsences
        {
            get
            {
                return this.inner.NotPresButExcMinAmountOfAbsences;
            }
            set
            {
                if (value != this.inner.NotPresButExcMinAmountOfAbsences)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "NotPresButExcMinAmountOfAbsences", ElementLocation = "user", SubElement = "presence", ParameterName = "notPresButExcMinAmountOfAbsences", Value = value });
                    this.inner.NotPresButExcMinAmountOfAbsences = value;
                }
            }
        }

        /// <summary>
        /// presence count published only on change.
        /// </summary>
        public int? NotPresButExcusedAmountLastApps
        {
            get
            {
                return this.inner.NotPresButExcusedAmountLastApps;
            }
            set
            {
                if (value != this.inner.NotPresButExcusedAmountLastApps)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "NotPresButExcusedAmountLastApps", ElementLocation = "user", SubElement = "presence", ParameterName = "notPresButExcusedAmountLastApps", Value = value });
                    this.inner.NotPresButExcusedAmountLastApps = value;
                }
            }
        }

        /// <summary>
        /// Sent as amountlastapps under presence.
        /// </summary>
        public int? NotPresNotExcAmountLastApps
        {
            get
            {
                return this.inner.NotPresNotExcAmountLastApps;
            }
            set
            {
                if (value != this.inner.NotPresNotExcAmountLastApps)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "NotPresNotExcAmountLastApps", ElementLocation = "user", SubElement = "presence", ParameterName = "amountlastapps", Value = value });
                    this.inner.NotPresNotExcAmountLastApps = value;
                }
            }
        }

        /// <summary>
        /// Sent as minamountambsences under presence.
        /// </summary>
        public int? NotPresNotExcMinAmountOfAbsences
        {
            get
            {
                return this.inner.NotPresNotExcMinAmountOfAbsences;
            }
            set
            {
                if (value != this.inner.NotPresNotExcMinAmountOfAbsences)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "NotPresNotExcMinAmountOfAbsences", ElementLocation = "user", SubElement = "presence", ParameterName = "minamountambsences", Value = value });
                    this.inner.NotPresNotExcMinAmountOfAbsences = value;
                }
            }
        }

        /// <summary>
        /// The only part of this setter that depends on a change is the publish; inner is assigned
        /// on every set.
        /// </summary>
        public int? NumberOfMonthsBackForPatAppointmentsSearch
        {
            get
            {
                return this.inner.NumberOfMonthsBackForPatAppointmentsSearch;
            }
            set
            {
                if (value != this.inner.NumberOfMonthsBackForPatAppointmentsSearch)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "NumberOfMonthsBackForPatAppointmentsSearch", ElementLocation = "user", SubElement = "enviroment", ParameterName = "numberOfMonthsBackForPatAppointmentsSearch", Value = value });
                }
                this.inner.NumberOfMonthsBackForPatAppointmentsSearch = value;
            }
        }

        /// <summary>
        /// The original configuration element as kept by inner; read-only.
        /// </summary>
        public XmlElement OriginalConfig => this.inner.OriginalConfig;

        /// <summary>
        /// calendarControl flag.
        /// </summary>
        public bool? Overlap
        {
            get
            {
                return this.inner.Overlap;
            }
            set
            {
                if (value != this.inner.Overlap)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "Overlap", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "overlap", Value = value });
                    this.inner.Overlap = value;
                }
            }
        }

        /// <summary>
        /// Stored under the patient sub-element.
        /// </summary>
        public bool? PatientNote
        {
            get
            {
                return this.inner.PatientNote;
            }
            set
            {
                if (value != this.inner.PatientNote)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PatientNote", ElementLocation = "user", SubElement = "patient", ParameterName = "patientNote", Value = value });
                    this.inner.PatientNote = value;
                }
            }
        }

        /// <summary>
        /// infoPanel expansion flag.
        /// </summary>
        public bool? PatientNoteControlExpanded
        {
            get
            {
                return this.inner.PatientNoteControlExpanded;
            }
            set
            {
                if (value != this.inner.PatientNoteControlExpanded)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PatientNoteControlExpanded", ElementLocation = "user", SubElement = "infoPanel", ParameterName = "patientNoteControlExpanded", Value = value });
                    this.inner.PatientNoteControlExpanded = value;
                }
            }
        }

        /// <summary>
        /// patient sub-element flag.
        /// </summary>
        public bool? PatientSearchNoteDissabled
        {
            get
            {
                return this.inner.PatientSearchNoteDissabled;
            }
            set
            {
                if (value != this.inner.PatientSearchNoteDissabled)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PatientSearchNoteDissabled", ElementLocation = "user", SubElement = "patient", ParameterName = "patientSearchNoteDissabled", Value = value });
                    this.inner.PatientSearchNoteDissabled = value;
                }
            }
        }
        /// <summary>
        /// inner is assigned outside the change check, so an equal value is still stored even
        /// though no part is sent.
        /// </summary>
        public bool? PermanentDisplayNumberOfOrders
        {
            get
            {
                return this.inner.PermanentDisplayNumberOfOrders;
            }
            set
            {
                if (value != this.inner.PermanentDisplayNumberOfOrders)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PermanentDisplayNumberOfOrders", ElementLocation = "user", SubElement = "enviroment", ParameterName = "permanentDisplayNumberOfOrders", Value = value });
                }
                this.inner.PermanentDisplayNumberOfOrders = value;




            }
        }

        /// <summary>
        /// A string compared by value and sent under the global e-mail service as
        /// preferedClientType.
        /// </summary>
        public string PrefferedEmailClientType
        {
            get
            {
                return this.inner.PrefferedEmailClientType;
            }
            set
            {
                if (value != this.inner.PrefferedEmailClientType)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrefferedEmailClientType", ElementLocation = "global", SubElement = "emailMessageService", ParameterName = "preferedClientType", Value = value });
                    this.inner.PrefferedEmailClientType = value;
                }
            }
        }

        /// <summary>
        /// Marked Obsolete, but the setter still publishes under printForm and stores the value
        /// like any other setting.
        /// </summary>
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintDayForAllCalendars
        {
            get
            {
                return this.inner.PrintDayForAllCalendars;
            }
            set
            {
                if (value != this.inner.PrintDayForAllCalendars)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintDayForAllCalendars", ElementLocation = "user", SubElement = "printForm", ParameterName = "printDayForAllCalendars", Value = value });
                    this.inner.PrintDayForAllCalendars = value;
                }
            }
        }
        /// <summary>
        /// Obsolete print setting; an int? change still reaches the server.
        /// </summary>
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public int? PrintFontSize
        {
            get
            {
                return this.inner.PrintFontSize;
            }
            set
            {
                if (value != this.inner.PrintFontSize)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintFontSize", ElementLocation = "user", SubElement = "printForm", ParameterName = "printFontSize", Value = value });
                    this.inner.PrintFontSize = value;
                }

            }
        }
        /// <summary>
        /// Obsolete string setting, compared by value.
        /// </summary>
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public string PrintHeader
        {
            get
            {
                return this.inner.PrintHeader;
            }
            set
            {
                if (value != this.inner.PrintHeader)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintHeader", ElementLocation = "user", SubElement = "printForm", ParameterName = "printHeader", Value = value });
                    this.inner.PrintHeader = value;
                }
            }
        }
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public string PrintHeaderDailyPlan
        {
            get
            {
                return this.inner.PrintHeaderDailyPlan;
            }
            set
            {
                if (value != this.inner.PrintHeaderDailyPlan)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintHeaderDailyPlan", ElementLocation = "user", SubElement = "printForm", ParameterName = "printHeaderDailyPlan", Value = value });
                    this.inner.PrintHeaderDailyPlan = value;
                }
            }
        }
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintIsuranceCompany
        {
            get
            {
                return this.inner.PrintIsuranceCompany;
            }
            set
            {
                if (value != this.inner.PrintIsuranceCompany)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintIsuranceCompany", ElementLocation = "user", SubElement = "printForm", ParameterName = "printIsuranceCompany", Value = value });
                    this.inner.PrintIsuranceCompany = value;
                }
            }
        }
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintPhoneNumber
        {
            get
            {
                return this.inner.PrintPhoneNumber;
            }
            set
            {
                if (value != this.inner.PrintPhoneNumber)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintPhoneNumber", ElementLocation = "user", SubElement = "printForm", ParameterName = "printPhoneNumber", Value = value });
                    this.inner.PrintPhoneNumber = value;
                }
            }
        }
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintSummaryDelka
        {
            get
            {
                return this.inner.PrintSummaryDelka;
            }
            set
            {
                if (value != this.inner.PrintSummaryDelka)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintSummaryDelka", ElementLocation = "user", SubElement = "printForm", ParameterName = "printSummaryDelka", Value = value });
                    this.inner.PrintSummaryDelka = value;
                }
            }
        }
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintSummaryLekar
        {
            get
            {
                return this.inner.PrintSummaryLekar;
            }
            set
            {
                if (value != this.inner.PrintSummaryLekar)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintSummaryLekar", ElementLocation = "user", SubElement = "printForm", ParameterName = "printSummaryLekar", Value = value });
                    this.inner.PrintSummaryLekar = value;
                }
            }
        }
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintTimeFromValueOnly
        {
            get
            {
                return this.inner.PrintTimeFromValueOnly;
            }
            set
            {
                if (value != this.inner.PrintTimeFromValueOnly)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintTimeFromValueOnly", ElementLocation = "user", SubElement = "printForm", ParameterName = "printTimeFromValueOnly", Value = value });
                    this.inner.PrintTimeFromValueOnly = value;
                }
            }
        }
        [Obsolete(@"nastaveni tiskov presunute do tiskov - ulozene v sablonach tiskov")]
        public bool? PrintWorkingHoursWithNoApp
        {
            get
            {
                return this.inner.PrintWorkingHoursWithNoApp;
            }
            set
            {
                if (value != this.inner.PrintWorkingHoursWithNoApp)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "PrintWorkingHoursWithNoApp", ElementLocation = "user", SubElement = "printForm", ParameterName = "printWorkingHoursWithNoApp", Value = value });
                    this.inner.PrintWorkingHoursWithNoApp = value;
                }
            }
        }

        /// <summary>
        /// appointmentForm flag.
        /// </summary>
        public bool? SearchInCtlCategory
        {
            get
            {
                return this.inner.SearchInCtlCategory;
            }
            set
            {
                if (value != this.inner.SearchInCtlCategory)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SearchInCtlCategory", ElementLocation = "user", SubElement = "appointmentForm", ParameterName = "searchInCtlCategory", Value = value });
                    this.inner.SearchInCtlCategory = value;
                }

            }
        }

        /// <summary>
        /// Obsolete label setting that is still published under selectedTypes; the id is kept
        /// separately in SelectedActivityID.
        /// </summary>
        [Obsolete(@"uklada sa sem len Label ...ID cinnosti je ulozene v SelectedActivityID")]
        public string SelectedActivity
        {
            get
            {
                return this.inner.SelectedActivity;
            }
            set
            {
                if (value != this.inner.SelectedActivity)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SelectedActivity", ElementLocation = "user", SubElement = "selectedTypes", ParameterName = "selectedActivity", Value = value });
                    this.inner.SelectedActivity = value;
                }
            }
        }

        /// <summary>
        /// Guid? compared by value; null against any Guid counts as a change.
        /// </summary>
        public Guid? SelectedActivityID
        {
            get
            {
                return this.inner.SelectedActivityID;
            }
            set
            {
                if (value != this.inner.SelectedActivityID)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SelectedActivityID", ElementLocation = "user", SubElement = "selectedTypes", ParameterName = "selectedActivityID", Value = value });
                    this.inner.SelectedActivityID = value;
                }
            }
        }

        /// <summary>
        /// Guid list under selectedCalendars/calendar, compared in order.
        /// </summary>
        public Guid[] SelectedCalendars
        {
            get
            {
                return this.inner.SelectedCalendars;
            }
            set
            {
                if (!this.isGuidsArraysEquals(value, this.inner.SelectedCalendars))
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SelectedCalendars", ElementLocation = "user_SomeElementWithNoParameter_GuidLIst", SubElement = "selectedCalendars/calendar", ParameterName = "id", Value = value });
                    this.inner.SelectedCalendars = value;
                }
            }
        }
        /// <summary>
        /// selectedTypes Guid id.
        /// </summary>
        public Guid? SelectedFreeTimeBlockID
        {
            get
            {
                return this.inner.SelectedFreeTimeBlockID;
            }
            set
            {
                if (value != this.inner.SelectedFreeTimeBlockID)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SelectedFreeTimeBlockID", ElementLocation = "user", SubElement = "selectedTypes", ParameterName = "selectedFreeTimeBlockID", Value = value });
                    this.inner.SelectedFreeTimeBlockID = value;

                }
            }
        }

        /// <summary>
        /// The path ends in item, not calendar; it is passed on unchanged.
        /// </summary>
        public Guid[] SelectedFreeTimeBlocks
        {
            get
            {
                return this.inner.SelectedFreeTimeBlocks;
            }

            set
            {
                if (!isGuidsArraysEquals(value, this.inner.SelectedFreeTimeBlocks))
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SelectedFreeTimeBlocks", ElementLocation = "user_SomeElementWithNoParameter_GuidLIst", SubElement = "selectedFreeTimeBlocks/item", ParameterName = "id", Value = value });
                    this.inner.SelectedFreeTimeBlocks = value;
                }
            }
        }

        /// <summary>
        /// The send-after-change flags each live under their own messaging sub-element in the
        /// global location.
        /// </summary>
        public bool? SendEmailAfterChDate
        {
            get
            {
                return this.inner.SendEmailAfterChDate;
            }
            set
            {
                if (value != this.inner.SendEmailAfterChDate)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SendEmailAfterChDate", ElementLocation = "global", SubElement = "emailMessageServiceForChDate", ParameterName = "sendEmailAfterChDate", Value = value });
                    this.inner.SendEmailAfterChDate = value;
                }
            }
        }

        /// <summary>
        /// Global e-mail flag sent as sendEmailAfterSave.
        /// </summary>
        public bool? SendEmailAfterSave
        {
            get
            {
                return this.inner.SendEmailAfterSave;
            }
            set
            {
                if (value != this.inner.SendEmailAfterSave)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SendEmailAfterSave", ElementLocation = "global", SubElement = "emailMessageService", ParameterName = "sendEmailAfterSave", Value = value });
                    this.inner.SendEmailAfterSave = value;
                }
            }
        }

        /// <summary>
        /// Change-of-date SMS flag.
        /// </summary>
        public bool? SendSmsAfterChDate
        {
            get
            {
                return this.inner.SendSmsAfterChDate;
            }
            set
            {
                if (value != this.inner.SendSmsAfterChDate)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SendSmsAfterChDate", ElementLocation = "global", SubElement = "shortMessageServiceForChDate", ParameterName = "sendSmsAfterChDate", Value = value });
                    this.inner.SendSmsAfterChDate = value;
                }
            }
        }

        /// <summary>
        /// Plain SMS flag.
        /// </summary>
        public bool? SendSmsAfterSave
        {
            get
            {
                return this.inner.SendSmsAfterSave;
            }
            set
            {
                if (value != this.inner.SendSmsAfterSave)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SendSmsAfterSave", ElementLocation = "global", SubElement = "shortMessageService", ParameterName = "sendSmsAfterSave", Value = value });
                    this.inner.SendSmsAfterSave = value;
                }
            }
        }
        /// <summary>
        /// Cancellation SMS flag.
        /// </summary>
        public bool? SendSmsAfterStorno
        {
            get
            {
                return this.inner.SendSmsAfterStorno;
            }
            set
            {
                if (value != this.inner.SendSmsAfterStorno)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SendSmsAfterStorno", ElementLocation = "global", SubElement = "shortMessageServiceForStorno", ParameterName = "sendSmsAfterStorno", Value = value });
                    this.inner.SendSmsAfterStorno = value;
                }
            }
        }

        /// <summary>
        /// Read-only pass-throughs from inner.
        /// </summary>
        public string ServerLifeClientServer => this.inner.ServerLifeClientServer;

        public string ServerLifeClientType => this.inner.ServerLifeClientType;

        /// <summary>
        /// appointmentForm flag.
        /// </summary>
        public bool? ShowActivityByCategory
        {
            get
            {
                return this.inner.ShowActivityByCategory;
            }
            set
            {
                if (value != this.inner.ShowActivityByCategory)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ShowActivityByCategory", ElementLocation = "user", SubElement = "appointmentForm", ParameterName = "showActivityByCategory", Value = value });
                    this.inner.ShowActivityByCategory = value;
                }
            }
        }

        /// <summary>
        /// calendarControl flag with a capitalised parameter name.
        /// </summary>
        public bool? ShowForeignDataInUserCalendar
        {
            get
            {
                return this.inner.ShowForeignDataInUserCalendar;
            }
            set
            {
                if (value != this.inner.ShowForeignDataInUserCalendar)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ShowForeignDataInUserCalendar", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "ShowForeignDataInUserCalendar", Value = value });
                    this.inner.ShowForeignDataInUserCalendar = value;
                }
            }
        }

        /// <summary>
        /// appointmentForm flag.
        /// </summary>
        public bool? ShowPatientActivityCount
        {
            get
            {
                return this.inner.ShowPatientActivityCount;
            }
            set
            {
                if (value != this.inner.ShowPatientActivityCount)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ShowPatientActivityCount", ElementLocation = "user", SubElement = "appointmentForm", ParameterName = "showPatientActivityCount", Value = value });
                    this.inner.ShowPatientActivityCount = value;
                }
            }
        }

        /// <summary>
        /// Shares the parameter name smsAutoGenerate with the cancellation variant; the SubElement
        /// tells them apart.
        /// </summary>
        public bool? SmsForChDateAutoGenerate
        {
            get
            {
                return this.inner.SmsForChDateAutoGenerate;
            }
            set
            {
                if (value != this.inner.SmsForChDateAutoGenerate)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsForChDateAutoGenerate", ElementLocation = "global", SubElement = "shortMessageServiceForChDate", ParameterName = "smsAutoGenerate", Value = value });
                    this.inner.SmsForChDateAutoGenerate = value;
                }
            }
        }

        /// <summary>
        /// A null assignment is ignored entirely: nothing is stored and nothing is published.
        /// </summary>
        public string[] SmsForChDateSelectedActivities
        {
            get
            {
                return this.inner.SmsForChDateSelectedActivities;
            }
            set
            {
                // Compares the arrays joined with no separator. Example: ["A","B"] against stored
                // ["A"] gives "AB" against "A", a change.
                if (value != null && string.Join("", value) != string.Join("", this.inner.SmsForChDateSelectedActivities))
                {
                    // This setter stores before publishing, unlike most. The order does not affect
                    // the part, which carries value directly.
                    this.inner.SmsForChDateSelectedActivities = value;
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsForChDateSelectedActivities", ElementLocation = "global_SubElement_ElementWithStringArray", SubElement = "shortMessageServiceForChDate/selectedActivities/activity", ParameterName = "name", Value = value });
                }
            }
        }

        /// <summary>
        /// Change-of-date SMS flag sent as smsTemplateAlwaysSelect.
        /// </summary>
        public bool? SmsForChDateTemplateAlwaysSelect
        {
            get
            {
                return this.inner.SmsForChDateTemplateAlwaysSelect;
            }
            set
            {
                if (value != this.inner.SmsForChDateTemplateAlwaysSelect)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsForChDateTemplateAlwaysSelect", ElementLocation = "global", SubElement = "shortMessageServiceForChDate", ParameterName = "smsTemplateAlwaysSelect", Value = value });
                    this.inner.SmsForChDateTemplateAlwaysSelect = value;
                }
            }
        }

        /// <summary>
        /// Cancellation SMS flag; its parameter name is shared with the change-of-date variant.
        /// </summary>
        public bool? SmsForStornoAutoGenerate
        {
            get
            {
                return this.inner.SmsForStornoAutoGenerate;
            }
            set
            {
                if (value != this.inner.SmsForStornoAutoGenerate)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsForStornoAutoGenerate", ElementLocation = "global", SubElement = "shortMessageServiceForStorno", ParameterName = "smsAutoGenerate", Value = value });
                    this.inner.SmsForStornoAutoGenerate = value;
                }
            }
        }

        /// <summary>
        /// Same rules as the change-of-date activity list: a null assignment is ignored, and the
        /// comparison joins both arrays with no separator.
        /// </summary>
        public string[] SmsForStornoSelectedActivities
        {
            get
            {
                return this.inner.SmsForStornoSelectedActivities;
            }
            set
            {
                if (value != null && string.Join("", value) != string.Join("", this.inner.SmsForStornoSelectedActivities))
                {
                    this.inner.SmsForStornoSelectedActivities = value;
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsForStornoSelectedActivities", ElementLocation = "global_SubElement_ElementWithStringArray", SubElement = "shortMessageServiceForStorno/selectedActivities/activity", ParameterName = "name", Value = value });
                }
            }
        }

        /// <summary>
        /// Cancellation SMS flag.
        /// </summary>
        public bool? SmsForStornoTemplateAlwaysSelect
        {
            get
            {
                return this.inner.SmsForStornoTemplateAlwaysSelect;
            }
            set
            {
                if (value != this.inner.SmsForStornoTemplateAlwaysSelect)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsForStornoTemplateAlwaysSelect", ElementLocation = "global", SubElement = "shortMessageServiceForStorno", ParameterName = "smsTemplateAlwaysSelect", Value = value });
                    this.inner.SmsForStornoTemplateAlwaysSelect = value;
                }
            }
        }

        /// <summary>
        /// The four SMS auto-mode flags all use the parameter smsInAutoMode; only the SubElement
        /// separates them on the server.
        /// </summary>
        public bool? SmsInAutoMode
        {
            get
            {
                return this.inner.SmsInAutoMode;
            }
            set
            {
                if (value != this.inner.SmsInAutoMode)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsInAutoMode", ElementLocation = "global", SubElement = "shortMessageService", ParameterName = "smsInAutoMode", Value = value });
                    this.inner.SmsInAutoMode = value;
                }
            }
        }

        /// <summary>
        /// Auto mode for change-of-date SMS.
        /// </summary>
        public bool? SmsInAutoModeAfterChDate
        {
            get
            {
                return this.inner.SmsInAutoModeAfterChDate;
            }
            set
            {
                if (value != this.inner.SmsInAutoModeAfterChDate)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsInAutoModeAfterChDate", ElementLocation = "global", SubElement = "shortMessageServiceForChDate", ParameterName = "smsInAutoMode", Value = value });
                    this.inner.SmsInAutoModeAfterChDate = value;
                }
            }
        }

        /// <summary>
        /// Auto mode for cancellation SMS.
        /// </summary>
        public bool? SmsInAutoModeAfterStorno
        {
            get
            {
                return this.inner.SmsInAutoModeAfterStorno;
            }
            set
            {
                if (value != this.inner.SmsInAutoModeAfterStorno)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsInAutoModeAfterStorno", ElementLocation = "global", SubElement = "shortMessageServiceForStorno", ParameterName = "smsInAutoMode", Value = value });
                    this.inner.SmsInAutoModeAfterStorno = value;
                }
            }
        }

        /// <summary>
        /// Auto mode for reminder SMS.
        /// </summary>
        public bool? SmsInAutoModeForReminder
        {
            get
            {
                return this.inner.SmsInAutoModeForReminder;
            }
            set
            {
                if (value != this.inner.SmsInAutoModeForReminder)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsInAutoModeForReminder", ElementLocation = "global", SubElement = "shortMessageServiceForReminder", ParameterName = "smsInAutoMode", Value = value });
                    this.inner.SmsInAutoModeForReminder = value;
                }
            }
        }

        /// <summary>
        /// Guid list compared in order, under the reminder SMS path.
        /// </summary>
        public Guid[] SmsSelectedCalendarsForReminder
        {
            get
            {
                return this.inner.SmsSelectedCalendarsForReminder;
            }
            set
            {
                if (!isGuidsArraysEquals(value, this.inner.SmsSelectedCalendarsForReminder))
                {
                    // Published with PropertyName SmsSelectedCalendars, so deduplication within a
                    // batch keys on that string, not on this property's name.
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsSelectedCalendars", ElementLocation = "global_SubElement_ElementWithGuidList", SubElement = "shortMessageServiceForReminder/selectedCalendars/calendar", ParameterName = "id", Value = value });
                    this.inner.SmsSelectedCalendarsForReminder = value;
                }
            }
        }

        /// <summary>
        /// A null assignment is ignored, and inner is updated before the part is sent.
        /// </summary>
        public string[] SmsSelectedActivities
        {
            get
            {
                return this.inner.SmsSelectedActivities;
            }
            set
            {
                if (value != null && string.Join("", value) != string.Join("", this.inner.SmsSelectedActivities))
                {
                    this.inner.SmsSelectedActivities = value;
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsSelectedActivities", ElementLocation = "global_SubElement_ElementWithStringArray", SubElement = "shortMessageService/selectedActivities/activity", ParameterName = "name", Value = value });
                }
            }
        }

        /// <summary>
        /// Plain SMS flag.
        /// </summary>
        public bool? SmsTemplateAlwaysSelect
        {
            get
            {
                return this.inner.SmsTemplateAlwaysSelect;
            }
            set
            {
                if (value != this.inner.SmsTemplateAlwaysSelect)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "SmsTemplateAlwaysSelect", ElementLocation = "global", SubElement = "shortMessageService", ParameterName = "smsTemplateAlwaysSelect", Value = value });

                    this.inner.SmsTemplateAlwaysSelect = value;
                }
            }
        }
        /// <summary>
        /// int? stored under enviroment.
        /// </summary>
        public int? StyleTextSize
        {
            get
            {
                return this.inner.StyleTextSize;
            }
            set
            {
                if (value != this.inner.StyleTextSize)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "StyleTextSize", ElementLocation = "user", SubElement = "enviroment", ParameterName = "styleTextSize", Value = value });
                    this.inner.StyleTextSize = value;
                }
            }
        }
        /// <summary>
        /// selectedTypes Guid id.
        /// </summary>
        public Guid? TopSelectedCalendar
        {
            get
            {
                return this.inner.TopSelectedCalendar;
            }
            set
            {
                if (value != this.inner.TopSelectedCalendar)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "TopSelectedCalendar", ElementLocation = "user", SubElement = "selectedTypes", ParameterName = "topSelectedCalendar", Value = value });
                    this.inner.TopSelectedCalendar = value;
                }
            }
        }

        /// <summary>
        /// The parameter name eservicesUploadReminder differs from the property name; the
        /// timekeeper sub-element holds it.
        /// </summary>
        public DateTime? UploadedConfigurationOutOfDateLastMessageboxShown
        {
            get
            {
                return this.inner.UploadedConfigurationOutOfDateLastMessageboxShown;
            }
            set
            {
                if (value != this.inner.UploadedConfigurationOutOfDateLastMessageboxShown)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "UploadedConfigurationOutOfDateLastMessageboxShown", ElementLocation = "user", SubElement = "timekeeper", ParameterName = "eservicesUploadReminder", Value = value });
                    this.inner.UploadedConfigurationOutOfDateLastMessageboxShown = value;
                }
            }
        }
        /// <summary>
        /// calendarControl flag.
        /// </summary>
        public bool? ViewByDate
        {
            get
            {
                return this.inner.ViewByDate;
            }
            set
            {
                if (value != this.inner.ViewByDate)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ViewByDate", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "viewByDate", Value = value });
                    this.inner.ViewByDate = value;

                }
            }
        }
        /// <summary>
        /// calendarControl flag.
        /// </summary>
        public bool? ViewDaysVertical
        {
            get
            {
                return this.inner.ViewDaysVertical;
            }
            set
            {
                if (value != this.inner.ViewDaysVertical)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ViewDaysVertical", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "viewDaysVertical", Value = value });
                    this.inner.ViewDaysVertical = value;
                }
            }
        }
        /// <summary>
        /// calendarControl int? bound.
        /// </summary>
        public int? ViewHourMax
        {
            get
            {
                return this.inner.ViewHourMax;
            }
            set
            {
                if (value != this.inner.ViewHourMax)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ViewHourMax", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "viewHourMax", Value = value });
                    this.inner.ViewHourMax = value;
                }
            }
        }
        /// <summary>
        /// calendarControl int? bound; it is published independently of ViewHourMax.
        /// </summary>
        public int? ViewHourMin
        {
            get
            {
                return this.inner.ViewHourMin;
            }
            set
            {
                if (value != this.inner.ViewHourMin)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ViewHourMin", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "viewHourMin", Value = value });
                    this.inner.ViewHourMin = value;
                }
            }
        }
        /// <summary>
        /// TimeSpan? compared by value.
        /// </summary>
        public TimeSpan? ViewTopTime
        {
            get
            {
                return this.inner.ViewTopTime;
            }
            set
            {
                if (value != this.inner.ViewTopTime)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "ViewTopTime", ElementLocation = "user", SubElement = "calendarControl", ParameterName = "viewTopTime", Value = value });
                    this.inner.ViewTopTime = value;
                }
            }
        }
        /// <summary>
        /// The window coordinates go to user_Machine under window, with the same parameter names
        /// the monitor coordinates use under monitor.
        /// </summary>
        public double? WindowX1
        {
            get
            {
                return this.inner.WindowX1;
            }
            set
            {
                if (value != this.inner.WindowX1)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "WindowX1", ElementLocation = "user_Machine", SubElement = "window", ParameterName = "x1", Value = value });
                    this.inner.WindowX1 = value;
                }
            }
        }
        /// <summary>
        /// Window right edge.
        /// </summary>
        public double? WindowX2
        {
            get
            {
                return this.inner.WindowX2;
            }
            set
            {
                if (value != this.inner.WindowX2)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "WindowX2", ElementLocation = "user_Machine", SubElement = "window", ParameterName = "x2", Value = value });
                    this.inner.WindowX2 = value;
                }
            }
        }
        /// <summary>
        /// Window top edge.
        /// </summary>
        public double? WindowY1
        {
            get
            {
                return this.inner.WindowY1;
            }
            set
            {
                if (value != this.inner.WindowY1)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "WindowY1", ElementLocation = "user_Machine", SubElement = "window", ParameterName = "y1", Value = value });
                    this.inner.WindowY1 = value;
                }
            }
        }
        /// <summary>
        /// Window bottom edge.
        /// </summary>
        public double? WindowY2
        {
            get
            {
                return this.inner.WindowY2;
            }
            set
            {
                if (value != this.inner.WindowY2)
                {
                    this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "WindowY2", ElementLocation = "user_Machine", SubElement = "window", ParameterName = "y2", Value = value });
                    this.inner.WindowY2 = value;
                }
            }
        }

        /// <summary>
        /// Only the subscription is disposed; the subject and inner stay usable. Setters called
        /// afterwards still store values, but their parts no longer reach the server through this
        /// pipeline.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Dispose|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            if (this.configPartSubjectSubscription != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Dispose - configPartSubjectSubscription is not null|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                try
                {
                    // Any exception from disposal is traced and swallowed, so Dispose itself does
                    // not throw.
                    this.configPartSubjectSubscription.Dispose();
                }
                catch (Exception exi)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|xDispose|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), exi.ToString()));
                }
                finally
                {
                    // Cleared in finally so that even a failed disposal is not attempted twice.
                    this.configPartSubjectSubscription = null;

                }
            }
            else
            {
                // Reached on a second Dispose call; it only traces.
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Dispose - configPartSubjectSubscription is null|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-Dispose|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }


        /// <summary>
        /// Returns true when both arrays are null, or when both have the same length and equal
        /// elements at each index. Example: [a, b] against [a, b] is true, and [a, b] against [b,
        /// a] is false.
        /// </summary>
        bool isGuidsArraysEquals(Guid[] idsNew, Guid[] idsOld)
        {
            bool result;
            result = true;
            // Skipped when both are null, leaving the result true.
            if (idsOld != null || idsNew != null)
            {
                // Exactly one null, or different lengths, means different.
                if (idsOld == null || idsNew == null || idsOld.Length != idsNew.Length)
                {
                    result = false;
                }
                else
                {
                    // Stops at the first mismatching index.
                    for (int i = 0; i < idsNew.Length; i++)
                    {
                        if (idsNew[i] != idsOld[i])
                        {
                            result = false;
                            return result;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Both null means equal, exactly one null or a different length means different; otherwise
        /// the two comma-joined strings are compared, so order matters.
        /// </summary>
        bool isStringArraysEquals(string[] idsNew, string[] idsOld)
        {
            bool result;
            result = true;
            if (idsOld != null || idsNew != null)
            {
                if (idsOld == null || idsNew == null || idsOld.Length != idsNew.Length)
                {
                    result = false;
                }
                else if (string.Join(",", idsOld) != string.Join(",", idsNew))
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Two null arrays count as different here, unlike the Guid and string helpers. Non-null
        /// arrays of equal length are equal when every new document's root inner markup matches
        /// some old document's.
        /// </summary>
        bool isXmlDoccumentArrayEquals(XmlDocument[] value, XmlDocument[] oldValue)
        {
            bool result = oldValue != null && value != null && oldValue.Length == value.Length;
            if (result)
            {
                foreach (var item in value)
                {
                    // Order-insensitive search. Example: old [A, B] and new [B, A] are judged
                    // equal, and nothing is rebuilt. InnerXml leaves out the root element's own
                    // attributes, so only content inside the root is compared.
                    if (oldValue.Where(x => x.DocumentElement.InnerXml == item.DocumentElement.InnerXml).FirstOrDefault() == null)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when either document is null or their roots' OuterXml differs. OuterXml includes
        /// the root's attributes, unlike the array helper.
        /// </summary>
        bool isXmlDocummentNotEqual(XmlDocument docNew, XmlDocument docOld)
        {
            return docNew == null || docOld == null || docNew.DocumentElement.OuterXml != docOld.DocumentElement.OuterXml;
        }


        /// <summary>
        /// Publishes the default e-mail template id under emailMessageService/defaultTemplateId. It
        /// is shared by the id setter and the template setter and does not touch inner.
        /// </summary>
        void setDefaultEmailTemplateId(Guid? value)
        {
            this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultEmailTemplateId", ElementLocation = "global", SubElement = "emailMessageService", ParameterName = "defaultTemplateId", Value = value });
        }
        /// <summary>
        /// Publishes the change-of-date SMS default id; the SubElement selects the service and the
        /// parameter name is common to all four helpers.
        /// </summary>
        void setDefaultSmsForChDateTemplateId(Guid? value)
        {
            this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultSmsForChDateTemplateId", ElementLocation = "global", SubElement = "shortMessageServiceForChDate", ParameterName = "defaultTemplateId", Value = value });
        }
        /// <summary>
        /// Publishes the cancellation SMS default id.
        /// </summary>
        void setDefaultSmsForStornoTemplateId(Guid? value)
        {
            this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultSmsForStornoTemplateId", ElementLocation = "global", SubElement = "shortMessageServiceForStorno", ParameterName = "defaultTemplateId", Value = value });
        }
        /// <summary>
        /// Publishes the plain SMS default id.
        /// </summary>
        void setDefaultSmsTemplateId(Guid? value)
        {
            this.configPartSubject.OnNext(new ConfigPart() { PropertyName = "DefaultSmsTemplateId", ElementLocation = "global", SubElement = "shortMessageService", ParameterName = "defaultTemplateId", Value = value });
        }
        /// <summary>
        /// A static field, so it is initialised before any instance constructor reads it. The
        /// switch is named after ConfigWrapper's lowercased type name and defaults to "1", which
        /// leaves tracing on unless configuration sets it otherwise.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ConfigWrapper).Name.ToLowerInvariant(),
    "Protokoluje rozhranni "+typeof(ConfigWrapper).ToString(), "1");
    }
}
