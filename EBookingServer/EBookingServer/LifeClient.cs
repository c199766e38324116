#pragma warning disable 1591

using ebooking.web.services.aisDat1;

namespace EBookingServer
{
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LifeClient : System.ServiceModel.ClientBase<Life>, Life {
        
        public LifeClient() {
        }
        
        public LifeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LifeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LifeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LifeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public int acceptAppointments(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification) {
            acceptAppointments inValue = new acceptAppointments();
            inValue.sessionId = sessionId;
            inValue.appointmentReceipts = appointmentReceipts;
            inValue.skipNotification = skipNotification;
            acceptAppointmentsResponse retVal = ((Life)(this)).acceptAppointments(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<acceptAppointmentsResponse> acceptAppointmentsAsync(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification) {
            acceptAppointments inValue = new acceptAppointments();
            inValue.sessionId = sessionId;
            inValue.appointmentReceipts = appointmentReceipts;
            inValue.skipNotification = skipNotification;
            return ((Life)(this)).acceptAppointmentsAsync(inValue);
        }
        
        public int acceptPrescriptions(string sessionId, prescriptionReceipt[] prescriptionReceipts, bool skipNotification) {
            acceptPrescriptions inValue = new acceptPrescriptions();
            inValue.sessionId = sessionId;
            inValue.prescriptionReceipts = prescriptionReceipts;
            inValue.skipNotification = skipNotification;
            acceptPrescriptionsResponse retVal = ((Life)(this)).acceptPrescriptions(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<acceptPrescriptionsResponse> acceptPrescriptionsAsync(string sessionId, prescriptionReceipt[] prescriptionReceipts, bool skipNotification) {
            acceptPrescriptions inValue = new acceptPrescriptions();
            inValue.sessionId = sessionId;
            inValue.prescriptionReceipts = prescriptionReceipts;
            inValue.skipNotification = skipNotification;
            return ((Life)(this)).acceptPrescriptionsAsync(inValue);
        }
        
        public int activateOrganization(string sessionId, string valvivexUid, string activationCode) {
            activateOrganization inValue = new activateOrganization();
            inValue.sessionId = sessionId;
            inValue.valvivexUid = valvivexUid;
            inValue.activationCode = activationCode;
            activateOrganizationResponse retVal = ((Life)(this)).activateOrganization(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<activateOrganizationResponse> activateOrganizationAsync(string sessionId, string valvivexUid, string activationCode) {
            activateOrganization inValue = new activateOrganization();
            inValue.sessionId = sessionId;
            inValue.valvivexUid = valvivexUid;
            inValue.activationCode = activationCode;
            return ((Life)(this)).activateOrganizationAsync(inValue);
        }
        
        public int adjustAppointment(string sessionId, appointmentReceipt originalAppointmentReceipt, appointment adjustedAppointment, bool skipNotification) {
            adjustAppointment inValue = new adjustAppointment();
            inValue.sessionId = sessionId;
            inValue.originalAppointmentReceipt = originalAppointmentReceipt;
            inValue.adjustedAppointment = adjustedAppointment;
            inValue.skipNotification = skipNotification;
            adjustAppointmentResponse retVal = ((Life)(this)).adjustAppointment(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<adjustAppointmentResponse> adjustAppointmentAsync(string sessionId, appointmentReceipt originalAppointmentReceipt, appointment adjustedAppointment, bool skipNotification) {
            adjustAppointment inValue = new adjustAppointment();
            inValue.sessionId = sessionId;
            inValue.originalAppointmentReceipt = originalAppointmentReceipt;
            inValue.adjustedAppointment = adjustedAppointment;
            inValue.skipNotification = skipNotification;
            return ((Life)(this)).adjustAppointmentAsync(inValue);
        }
        
        public int closeSession(string sessionId) {
            closeSession inValue = new closeSession();
            inValue.sessionId = sessionId;
            closeSessionResponse retVal = ((Life)(this)).closeSession(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<closeSessionResponse> closeSessionAsync(string sessionId) {
            closeSession inValue = new closeSession();
            inValue.sessionId = sessionId;
            return ((Life)(this)).closeSessionAsync(inValue);
        }
        
        public int createAppointments(string sessionId, appointment[] appointments, bool skipNotification, out appointmentReceipt[] appointmentReceipts) {
            createAppointments inValue = new createAppointments();
            inValue.sessionId = sessionId;
            inValue.appointments = appointments;
            inValue.skipNotification = skipNotification;
            createAppointmentsResponse retVal = ((Life)(this)).createAppointments(inValue);
            appointmentReceipts = retVal.appointmentReceipts;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<createAppointmentsResponse> createAppointmentsAsync(createAppointments request) {
            return base.Channel.createAppointmentsAsync(request);
        }
        
        public int createTimeLockSequences(string sessionId, string from, string until, timeLockSequence[] timeLockSequences) {
            createTimeLockSequences inValue = new createTimeLockSequences();
            inValue.sessionId = sessionId;
            inValue.from = from;
            inValue.until = until;
            inValue.timeLockSequences = timeLockSequences;
            createTimeLockSequencesResponse retVal = ((Life)(this)).createTimeLockSequences(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<createTimeLockSequencesResponse> createTimeLockSequencesAsync(string sessionId, string from, string until, timeLockSequence[] timeLockSequences) {
            createTimeLockSequences inValue = new createTimeLockSequences();
            inValue.sessionId = sessionId;
            inValue.from = from;
            inValue.until = until;
            inValue.timeLockSequences = timeLockSequences;
            return ((Life)(this)).createTimeLockSequencesAsync(inValue);
        }
        
        public int downloadMedicalData(string sessionId, string patientId, string mimeType, string[] classifications, string fromDate, string untilDate, out medicalContent content) {
            downloadMedicalData inValue = new downloadMedicalData();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            inValue.mimeType = mimeType;
            inValue.classifications = classifications;
            inValue.fromDate = fromDate;
            inValue.untilDate = untilDate;
            downloadMedicalDataResponse retVal = ((Life)(this)).downloadMedicalData(inValue);
            content = retVal.content;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<downloadMedicalDataResponse> downloadMedicalDataAsync(downloadMedicalData request) {
            return base.Channel.downloadMedicalDataAsync(request);
        }
        
        public int getClientVersion(string sessionId, out string clientVersion) {
            getClientVersion inValue = new getClientVersion();
            inValue.sessionId = sessionId;
            getClientVersionResponse retVal = ((Life)(this)).getClientVersion(inValue);
            clientVersion = retVal.clientVersion;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getClientVersionResponse> getClientVersionAsync(getClientVersion request) {
            return base.Channel.getClientVersionAsync(request);
        }
        
        public int getEsAdminUrl(string sessionId, out string url) {
            getEsAdminUrl inValue = new getEsAdminUrl();
            inValue.sessionId = sessionId;
            getEsAdminUrlResponse retVal = ((Life)(this)).getEsAdminUrl(inValue);
            url = retVal.url;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getEsAdminUrlResponse> getEsAdminUrlAsync(getEsAdminUrl request) {
            return base.Channel.getEsAdminUrlAsync(request);
        }
        
        public int getLastError(string sessionId, out errorObject errorObject) {
            getLastError inValue = new getLastError();
            inValue.sessionId = sessionId;
            getLastErrorResponse retVal = ((Life)(this)).getLastError(inValue);
            errorObject = retVal.errorObject;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getLastErrorResponse> getLastErrorAsync(getLastError request) {
            return base.Channel.getLastErrorAsync(request);
        }
        
        public int getMessages(string sessionId, string fromDate, string untilDate, bool includeReadMessages, out message[] messages) {
            getMessages inValue = new getMessages();
            inValue.sessionId = sessionId;
            inValue.fromDate = fromDate;
            inValue.untilDate = untilDate;
            inValue.includeReadMessages = includeReadMessages;
            getMessagesResponse retVal = ((Life)(this)).getMessages(inValue);
            messages = retVal.messages;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getMessagesResponse> getMessagesAsync(getMessages request) {
            return base.Channel.getMessagesAsync(request);
        }
        
        public int getOrderableDrugs(string sessionId, string patientId, out orderableDrug[] orderableDrugs) {
            getOrderableDrugs inValue = new getOrderableDrugs();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            getOrderableDrugsResponse retVal = ((Life)(this)).getOrderableDrugs(inValue);
            orderableDrugs = retVal.orderableDrugs;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getOrderableDrugsResponse> getOrderableDrugsAsync(getOrderableDrugs request) {
            return base.Channel.getOrderableDrugsAsync(request);
        }
        
        public int getOrganizationProductStatus(string sessionId, string organizationId, string product, out productStatus organizationProductStatus) {
            getOrganizationProductStatus inValue = new getOrganizationProductStatus();
            inValue.sessionId = sessionId;
            inValue.organizationId = organizationId;
            inValue.product = product;
            getOrganizationProductStatusResponse retVal = ((Life)(this)).getOrganizationProductStatus(inValue);
            organizationProductStatus = retVal.organizationProductStatus;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getOrganizationProductStatusResponse> getOrganizationProductStatusAsync(getOrganizationProductStatus request) {
            return base.Channel.getOrganizationProductStatusAsync(request);
        }
        
        public int getPatientInfo(string sessionId, string patientId, out patient patient) {
            getPatientInfo inValue = new getPatientInfo();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            getPatientInfoResponse retVal = ((Life)(this)).getPatientInfo(inValue);
            patient = retVal.patient;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getPatientInfoResponse> getPatientInfoAsync(getPatientInfo request) {
            return base.Channel.getPatientInfoAsync(request);
        }
        
        public int getPatientProductStatus(string sessionId, string patientId, string product, out productStatus patientProductStatus) {
            getPatientProductStatus inValue = new getPatientProductStatus();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            inValue.product = product;
            getPatientProductStatusResponse retVal = ((Life)(this)).getPatientProductStatus(inValue);
            patientProductStatus = retVal.patientProductStatus;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getPatientProductStatusResponse> getPatientProductStatusAsync(getPatientProductStatus request) {
            return base.Channel.getPatientProductStatusAsync(request);
        }
        
        public int getPendingAppointmentCount(string sessionId, string calendarId, out int appointmentCount) {
            getPendingAppointmentCount inValue = new getPendingAppointmentCount();
            inValue.sessionId = sessionId;
            inValue.calendarId = calendarId;
            getPendingAppointmentCountResponse retVal = ((Life)(this)).getPendingAppointmentCount(inValue);
            appointmentCount = retVal.appointmentCount;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getPendingAppointmentCountResponse> getPendingAppointmentCountAsync(getPendingAppointmentCount request) {
            return base.Channel.getPendingAppointmentCountAsync(request);
        }
        
        public int getPendingAppointments(string sessionId, string calendarId, out appointment[] appointments) {
            getPendingAppointments inValue = new getPendingAppointments();
            inValue.sessionId = sessionId;
            inValue.calendarId = calendarId;
            getPendingAppointmentsResponse retVal = ((Life)(this)).getPendingAppointments(inValue);
            appointments = retVal.appointments;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getPendingAppointmentsResponse> getPendingAppointmentsAsync(getPendingAppointments request) {
            return base.Channel.getPendingAppointmentsAsync(request);
        }
        
        public int getPendingPrescriptionCount(string sessionId, out int prescriptionCount) {
            getPendingPrescriptionCount inValue = new getPendingPrescriptionCount();
            inValue.sessionId = sessionId;
            getPendingPrescriptionCountResponse retVal = ((Life)(this)).getPendingPrescriptionCount(inValue);
            prescriptionCount = retVal.prescriptionCount;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getPendingPrescriptionCountResponse> getPendingPrescriptionCountAsync(getPendingPrescriptionCount request) {
            return base.Channel.getPendingPrescriptionCountAsync(request);
        }
        
        public int getPendingPrescriptions(string sessionId, out prescription[] prescriptions) {
            getPendingPrescriptions inValue = new getPendingPrescriptions();
            inValue.sessionId = sessionId;
            getPendingPrescriptionsResponse retVal = ((Life)(this)).getPendingPrescriptions(inValue);
            prescriptions = retVal.prescriptions;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getPendingPrescriptionsResponse> getPendingPrescriptionsAsync(getPendingPrescriptions request) {
            return base.Channel.getPendingPrescriptionsAsync(request);
        }
        
        public int getServerVersion(string sessionId, out string serverVersion) {
            getServerVersion inValue = new getServerVersion();
            inValue.sessionId = sessionId;
            getServerVersionResponse retVal = ((Life)(this)).getServerVersion(inValue);
            serverVersion = retVal.serverVersion;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getServerVersionResponse> getServerVersionAsync(getServerVersion request) {
            return base.Channel.getServerVersionAsync(request);
        }
        
        public int getUnreadMessageCount(string sessionId, out int messageCount) {
            getUnreadMessageCount inValue = new getUnreadMessageCount();
            inValue.sessionId = sessionId;
            getUnreadMessageCountResponse retVal = ((Life)(this)).getUnreadMessageCount(inValue);
            messageCount = retVal.messageCount;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<getUnreadMessageCountResponse> getUnreadMessageCountAsync(getUnreadMessageCount request) {
            return base.Channel.getUnreadMessageCountAsync(request);
        }
        
        public int isPatientIdentified(string sessionId, string patientId, out bool identified) {
            isPatientIdentified inValue = new isPatientIdentified();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            isPatientIdentifiedResponse retVal = ((Life)(this)).isPatientIdentified(inValue);
            identified = retVal.identified;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<isPatientIdentifiedResponse> isPatientIdentifiedAsync(isPatientIdentified request) {
            return base.Channel.isPatientIdentifiedAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        acceptAppointmentsResponse Life.acceptAppointments(acceptAppointments request) {
            return base.Channel.acceptAppointments(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<acceptAppointmentsResponse> Life.acceptAppointmentsAsync(acceptAppointments request) {
            return base.Channel.acceptAppointmentsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        acceptPrescriptionsResponse Life.acceptPrescriptions(acceptPrescriptions request) {
            return base.Channel.acceptPrescriptions(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<acceptPrescriptionsResponse> Life.acceptPrescriptionsAsync(acceptPrescriptions request) {
            return base.Channel.acceptPrescriptionsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        activateOrganizationResponse Life.activateOrganization(activateOrganization request) {
            return base.Channel.activateOrganization(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<activateOrganizationResponse> Life.activateOrganizationAsync(activateOrganization request) {
            return base.Channel.activateOrganizationAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        adjustAppointmentResponse Life.adjustAppointment(adjustAppointment request) {
            return base.Channel.adjustAppointment(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<adjustAppointmentResponse> Life.adjustAppointmentAsync(adjustAppointment request) {
            return base.Channel.adjustAppointmentAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        closeSessionResponse Life.closeSession(closeSession request) {
            return base.Channel.closeSession(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<closeSessionResponse> Life.closeSessionAsync(closeSession request) {
            return base.Channel.closeSessionAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        createAppointmentsResponse Life.createAppointments(createAppointments request) {
            return base.Channel.createAppointments(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        createTimeLockSequencesResponse Life.createTimeLockSequences(createTimeLockSequences request) {
            return base.Channel.createTimeLockSequences(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createTimeLockSequencesResponse> Life.createTimeLockSequencesAsync(createTimeLockSequences request) {
            return base.Channel.createTimeLockSequencesAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        downloadMedicalDataResponse Life.downloadMedicalData(downloadMedicalData request) {
            return base.Channel.downloadMedicalData(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getClientVersionResponse Life.getClientVersion(getClientVersion request) {
            return base.Channel.getClientVersion(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getEsAdminUrlResponse Life.getEsAdminUrl(getEsAdminUrl request) {
            return base.Channel.getEsAdminUrl(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getLastErrorResponse Life.getLastError(getLastError request) {
            return base.Channel.getLastError(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getMessagesResponse Life.getMessages(getMessages request) {
            return base.Channel.getMessages(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getOrderableDrugsResponse Life.getOrderableDrugs(getOrderableDrugs request) {
            return base.Channel.getOrderableDrugs(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getOrganizationProductStatusResponse Life.getOrganizationProductStatus(getOrganizationProductStatus request) {
            return base.Channel.getOrganizationProductStatus(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPatientInfoResponse Life.getPatientInfo(getPatientInfo request) {
            return base.Channel.getPatientInfo(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPatientProductStatusResponse Life.getPatientProductStatus(getPatientProductStatus request) {
            return base.Channel.getPatientProductStatus(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPendingAppointmentCountResponse Life.getPendingAppointmentCount(getPendingAppointmentCount request) {
            return base.Channel.getPendingAppointmentCount(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPendingAppointmentsResponse Life.getPendingAppointments(getPendingAppointments request) {
            return base.Channel.getPendingAppointments(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPendingPrescriptionCountResponse Life.getPendingPrescriptionCount(getPendingPrescriptionCount request) {
            return base.Channel.getPendingPrescriptionCount(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPendingPrescriptionsResponse Life.getPendingPrescriptions(getPendingPrescriptions request) {
            return base.Channel.getPendingPrescriptions(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getServerVersionResponse Life.getServerVersion(getServerVersion request) {
            return base.Channel.getServerVersion(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getUnreadMessageCountResponse Life.getUnreadMessageCount(getUnreadMessageCount request) {
            return base.Channel.getUnreadMessageCount(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        isPatientIdentifiedResponse Life.isPatientIdentified(isPatientIdentified request) {
            return base.Channel.isPatientIdentified(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loginOrganizationResponse Life.loginOrganization(loginOrganization request) {
            return base.Channel.loginOrganization(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loginOrganizationResponse> Life.loginOrganizationAsync(loginOrganization request) {
            return base.Channel.loginOrganizationAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        markMessageAsReadResponse Life.markMessageAsRead(markMessageAsRead request) {
            return base.Channel.markMessageAsRead(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<markMessageAsReadResponse> Life.markMessageAsReadAsync(markMessageAsRead request) {
            return base.Channel.markMessageAsReadAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        openSessionResponse Life.openSession(openSession request) {
            return base.Channel.openSession(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        registerOrganizationResponse Life.registerOrganization(registerOrganization request) {
            return base.Channel.registerOrganization(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        registerPatientResponse Life.registerPatient(registerPatient request) {
            return base.Channel.registerPatient(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        rejectAppointmentsResponse Life.rejectAppointments(rejectAppointments request) {
            return base.Channel.rejectAppointments(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<rejectAppointmentsResponse> Life.rejectAppointmentsAsync(rejectAppointments request) {
            return base.Channel.rejectAppointmentsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        rejectPrescriptionsResponse Life.rejectPrescriptions(rejectPrescriptions request) {
            return base.Channel.rejectPrescriptions(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<rejectPrescriptionsResponse> Life.rejectPrescriptionsAsync(rejectPrescriptions request) {
            return base.Channel.rejectPrescriptionsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sendMessageResponse Life.sendMessage(sendMessage request) {
            return base.Channel.sendMessage(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setLanguageResponse Life.setLanguage(setLanguage request) {
            return base.Channel.setLanguage(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setLanguageResponse> Life.setLanguageAsync(setLanguage request) {
            return base.Channel.setLanguageAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setPatientIdentifiedResponse Life.setPatientIdentified(setPatientIdentified request) {
            return base.Channel.setPatientIdentified(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setPatientIdentifiedResponse> Life.setPatientIdentifiedAsync(setPatientIdentified request) {
            return base.Channel.setPatientIdentifiedAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        synchronizeAppointmentsConfigurationResponse Life.synchronizeAppointmentsConfiguration(synchronizeAppointmentsConfiguration request) {
            return base.Channel.synchronizeAppointmentsConfiguration(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<synchronizeAppointmentsConfigurationResponse> Life.synchronizeAppointmentsConfigurationAsync(synchronizeAppointmentsConfiguration request) {
            return base.Channel.synchronizeAppointmentsConfigurationAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        synchronizeCalendarResponse Life.synchronizeCalendar(synchronizeCalendar request) {
            return base.Channel.synchronizeCalendar(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        synchronizeOrderableDrugsResponse Life.synchronizeOrderableDrugs(synchronizeOrderableDrugs request) {
            return base.Channel.synchronizeOrderableDrugs(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<synchronizeOrderableDrugsResponse> Life.synchronizeOrderableDrugsAsync(synchronizeOrderableDrugs request) {
            return base.Channel.synchronizeOrderableDrugsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        testGrantAccessRightsResponse Life.testGrantAccessRights(testGrantAccessRights request) {
            return base.Channel.testGrantAccessRights(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<testGrantAccessRightsResponse> Life.testGrantAccessRightsAsync(testGrantAccessRights request) {
            return base.Channel.testGrantAccessRightsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        updateOrganizationResponse Life.updateOrganization(updateOrganization request) {
            return base.Channel.updateOrganization(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updateOrganizationResponse> Life.updateOrganizationAsync(updateOrganization request) {
            return base.Channel.updateOrganizationAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        uploadMedicalDataResponse Life.uploadMedicalData(uploadMedicalData request) {
            return base.Channel.uploadMedicalData(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<uploadMedicalDataResponse> Life.uploadMedicalDataAsync(uploadMedicalData request) {
            return base.Channel.uploadMedicalDataAsync(request);
        }
        
        public int loginOrganization(string sessionId, string organizationId, string key) {
            loginOrganization inValue = new loginOrganization();
            inValue.sessionId = sessionId;
            inValue.organizationId = organizationId;
            inValue.key = key;
            loginOrganizationResponse retVal = ((Life)(this)).loginOrganization(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<loginOrganizationResponse> loginOrganizationAsync(string sessionId, string organizationId, string key) {
            loginOrganization inValue = new loginOrganization();
            inValue.sessionId = sessionId;
            inValue.organizationId = organizationId;
            inValue.key = key;
            return ((Life)(this)).loginOrganizationAsync(inValue);
        }
        
        public int markMessageAsRead(string sessionId, string messageId, bool isRead) {
            markMessageAsRead inValue = new markMessageAsRead();
            inValue.sessionId = sessionId;
            inValue.messageId = messageId;
            inValue.isRead = isRead;
            markMessageAsReadResponse retVal = ((Life)(this)).markMessageAsRead(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<markMessageAsReadResponse> markMessageAsReadAsync(string sessionId, string messageId, bool isRead) {
            markMessageAsRead inValue = new markMessageAsRead();
            inValue.sessionId = sessionId;
            inValue.messageId = messageId;
            inValue.isRead = isRead;
            return ((Life)(this)).markMessageAsReadAsync(inValue);
        }
        
        public int openSession(systemSpecification system, out string sessionId) {
            openSession inValue = new openSession();
            inValue.system = system;
            openSessionResponse retVal = ((Life)(this)).openSession(inValue);
            sessionId = retVal.sessionId;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<openSessionResponse> openSessionAsync(openSession request) {
            return base.Channel.openSessionAsync(request);
        }
        
        public int registerOrganization(string sessionId, string product, organization organization, out string valvivexUid, out string valvivexNumber, out string key) {
            registerOrganization inValue = new registerOrganization();
            inValue.sessionId = sessionId;
            inValue.product = product;
            inValue.organization = organization;
            registerOrganizationResponse retVal = ((Life)(this)).registerOrganization(inValue);
            valvivexUid = retVal.valvivexUid;
            valvivexNumber = retVal.valvivexNumber;
            key = retVal.key;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<registerOrganizationResponse> registerOrganizationAsync(registerOrganization request) {
            return base.Channel.registerOrganizationAsync(request);
        }
        
        public int registerPatient(string sessionId, string product, patient patient, bool forceRegistration, out string valvivexUid, out string valvivexNumber, out string accessCode) {
            registerPatient inValue = new registerPatient();
            inValue.sessionId = sessionId;
            inValue.product = product;
            inValue.patient = patient;
            inValue.forceRegistration = forceRegistration;
            registerPatientResponse retVal = ((Life)(this)).registerPatient(inValue);
            valvivexUid = retVal.valvivexUid;
            valvivexNumber = retVal.valvivexNumber;
            accessCode = retVal.accessCode;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<registerPatientResponse> registerPatientAsync(registerPatient request) {
            return base.Channel.registerPatientAsync(request);
        }
        
        public int rejectAppointments(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification) {
            rejectAppointments inValue = new rejectAppointments();
            inValue.sessionId = sessionId;
            inValue.appointmentReceipts = appointmentReceipts;
            inValue.skipNotification = skipNotification;
            rejectAppointmentsResponse retVal = ((Life)(this)).rejectAppointments(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<rejectAppointmentsResponse> rejectAppointmentsAsync(string sessionId, appointmentReceipt[] appointmentReceipts, bool skipNotification) {
            rejectAppointments inValue = new rejectAppointments();
            inValue.sessionId = sessionId;
            inValue.appointmentReceipts = appointmentReceipts;
            inValue.skipNotification = skipNotification;
            return ((Life)(this)).rejectAppointmentsAsync(inValue);
        }
        
        public int rejectPrescriptions(string sessionId, prescriptionReceipt[] prescriptionReceipts, bool skipNotification) {
            rejectPrescriptions inValue = new rejectPrescriptions();
            inValue.sessionId = sessionId;
            inValue.prescriptionReceipts = prescriptionReceipts;
            inValue.skipNotification = skipNotification;
            rejectPrescriptionsResponse retVal = ((Life)(this)).rejectPrescriptions(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<rejectPrescriptionsResponse> rejectPrescriptionsAsync(string sessionId, prescriptionReceipt[] prescriptionReceipts, bool skipNotification) {
            rejectPrescriptions inValue = new rejectPrescriptions();
            inValue.sessionId = sessionId;
            inValue.prescriptionReceipts = prescriptionReceipts;
            inValue.skipNotification = skipNotification;
            return ((Life)(this)).rejectPrescriptionsAsync(inValue);
        }
        
        public int sendMessage(string sessionId, string recipientId, string subject, string body, string threadId, bool skipNotification, out string messageId) {
            sendMessage inValue = new sendMessage();
            inValue.sessionId = sessionId;
            inValue.recipientId = recipientId;
            inValue.subject = subject;
            inValue.body = body;
            inValue.threadId = threadId;
            inValue.skipNotification = skipNotification;
            sendMessageResponse retVal = ((Life)(this)).sendMessage(inValue);
            messageId = retVal.messageId;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<sendMessageResponse> sendMessageAsync(sendMessage request) {
            return base.Channel.sendMessageAsync(request);
        }
        
        public int setLanguage(string sessionId, string language, string country) {
            setLanguage inValue = new setLanguage();
            inValue.sessionId = sessionId;
            inValue.language = language;
            inValue.country = country;
            setLanguageResponse retVal = ((Life)(this)).setLanguage(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<setLanguageResponse> setLanguageAsync(string sessionId, string language, string country) {
            setLanguage inValue = new setLanguage();
            inValue.sessionId = sessionId;
            inValue.language = language;
            inValue.country = country;
            return ((Life)(this)).setLanguageAsync(inValue);
        }
        
        public int setPatientIdentified(string sessionId, string patientId, bool identified) {
            setPatientIdentified inValue = new setPatientIdentified();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            inValue.identified = identified;
            setPatientIdentifiedResponse retVal = ((Life)(this)).setPatientIdentified(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<setPatientIdentifiedResponse> setPatientIdentifiedAsync(string sessionId, string patientId, bool identified) {
            setPatientIdentified inValue = new setPatientIdentified();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            inValue.identified = identified;
            return ((Life)(this)).setPatientIdentifiedAsync(inValue);
        }
        
        public int synchronizeAppointmentsConfiguration(string sessionId, physician[] physicians, appointmentType[] appointmentTypes, esCalendar[] calendars, physicianAppointmentTypeRelation[] physicianAppointmentTypeRelations, calendarAppointmentTypeRelation[] calendarAppointmentTypeRelations, appointmentConfiguration adminSettings) {
            synchronizeAppointmentsConfiguration inValue = new synchronizeAppointmentsConfiguration();
            inValue.sessionId = sessionId;
            inValue.physicians = physicians;
            inValue.appointmentTypes = appointmentTypes;
            inValue.calendars = calendars;
            inValue.physicianAppointmentTypeRelations = physicianAppointmentTypeRelations;
            inValue.calendarAppointmentTypeRelations = calendarAppointmentTypeRelations;
            inValue.adminSettings = adminSettings;
            synchronizeAppointmentsConfigurationResponse retVal = ((Life)(this)).synchronizeAppointmentsConfiguration(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<synchronizeAppointmentsConfigurationResponse> synchronizeAppointmentsConfigurationAsync(string sessionId, physician[] physicians, appointmentType[] appointmentTypes, esCalendar[] calendars, physicianAppointmentTypeRelation[] physicianAppointmentTypeRelations, calendarAppointmentTypeRelation[] calendarAppointmentTypeRelations, appointmentConfiguration adminSettings) {
            synchronizeAppointmentsConfiguration inValue = new synchronizeAppointmentsConfiguration();
            inValue.sessionId = sessionId;
            inValue.physicians = physicians;
            inValue.appointmentTypes = appointmentTypes;
            inValue.calendars = calendars;
            inValue.physicianAppointmentTypeRelations = physicianAppointmentTypeRelations;
            inValue.calendarAppointmentTypeRelations = calendarAppointmentTypeRelations;
            inValue.adminSettings = adminSettings;
            return ((Life)(this)).synchronizeAppointmentsConfigurationAsync(inValue);
        }
        
        public int synchronizeCalendar(string sessionId, string calendarId, string from, string until, appointment[] appointments, out appointment[] orphanedAppointments) {
            synchronizeCalendar inValue = new synchronizeCalendar();
            inValue.sessionId = sessionId;
            inValue.calendarId = calendarId;
            inValue.from = from;
            inValue.until = until;
            inValue.appointments = appointments;
            synchronizeCalendarResponse retVal = ((Life)(this)).synchronizeCalendar(inValue);
            orphanedAppointments = retVal.orphanedAppointments;
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<synchronizeCalendarResponse> synchronizeCalendarAsync(synchronizeCalendar request) {
            return base.Channel.synchronizeCalendarAsync(request);
        }
        
        public int synchronizeOrderableDrugs(string sessionId, string patientId, orderableDrug[] orderableDrugs) {
            synchronizeOrderableDrugs inValue = new synchronizeOrderableDrugs();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            inValue.orderableDrugs = orderableDrugs;
            synchronizeOrderableDrugsResponse retVal = ((Life)(this)).synchronizeOrderableDrugs(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<synchronizeOrderableDrugsResponse> synchronizeOrderableDrugsAsync(string sessionId, string patientId, orderableDrug[] orderableDrugs) {
            synchronizeOrderableDrugs inValue = new synchronizeOrderableDrugs();
            inValue.sessionId = sessionId;
            inValue.patientId = patientId;
            inValue.orderableDrugs = orderableDrugs;
            return ((Life)(this)).synchronizeOrderableDrugsAsync(inValue);
        }
        
        public int testGrantAccessRights(string sessionId, string username, string password) {
            testGrantAccessRights inValue = new testGrantAccessRights();
            inValue.sessionId = sessionId;
            inValue.username = username;
            inValue.password = password;
            testGrantAccessRightsResponse retVal = ((Life)(this)).testGrantAccessRights(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<testGrantAccessRightsResponse> testGrantAccessRightsAsync(string sessionId, string username, string password) {
            testGrantAccessRights inValue = new testGrantAccessRights();
            inValue.sessionId = sessionId;
            inValue.username = username;
            inValue.password = password;
            return ((Life)(this)).testGrantAccessRightsAsync(inValue);
        }
        
        public int updateOrganization(string sessionId, organization organization) {
            updateOrganization inValue = new updateOrganization();
            inValue.sessionId = sessionId;
            inValue.organization = organization;
            updateOrganizationResponse retVal = ((Life)(this)).updateOrganization(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<updateOrganizationResponse> updateOrganizationAsync(string sessionId, organization organization) {
            updateOrganization inValue = new updateOrganization();
            inValue.sessionId = sessionId;
            inValue.organization = organization;
            return ((Life)(this)).updateOrganizationAsync(inValue);
        }
        
        public int uploadMedicalData(string sessionId, string product, string patientId, medicalContent content, bool skipNotification) {
            uploadMedicalData inValue = new uploadMedicalData();
            inValue.sessionId = sessionId;
            inValue.product = product;
            inValue.patientId = patientId;
            inValue.content = content;
            inValue.skipNotification = skipNotification;
            uploadMedicalDataResponse retVal = ((Life)(this)).uploadMedicalData(inValue);
            return retVal.@return;
        }
        
        public System.Threading.Tasks.Task<uploadMedicalDataResponse> uploadMedicalDataAsync(string sessionId, string product, string patientId, medicalContent content, bool skipNotification) {
            uploadMedicalData inValue = new uploadMedicalData();
            inValue.sessionId = sessionId;
            inValue.product = product;
            inValue.patientId = patientId;
            inValue.content = content;
            inValue.skipNotification = skipNotification;
            return ((Life)(this)).uploadMedicalDataAsync(inValue);
        }
    }
}

#pragma warning restore 1591
