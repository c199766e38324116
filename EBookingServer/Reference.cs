using ebooking.web.services.aisDat1;
using System.Xml.Serialization;
using System;
using System.ServiceModel;
using System.Threading.Tasks;


[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
public enum gender {
    
    UNKNOWN,
    
    FEMALE,
    
    MALE,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
public enum prescriptionDeliveryType {
    
    PICKUP,
    
    MAIL,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
public enum productStatus {
    
    UNKNOWN,
    
    REGISTERED,
    
    SUBMITTED,
    
    JOINED,
    
    NOTJOINED,
    
    DEACTIVATED,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
public enum timeLockSequenceType {
    
    INSTITUTION,
    
    PHYSICIAN,
    
    CALENDAR,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.valvivex.com/assist", ConfigurationName="Life")]
public interface Life {
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    acceptAppointmentsResponse acceptAppointments(acceptAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<acceptAppointmentsResponse> acceptAppointmentsAsync(acceptAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    acceptPrescriptionsResponse acceptPrescriptions(acceptPrescriptions request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<acceptPrescriptionsResponse> acceptPrescriptionsAsync(acceptPrescriptions request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    activateOrganizationResponse activateOrganization(activateOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<activateOrganizationResponse> activateOrganizationAsync(activateOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    adjustAppointmentResponse adjustAppointment(adjustAppointment request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<adjustAppointmentResponse> adjustAppointmentAsync(adjustAppointment request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    closeSessionResponse closeSession(closeSession request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<closeSessionResponse> closeSessionAsync(closeSession request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    createAppointmentsResponse createAppointments(createAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<createAppointmentsResponse> createAppointmentsAsync(createAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    createTimeLockSequencesResponse createTimeLockSequences(createTimeLockSequences request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<createTimeLockSequencesResponse> createTimeLockSequencesAsync(createTimeLockSequences request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    downloadMedicalDataResponse downloadMedicalData(downloadMedicalData request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<downloadMedicalDataResponse> downloadMedicalDataAsync(downloadMedicalData request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    getClientVersionResponse getClientVersion(getClientVersion request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getClientVersionResponse> getClientVersionAsync(getClientVersion request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getEsAdminUrlResponse getEsAdminUrl(getEsAdminUrl request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getEsAdminUrlResponse> getEsAdminUrlAsync(getEsAdminUrl request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getLastErrorResponse getLastError(getLastError request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getLastErrorResponse> getLastErrorAsync(getLastError request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getMessagesResponse getMessages(getMessages request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getMessagesResponse> getMessagesAsync(getMessages request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getOrderableDrugsResponse getOrderableDrugs(getOrderableDrugs request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getOrderableDrugsResponse> getOrderableDrugsAsync(getOrderableDrugs request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getOrganizationProductStatusResponse getOrganizationProductStatus(getOrganizationProductStatus request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getOrganizationProductStatusResponse> getOrganizationProductStatusAsync(getOrganizationProductStatus request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getPatientInfoResponse getPatientInfo(getPatientInfo request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getPatientInfoResponse> getPatientInfoAsync(getPatientInfo request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getPatientProductStatusResponse getPatientProductStatus(getPatientProductStatus request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getPatientProductStatusResponse> getPatientProductStatusAsync(getPatientProductStatus request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getPendingAppointmentCountResponse getPendingAppointmentCount(getPendingAppointmentCount request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getPendingAppointmentCountResponse> getPendingAppointmentCountAsync(getPendingAppointmentCount request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getPendingAppointmentsResponse getPendingAppointments(getPendingAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getPendingAppointmentsResponse> getPendingAppointmentsAsync(getPendingAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getPendingPrescriptionCountResponse getPendingPrescriptionCount(getPendingPrescriptionCount request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getPendingPrescriptionCountResponse> getPendingPrescriptionCountAsync(getPendingPrescriptionCount request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getPendingPrescriptionsResponse getPendingPrescriptions(getPendingPrescriptions request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getPendingPrescriptionsResponse> getPendingPrescriptionsAsync(getPendingPrescriptions request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getServerVersionResponse getServerVersion(getServerVersion request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getServerVersionResponse> getServerVersionAsync(getServerVersion request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    getUnreadMessageCountResponse getUnreadMessageCount(getUnreadMessageCount request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<getUnreadMessageCountResponse> getUnreadMessageCountAsync(getUnreadMessageCount request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    isPatientIdentifiedResponse isPatientIdentified(isPatientIdentified request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<isPatientIdentifiedResponse> isPatientIdentifiedAsync(isPatientIdentified request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    loginOrganizationResponse loginOrganization(loginOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<loginOrganizationResponse> loginOrganizationAsync(loginOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    markMessageAsReadResponse markMessageAsRead(markMessageAsRead request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<markMessageAsReadResponse> markMessageAsReadAsync(markMessageAsRead request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    openSessionResponse openSession(openSession request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<openSessionResponse> openSessionAsync(openSession request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    registerOrganizationResponse registerOrganization(registerOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<registerOrganizationResponse> registerOrganizationAsync(registerOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    registerPatientResponse registerPatient(registerPatient request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<registerPatientResponse> registerPatientAsync(registerPatient request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    rejectAppointmentsResponse rejectAppointments(rejectAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<rejectAppointmentsResponse> rejectAppointmentsAsync(rejectAppointments request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    rejectPrescriptionsResponse rejectPrescriptions(rejectPrescriptions request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<rejectPrescriptionsResponse> rejectPrescriptionsAsync(rejectPrescriptions request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    sendMessageResponse sendMessage(sendMessage request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<sendMessageResponse> sendMessageAsync(sendMessage request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    setLanguageResponse setLanguage(setLanguage request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<setLanguageResponse> setLanguageAsync(setLanguage request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    setPatientIdentifiedResponse setPatientIdentified(setPatientIdentified request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<setPatientIdentifiedResponse> setPatientIdentifiedAsync(setPatientIdentified request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    synchronizeAppointmentsConfigurationResponse synchronizeAppointmentsConfiguration(synchronizeAppointmentsConfiguration request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<synchronizeAppointmentsConfigurationResponse> synchronizeAppointmentsConfigurationAsync(synchronizeAppointmentsConfiguration request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    synchronizeCalendarResponse synchronizeCalendar(synchronizeCalendar request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<synchronizeCalendarResponse> synchronizeCalendarAsync(synchronizeCalendar request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    synchronizeOrderableDrugsResponse synchronizeOrderableDrugs(synchronizeOrderableDrugs request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<synchronizeOrderableDrugsResponse> synchronizeOrderableDrugsAsync(synchronizeOrderableDrugs request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    testGrantAccessRightsResponse testGrantAccessRights(testGrantAccessRights request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<testGrantAccessRightsResponse> testGrantAccessRightsAsync(testGrantAccessRights request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    updateOrganizationResponse updateOrganization(updateOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<updateOrganizationResponse> updateOrganizationAsync(updateOrganization request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute()]
    [System.ServiceModel.ServiceKnownType(typeof(wsObject))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
    uploadMedicalDataResponse uploadMedicalData(uploadMedicalData request);
    
    [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
    System.Threading.Tasks.Task<uploadMedicalDataResponse> uploadMedicalDataAsync(uploadMedicalData request);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.valvivex.com/assist")]
public enum appointmentStatus {
    
    REQUESTED,
    
    CANCELLED,
    
    ORPHANED,
}
