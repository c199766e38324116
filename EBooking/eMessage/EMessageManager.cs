/*
 * Builds and configures an SMS messaging component on demand and uses it to send, view and track
 * SMS messages for appointments and patients. Every public operation first calls GetEMessage,
 * which checks the parent's URL, server version and configuration. It gathers credentials from the
 * parent config, a credential service or application settings, and passes them to CreateEMessage.
 * Any problem codes collected there are returned to the caller instead of doing the work. Sending
 * paths build an XML request, save it to a memory stream and pass it with an output stream to the
 * component, then record events through the parent from the request and, when the component wrote
 * one, from the output. The only shared state is the parent and the SmsToolbox set in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

using valvivex.lib;
using VALVIVEX.Tools.Alcatraz;
using cz.valvivex.com.EBooking;
using EMessage.Sms;
using EbookingContract;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Configuration;

namespace EBooking.eMessage {
    public class EMessageManager {
        /// <summary>
        /// Gates every detailed trace line in this class; the switch is named after the lower-cased
        /// class name and its default value "1" turns it on unless configuration overrides it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EMessageManager).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EMessageManager).ToString(), "1");

        /// <summary>
        /// Credential target names passed to the credential service; ObtainCredentialsFromAlcatraz
        /// picks the second one for one provider value and falls back to this one for any other
        /// provider, including null.
        /// </summary>
        private const string ALCATRAZ_EMESSAGE_TARGET = "CGMeska";
        private const string ALCATRAZ_EMESSAGE_TARGET_O2 = "CGMeskaO2";

        private string eMessageUrl;

        /// <summary>
        /// Supplies all configuration, data access and event logging used here; set once in the
        /// constructor and read by every operation.
        /// </summary>
        IEMessageManagerParent parent;
        /// <summary>
        /// Builds the SMS request XML and rich template text for appointments.
        /// </summary>
        SmsToolbox smsToolbox;

        #region constructor
        /// <summary>
        /// Nothing connects to the SMS component here; it is created afresh by GetEMessage on each
        /// public operation.
        /// </summary>
        public EMessageManager(IEMessageManagerParent parent) {
            this.smsToolbox = new SmsToolbox(parent, null);
            this.parent = parent;
        }
        #endregion
        #region private methods
        #region getters

        /// <summary>
        /// Vytvoř a nastaví novou instanci Sms.EMessage, pokud se nezdaří, vrátí problémy v initializationProblems.
        /// </summary>
        /// <param name="initializationProblems">Výpis problémů při získávání SMS</param>
        /// <returns>Vrací instanci Sms.EMessage</returns>
        public object GetEMessage(out EMessageInitializationProblems[] initializationProblems) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+EMessage.get|{DateTime.Now.ToString("o")}");
            // A queue keeps the problem codes in the order they were detected, and the caller
            // receives them in that order.
            Queue<EMessageInitializationProblems> errorList = new Queue<EMessageInitializationProblems>();
            object result = null;
            try {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|this.EMessageUrl|{DateTime.Now.ToString("o")}|{this.parent.EMessageUrl}");
                // A blank URL skips all configuration work and ends with a single
                // EMessageUrlNotDefined problem from the else branch.
                if (!string.IsNullOrWhiteSpace(this.parent.EMessageUrl)) {
                    ValvivexContainer container = new ValvivexContainer();
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|EMessageFactory|{DateTime.Now.ToString("o")}|{container}");
                    if (parent.ServerVersion.CompareTo(Version.Parse("1.0.0.242")) < 0) {
                        errorList.Enqueue(EMessageInitializationProblems.EbookingServerTooOld);
                    }
                    else if (this.parent.EMessageManagerConfig != null) {
                        // Reached only with a non-null config. When the config is null, no problem
                        // is queued and the result stays null, so callers see an empty problem
                        // list but a null object and report UnexceptedError themselves.
                        string username = null;
                        string password = this.parent.EMessageManagerConfig.EMessagePassword;
                        string g2LicenceKey = this.parent.EMessageManagerConfig.G2LicenceKey;
                        string g2LicenceSerial = this.parent.EMessageManagerConfig.G2LicenceSerial;

                        string provider = this.parent.EMessageManagerConfig.EMessageProvider;
                        // The credential service is consulted only when the config holds no
                        // password; it may leave both username and password null.
                        if (string.IsNullOrEmpty(password)) {
                            ObtainCredentialsFromAlcatraz(out username, out password, provider);
                        }
                        // Application settings override any earlier values, but only when both
                        // keys are non-empty; a single key on its own is ignored.
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["eMessageUserName"]) && !string.IsNullOrEmpty(ConfigurationManager.AppSettings["eMessagePassword"])) {
                            Trace.WriteLine("eMessage: username and password from App.config");
                            username = ConfigurationManager.AppSettings["eMessageUserName"];
                            password = ConfigurationManager.AppSettings["eMessagePassword"];
                        }
                        // Same rule as for the credentials: both licence settings must be present
                        // to replace the config values.
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["eMessageG2LicenceKey"]) && !string.IsNullOrEmpty(ConfigurationManager.AppSettings["eMessageG2LicenceSerial"])) {
                            Trace.WriteLine("eMessage: G2LicenceKey and G2LicenceSerial from App.config");
                            g2LicenceKey = ConfigurationManager.AppSettings["eMessageG2LicenceKey"];
                            g2LicenceSerial = ConfigurationManager.AppSettings["eMessageG2LicenceSerial"];
                        }

                        // Because && binds tighter than ||, the config counts as incomplete when a
                        // password is missing both in the config and among the resolved values, or
                        // a login is missing in the config with no resolved username, or the
                        // config URL is blank. For example, a config login of "x" with no resolved
                        // username still satisfies the second clause.
                        if (string.IsNullOrWhiteSpace(this.parent.EMessageManagerConfig.EMessagePassword) && string.IsNullOrWhiteSpace(password) ||
                            string.IsNullOrWhiteSpace(this.parent.EMessageManagerConfig.EMessageLogin) && string.IsNullOrWhiteSpace(username) ||
                            string.IsNullOrWhiteSpace(this.parent.EMessageManagerConfig.EMessageUrl)) {
                            // For the DENTIST type, missing configuration is not treated as a
                            // problem.
                            if ("DENTIST".Equals(this.parent.AisType)) {
                                Trace.WriteLine("U DENTIST+ je konfigurace čtena přímo persitorem přímo");
                            }
                            else { 
                                errorList.Enqueue(EMessageInitializationProblems.EMessageNotConfiguredInG2);
                            }
                        }
                        if (string.IsNullOrWhiteSpace(this.parent.EMessageUrl)) {
                            errorList.Enqueue(EMessageInitializationProblems.EMessageUrlNotDefined);
                        }

                        // Vytvoření eMessage komponenty
                        if (string.IsNullOrWhiteSpace(g2LicenceKey) || string.IsNullOrWhiteSpace(g2LicenceSerial)) {
                            // The component is still built when problems were queued above;
                            // callers discard it because they check the problem list before using
                            // the object.
                            result = EMessageManager.CreateEMessage(container, this.parent.EMessageUrl, this.parent.AisType, this.parent.AisDbId.ToString("N"), this.parent.AisUserId.ToString(), this.parent.EMessageManagerConfig, this.parent.InitializeElement, username, password);
                        }
                        else {
                            result = EMessageManager.CreateEMessage(container, this.parent.EMessageUrl, this.parent.AisType, this.parent.AisDbId.ToString("N"), this.parent.AisUserId.ToString(), this.parent.EMessageManagerConfig, this.parent.InitializeElement, username, password);
                        }
                        // A null component is reported as EMessageDllOld.
                        if (result == null) {
                            errorList.Enqueue(EMessageInitializationProblems.EMessageDllOld);
                        }
                    }
                }
                else {
                    errorList.Enqueue(EMessageInitializationProblems.EMessageUrlNotDefined);
                }
            }
            catch (Exception e) {
                // Any exception, including XML parse errors and failures of the reflective calls
                // inside CreateEMessage, becomes UnexceptedError. The result keeps whatever value
                // it had before the throw.
                errorList.Enqueue(EMessageInitializationProblems.UnexceptedError);
                Trace.WriteLine(e.ToString());
            }
            // The out array is always assigned; it may be empty but is never null.
            initializationProblems = errorList.ToArray();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-EMessage.get|{DateTime.Now.ToString("o")}|{result}|{string.Join<EMessageInitializationProblems>(",", initializationProblems)}");
            return result;
        }
        #endregion

        #region public methods
        public string GetRichMessageFromTemplate(SMSTemplate template, AppointmentCli app) {
            // Converts the client appointment into the model type the toolbox expects, then
            // delegates the template rendering.
            return this.smsToolbox.GetRichMessageFromTemplate(template, DataManager.AppCli2App(app));
        }

        public void ResetEMessage() {
        }

        /// <summary>
        /// Returns the problem list when the component cannot be prepared, otherwise null; the
        /// other sending and viewing operations below follow the same contract.
        /// </summary>
        public EMessageInitializationProblems[] SendSmsByAppId(Guid[] appsID, Guid eventType, int dlgOwnerHandle, bool smsForAbsencesToo, SmsForActionTypeEnum smsTypeAction, bool smsInAutoMode) {
            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);

            // Problems are checked before the null test, so a component built despite problems is
            // never used.
            if (problems.Length > 0) {
                return problems;
            }

            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }
            

            var eMessage = eMessageObj as IEMessage;
            // Loads the appointments together with the patient contact data needed for the
            // message.
            List<AppointmentCli> richApps = parent.GetAppointmentsWithContact(appsID.ToList());
            if (!smsForAbsencesToo) {
                // Unless absences are requested, both kinds of not-presented appointments are
                // dropped, and so are null entries.
                richApps = richApps.Where(x => x != null && x.PresenceState != PresenceState.NotPresentedNotExcused && x.PresenceState != PresenceState.NotPresentedButExcused).ToList();
            }

            SendSmsLogic(eMessage, richApps, eventType, dlgOwnerHandle, smsTypeAction, smsInAutoMode);
            return null;
        }

        /// <summary>
        /// Odesílá sms pro všechny aktivity v zadaném datovém rozmezí
        /// </summary>
        /// <returns>Pokud selže, pak vracíme problém. Jinak throws a null.</returns>
        public EMessageInitializationProblems[] SendSmsByDate(DateSegmentRef[] dateRef, int dlgOwnerHandle, bool smsForAbsencesToo) {
            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);
            if (problems.Length > 0) {
                return problems;
            }

            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }

            var eMessage = eMessageObj as IEMessage;

            // Loads every appointment in the given date segments; the second argument is passed as
            // null.
            List<AppointmentCli> richApps = parent.GetAppointmentsWithContact(dateRef, null);
            // The activity filter applies only when the parent has a non-empty selection; an empty
            // or null selection keeps all appointments.
            if (parent.SmsSelectedActivities != null && parent.SmsSelectedActivities.Length > 0) {
                richApps = richApps.Where(x => parent.SmsSelectedActivities.Contains(x.Activity)).ToList();
            }
            if (!smsForAbsencesToo) {
                richApps = richApps.Where(x => x != null && x.PresenceState != PresenceState.NotPresentedNotExcused && x.PresenceState != PresenceState.NotPresentedButExcused).ToList();
            }
            // The date path always uses this fixed event type, the None action type and the
            // parent's own auto-mode flag, rather than taking them from parameters.
            SendSmsLogic(eMessage, richApps, new Guid("837b15a9-f6fa-43da-9157-589418dbb0f9"), dlgOwnerHandle, SmsForActionTypeEnum.None, parent.SmsInAutoMode);
            return null;
        }

        public EMessageInitializationProblems[] SendSmsByNumber(Patient pac, string number, int dlgOwnerHandle) {
            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);
            if (problems.Length > 0) {
                return problems;
            }

            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }

            var eMessage = eMessageObj as IEMessage;
            // Trims the caller's patient name in place before it is copied into the request.
            pac.Name = pac.Name.Trim();
            XmlDocument doc = this.getXmlToSendByNummber(pac, number);
            MemoryStream memStrIn = new MemoryStream();
            MemoryStream memStrOut = new MemoryStream();

            doc.Save(memStrIn);
            // The output stream is not read here, so this path records no events.
            eMessage.SendSMS(dlgOwnerHandle, memStrIn, memStrOut);

            return null;
        }

        public EMessageInitializationProblems[] SendVirtualSms(int dlgOwnerHandle) {
            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);

            if (problems.Length > 0) {
                return problems;
            }

            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }

            var eMessage = eMessageObj as IEMessage;
            // With a null resolver the document does not fetch external resources while it is
            // built or saved.
            XmlDocument smsXML = new XmlDocument { XmlResolver = null };
            XmlElement smsXMLRoot = (XmlElement)smsXML.AppendChild(smsXML.CreateElement("Sms"));
            // The virtual request carries no patient data; only the sending user is filled in, and
            // all patient and text attributes are empty.
            smsXMLRoot.SetAttribute("AutonomMode", "true");
            XmlElement ebVirtualSms = smsXML.CreateElement("EBVirtualSms");
            ebVirtualSms.SetAttribute("Check", "true");
            smsXMLRoot.AppendChild(ebVirtualSms);
            // Looks up the current user by id and machine name; when none matches, NameUser is
            // written as an empty string.
            User sendByUser = parent.GetUsers(parent.AisUserId, System.Environment.MachineName).Where(x => x.AisId == parent.AisUserId).FirstOrDefault();
            XmlElement newSms = smsXML.CreateElement("NewSms");
            newSms.SetAttribute("IdPac", "");
            newSms.SetAttribute("IdUser", parent.AisUserId.ToString());
            newSms.SetAttribute("NameUser", sendByUser == null ? string.Empty : sendByUser.Name);
            newSms.SetAttribute("InsurancePac", "");
            newSms.SetAttribute("ForenamePac", "");
            newSms.SetAttribute("SurnamePac", "");
            newSms.SetAttribute("MobileTerm", "");
            newSms.SetAttribute("Text", "");
            smsXMLRoot.AppendChild(newSms);
            MemoryStream memStrIn = new MemoryStream();
            MemoryStream memStrOut = new MemoryStream();
            smsXML.Save(memStrIn);
            eMessage.SendSMS(dlgOwnerHandle, memStrIn, memStrOut);
            // Events are recorded only when the component wrote output; an empty output stream
            // records nothing.
            if (memStrOut.Length > 0) {
                XmlDocument outputDoc = new XmlDocument();
                outputDoc.Load(memStrOut);
                LogSmsAfterSend(outputDoc);
            }
            return null;
        }

        public EMessageInitializationProblems[] RefreshSmsDeliveryStatus() {
            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);

            if (problems.Length > 0) {
                return problems;
            }

            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }

            // Both arguments are passed as strings and must match the component's method signature
            // by name and types. A mismatch makes InvokeMember throw; the exception is only
            // traced, and the method still returns null.
            string daysOffset = "30";
            string idSms = "";
            try {
                // !!!pozor při upgrade defiunice parametrů v IEmmesage se stananou nasledující invokeexception
                eMessageObj.GetType().InvokeMember("RefreshSmsDeliveryStatus", BindingFlags.InvokeMethod, 
                    null, eMessageObj, new object[] { daysOffset, idSms} );
            } catch(Exception e) {
                Trace.WriteLine(e.ToString());
            }
            return null;
            
        }

        public EMessageInitializationProblems[] CheckSmsStatusOnClient() {
            // Pending ids are fetched before the component is built, so nothing is created when
            // there is nothing to check.
            Guid[] ids = parent.GetSmsForStatusCheckOnClient();
            if (ids == null || ids.Length == 0) {
                return null;
            }

            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);

            if (problems.Length > 0) {
                return problems;
            }

            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }

            // diceny - aby se nekontovali powoli;
            Guid[][] idGroups = ids.Select((id, index) => new { id = id, index = index }).GroupBy(x => x.index / 100).Select(grp => grp.Select(x => x.id).ToArray()).ToArray();
            int count = 0;
            foreach (Guid[] idsGroup in idGroups) {
                count++;
                // Each batch is sent as one comma-separated string of GUIDs in their default
                // hyphenated format.
                string smsIdsGroupString = String.Join(",", idsGroup.Select(id => id.ToString()));
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|CheckSmsStatusOnClient - smsIdsGroupString {count}/{idGroups.Length}|{DateTime.Now.ToString("o")}|{smsIdsGroupString}");
                var outputStream = new MemoryStream();
                try {
                    eMessageObj.GetType().InvokeMember("GetSmsDeliveryStatuses", BindingFlags.InvokeMethod,
                                        null, eMessageObj, new object[] { smsIdsGroupString, outputStream });
                } catch (Exception e) {
                    Trace.WriteLine(e.ToString());
                    // A failing batch is traced and skipped, and the remaining batches are still
                    // processed.
                    continue;
                }
                if (outputStream.Length > 0) {
                    XmlDocument outputDoc = new XmlDocument();
                    outputDoc.Load(outputStream);
                    XmlElement outputElement = outputDoc.DocumentElement;
                    // Each batch's root element is handed to the parent on its own, so statuses
                    // are applied batch by batch.
                    parent.SetSmsStatusesOnClient(outputElement);
                }
            }
            return null;
        }

        public EMessageInitializationProblems[] ViewSms(Guid smsId, int dlgOwnerHandle) {
            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);
            if (problems.Length > 0) {
                return problems;
            }
            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }
            var eMessage = eMessageObj as IEMessage;
            XmlDocument smsXML = new XmlDocument { XmlResolver = null };
            XmlElement smsXMLRoot = (XmlElement)smsXML.AppendChild(smsXML.CreateElement("Sms"));
            XmlElement view = smsXML.CreateElement("View");
            smsXMLRoot.AppendChild(view);
            // Requests the component's viewing dialog for a single message, identified by the
            // SmsId attribute.
            view.SetAttribute("SmsId", smsId.ToString());
            MemoryStream memStrIn = new MemoryStream();
            smsXML.Save(memStrIn);
            eMessage.ViewSMS(dlgOwnerHandle, memStrIn);

            return null;
        }

        /// <summary>
        /// Otevře obrazovku za účelem zahájení nového SMS online konverzace s uvedeným pacientem.
        /// </summary>
        public EMessageInitializationProblems[] OpenSmsConversation(Patient pat, int dlgOwnerHandle) {
            EMessageInitializationProblems[] problems;
            object eMessageObj = GetEMessage(out problems);
            if (problems.Length > 0) {
                return problems;
            }

            if (eMessageObj == null) {
                return new EMessageInitializationProblems[] { EMessageInitializationProblems.UnexceptedError };
            }

            var eMessage = eMessageObj as IEMessage;

            int idUser = parent.AisUserId;
            string idPac = pat.PatientAisId;
            // The user's name falls back to an empty string when no user with this id is returned.
            string userName = parent.GetUsers(idUser, System.Environment.MachineName).Where(x => x.AisId == idUser).Select(user => user.Name).FirstOrDefault() ?? string.Empty;
            // Insurance and phone values are extracted by the toolbox from the birth-number field
            // and the contact list.
            string insurance = SmsToolbox.ExtractInsurance(pat.Rc);
            string firstName = pat.Name;
            string phone = SmsToolbox.ExtractPhone(pat.Contacts);

            XmlDocument smsXML = new XmlDocument { XmlResolver = null };
            XmlElement smsXMLRoot = (XmlElement)smsXML.AppendChild(smsXML.CreateElement("Sms"));
            XmlElement form = smsXML.CreateElement("Form");
            // Asks the component to open its received-messages form and show the last
            // conversation, with a new message prefilled for this patient.
            form.SetAttribute("Open", "RECEIVED");
            form.SetAttribute("ShowLastConversation", "true");
            smsXMLRoot.AppendChild(form);
            XmlElement newSms = smsXML.CreateElement("NewSms");
            newSms.SetAttribute("IdPac", idPac);
            newSms.SetAttribute("IdUser", idUser.ToString());
            newSms.SetAttribute("NameUser", userName);
            newSms.SetAttribute("InsurancePac", insurance);
            newSms.SetAttribute("ForenamePac", firstName);
            newSms.SetAttribute("SurnamePac", "");
            newSms.SetAttribute("MobileTerm", phone);
            newSms.SetAttribute("Text", "");
            smsXMLRoot.AppendChild(newSms);
            // FilterStore carries the patient id, alongside the prefilled new message.
            XmlElement filterStoreElement = smsXML.CreateElement("FilterStore");
            filterStoreElement.SetAttribute("IdPac", idPac);
            smsXMLRoot.AppendChild(filterStoreElement);
            MemoryStream memStrIn = new MemoryStream();
            MemoryStream memStrOut = new MemoryStream();
            smsXML.Save(memStrIn);
            eMessage.SendSMS(dlgOwnerHandle, memStrIn, memStrOut);
            return null;
        }

        #endregion

        #endregion

        #region private methods
        /// <summary>
        /// Prepares the resolved component in a fixed order: config XML, product name, optional
        /// Initialize, optional Login, and finally OpenDB. Any exception thrown along the way
        /// propagates to GetEMessage.
        /// </summary>
        private static IEMessage CreateEMessage(ValvivexContainer container, string url, string aisType, string dbId, string userId, IEmessageConfig config, XmlElement initializeData, string username, string password) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+EMessageFactory.CreateEMessage|{DateTime.Now.ToString("o")}|{url}|{aisType}|{dbId}|{userId}");
            var result = container.Resolve<IEMessage>();
            // The config data is treated as an XML fragment and wrapped in a configuration root; a
            // malformed fragment makes LoadXml throw. A null config yields an empty root.
            string configXMLString = "<configuration>" + (config == null ? "" : config.EMessageSMSData) + "</configuration>";
            XmlDocument configXMLDoc = new XmlDocument { XmlResolver = null };
            configXMLDoc.LoadXml(configXMLString);

            // Resolved credentials replace the fragment's login and password only when both are
            // non-blank; otherwise the fragment's own values stay in place.
            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password)) {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|setting credentials from alcatraz|{DateTime.Now.ToString("o")}|{username}");
                EMessageManager.FixCredentialsInConfig(configXMLDoc, username, password);
            }

            if (ssIntf.Enabled) {
                // Only a deep clone is masked for the trace, so the real document keeps the
                // password. Only a direct password child of the root is masked.
                XmlDocument configXMLLogDoc = (XmlDocument)configXMLDoc.CloneNode(true);
                XmlNode passwordLogNode = configXMLLogDoc.DocumentElement.SelectSingleNode("password");
                if (passwordLogNode != null) {
                    passwordLogNode.InnerText = "***";
                }
                Trace.WriteLine($"[{ssIntf.DisplayName}]|result.ConfigXML|{DateTime.Now.ToString("o")}|{configXMLLogDoc.OuterXml}");
            }
            result.ConfigXML = configXMLDoc.OuterXml;
            string dbIdOfConfig = config == null ? null : config.EMessageDbId;
            // Config EMessageDbId wins whenever it is non-null; otherwise the caller's id is used.
            // For example, type DENTIST with id abc gives "DENTIST||abc|1".
            string productName = string.Format("{0}||{1}|1", aisType, dbIdOfConfig == null ? dbId : dbIdOfConfig);
            result.ProductName = productName;
            Type resultType = result.GetType();
            // The version is read from the assembly of the resolved type and gates the reflective
            // calls below.
            Version emessageAssemblyVersion = resultType.Assembly.GetName().Version;
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|emessageAssemblyVersion|{DateTime.Now.ToString("o")}|{emessageAssemblyVersion}");
            if (initializeData != null && new Version("1.0.0.66").CompareTo(emessageAssemblyVersion) <= 0) {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|calling Initialize|{DateTime.Now.ToString("o")}|{initializeData.OuterXml}");
                resultType.InvokeMember("Initialize", BindingFlags.InvokeMethod, null, result, new object[] { initializeData });
            }
            if (new Version("1.0.0.68").CompareTo(emessageAssemblyVersion) <= 0) {
                if ("DENTIST".Equals(aisType)) {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|calling Login skipped - aisType is DENTIST|{DateTime.Now.ToString("o")}");
                }
                else { 
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|calling Login|{DateTime.Now.ToString("o")}|{userId}");
                    resultType.InvokeMember("Login", BindingFlags.InvokeMethod,null, result, new object[] { userId });
                }
            }
            
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|result.OpenDB(url)|{DateTime.Now.ToString("o")}|{url}");
            // OpenDB runs last, after ConfigXML and ProductName are set.
            result.OpenDB(url);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-EMessageUrlResolver.CreateEMessage|{DateTime.Now.ToString("o")}|{result}");
            return result;
        }

        /// <summary>
        /// Adds any missing login or password element as a direct child of the root, then
        /// overwrites both texts. It repeats the non-blank check itself, so it can be called
        /// without one.
        /// </summary>
        private static void FixCredentialsInConfig(XmlDocument configXMLDoc, string username, string password) {
            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password)) {
                XmlNode loginNode = configXMLDoc.DocumentElement.SelectSingleNode("login");
                XmlNode passwordNode = configXMLDoc.DocumentElement.SelectSingleNode("password");
                if (loginNode == null) {
                    loginNode = configXMLDoc.DocumentElement.AppendChild(configXMLDoc.CreateElement("login"));
                }
                if (passwordNode == null) {
                    passwordNode = configXMLDoc.DocumentElement.AppendChild(configXMLDoc.CreateElement("password"));
                }
                loginNode.InnerText = username;
                passwordNode.InnerText = password;
            }
        }


        private static XmlElement GetFixedInitializeElementData(XmlElement xmlE, string aisType, string aisUrl) {
            XmlDocument initializeData = new XmlDocument();
            XmlElement initializeDataElement = initializeData.CreateElement("InitStruct");
            XmlElement initializeDataRoot = xmlE.OwnerDocument.DocumentElement;
            initializeDataElement.InnerXml = initializeDataRoot.InnerXml;
            if (initializeDataElement.SelectSingleNode("AisType") == null) {
                XmlElement aisTypeElement = initializeData.CreateElement("AisType");
                aisTypeElement.InnerText = aisType;
                initializeDataElement.AppendChild(aisTypeElement);
            }
            if (initializeDataElement.SelectSingleNode("AisUrl") == null) {
                XmlElement aisUrlElement = initializeData.CreateElement("AisUrl");
                aisUrlElement.InnerText = aisUrl;
                initializeDataElement.AppendChild(aisUrlElement);
            }
            return initializeDataElement;
        }
        /// <summary>
        /// Vrati xml pro odeslani smsky
        /// </summary>
        /// <param name="apps">apps</param>
        /// <param name="smsTypeAction">Definuje spadá SMS do standardní(None) nebo do vlastní kategorie(OwnActionType) </param>
        /// <param name="smsInAutoMode">Paremeter se uplatní jen pokud je smsTypeAction = SmsForActionTypeEnum.None a určuje zda se pošle hned nebo ve stavu připravena</param>
        /// <returns>Xml pro odeslani smsky</returns>
        private XmlDocument BuildSmsXml(Appointment[] apps, SmsForActionTypeEnum smsTypeAction, bool smsInAutoMode) {
            // Delegates XML building to the toolbox with the same action-type and auto-mode rules.
            return smsToolbox.BuildSmsXml(apps, smsTypeAction, smsInAutoMode);
        }

        private XmlDocument getXmlToSendByNummber(Patient pac, string phoneNumber) {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Sms");
            doc.AppendChild(root);

            XmlElement formElm = doc.CreateElement("Form");
            ((XmlElement)doc.DocumentElement.AppendChild(formElm)).SetAttribute("Open", "ADD");
            User sendByUser = parent.GetUsers(parent.AisUserId, System.Environment.MachineName).Where(x => x.AisId == parent.AisUserId).FirstOrDefault();

            XmlElement newSmsElm = doc.CreateElement("NewSms");
            newSmsElm.SetAttribute("IdPac", pac.PatientAisId);
            newSmsElm.SetAttribute("IdUser", parent.AisUserId.ToString());
            newSmsElm.SetAttribute("NameUser", sendByUser == null ? string.Empty : sendByUser.Name);
            // The insurance value is the birth-number field with slashes removed and trimmed; for
            // example, "123456/7890" becomes "1234567890".
            newSmsElm.SetAttribute("InsurancePac", pac.Rc.Replace("/", "").Trim());
            newSmsElm.SetAttribute("ForenamePac", pac.Name);
            newSmsElm.SetAttribute("SurnamePac", "");
            newSmsElm.SetAttribute("MobileTerm", phoneNumber);
            newSmsElm.SetAttribute("Text", "");
            doc.DocumentElement.AppendChild(newSmsElm);
            return doc;
        }

        /// <summary>
        /// Creates one event per DataItem in the request, all with source type "appointment" and
        /// the given event type, and sends the whole list to the parent in a single call, even when
        /// it is empty.
        /// </summary>
        private void LogSms(System.Xml.XmlDocument doc, Guid eventType) {
            List<EventData> datas = new List<EventData>();

            // zde je volba na jaky TAG misto DataItem se budou logovat SMSky. asi i jiny eventtype pro ten ESMS, aby se odlišily od odeslaných
            foreach (XmlElement item in doc.SelectNodes("Sms/DataArray/DataItem")) {

                // zaloguj udalost
                EventData data = new EventData();
                // Guid.Parse throws FormatException when an SmsId or SourceId attribute is missing
                // or malformed, which stops the logging.
                data.Id = Guid.Parse(item.GetAttribute("SmsId"));
                data.SourceId = Guid.Parse(item.GetAttribute("SourceId"));
                data.SourceType = "appointment";
                data.EventTypeId = eventType;
                // The whole DataItem element is kept as the event detail.
                data.EventDetailData = item;

                datas.Add(data);
            }
            parent.SetEvents(datas.ToArray());
        }

        /// <summary>
        /// Logs the component's output with a fixed event type and no SourceId, one event per
        /// output DataItem.
        /// </summary>
        private void LogSmsAfterSend(XmlDocument outputDoc) {
            List<EventData> eventsList = new List<EventData>();

            // pomalu se casem mozna prechazime na posilani VS
            foreach (XmlElement item in outputDoc.SelectNodes("Sms/DataArray/DataItem")) {
                // zaloguj udalost
                EventData evt = new EventData();
                evt.Id = Guid.Parse(item.GetAttribute("SmsId"));
                evt.SourceType = "appointment";
                evt.EventTypeId = new Guid("6897774c-a14e-4d3e-a3d3-303f84133020");
                evt.EventDetailData = item;

                eventsList.Add(evt);
            }
            parent.SetEvents(eventsList.ToArray());
        }

        /// <summary>
        /// Both outputs start as null and stay null when the parent holds no credential service or
        /// when the stored credential lacks a non-blank login or password.
        /// </summary>
        private void ObtainCredentialsFromAlcatraz(out string username, out string password, string provider) {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ObtainCredentialsFromAlcatraz|{DateTime.Now.ToString("o")}|{provider}");
            username = null;
            password = null;
            var alcatrazService = parent.AlcatrazService as IAlcatrazService;
            if (alcatrazService != null) {
                string credentialTarget;
                if ("O2".Equals(provider)) {
                    credentialTarget = ALCATRAZ_EMESSAGE_TARGET_O2;
                }
                else {
                    credentialTarget = ALCATRAZ_EMESSAGE_TARGET;
                }
                // The target name is chosen from the provider value: one value selects the second
                // target constant, and any other value selects the first.
                var cred = alcatrazService.LoadCredential(credentialTarget);
                if (cred != null && !string.IsNullOrWhiteSpace(cred.LoginName) && !string.IsNullOrWhiteSpace(cred.Password)) {
                    username = cred.LoginName;
                    password = cred.Password;
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ObtainCredentialsFromAlcatraz|{DateTime.Now.ToString("o")}|{username}");
            return;
        }

        private void SendSmsLogic(IEMessage eMessage, List<AppointmentCli> richApps, Guid eventType, int dlgOwnerHandle, SmsForActionTypeEnum smsTypeAction, bool smsInAutoMode) {
            // Drops null appointments, then trims every patient name in place before the XML is
            // built.
            richApps = richApps.Where(x => x != null).ToList();
            foreach (AppointmentCli appCli in richApps) {
                foreach (Patient pat in appCli.Patients) {
                    pat.Name = pat.Name.Trim();
                }
            }
            // Converts the client appointments and builds the request through the toolbox.
            XmlDocument xml = this.BuildSmsXml(DataManager.AppCliToApp(richApps), smsTypeAction, smsInAutoMode);
            int count = xml.SelectNodes("/Sms/DataArray/DataItem").Count;
            MemoryStream memStrIn = new MemoryStream();
            MemoryStream memStrOut = new MemoryStream();
            xml.Save(memStrIn);
            eMessage.SendSMS(dlgOwnerHandle, memStrIn, memStrOut);
            // Request events are logged right after sending, whatever the component returns;
            // output events follow only when the output stream has content.
            LogSms(xml, eventType);

            if (memStrOut.Length == 0) {
                return;
            }
            XmlDocument outputDoc = new XmlDocument();
            outputDoc.Load(memStrOut);
            LogSmsAfterSend(outputDoc);

        }

        #endregion
    }
}
