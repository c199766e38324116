[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://cz.valvivex.com/", ConfigurationName="IAuth")]
public interface IAuth {
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisBackupCancel", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupCancelResponse")]
    void AisBackupCancel(System.Guid JobId);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisBackupCancel", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupCancelResponse")]
    System.IAsyncResult BeginAisBackupCancel(System.Guid JobId, System.AsyncCallback callback, object asyncState);
    
    void EndAisBackupCancel(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisBackupGetManifest", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupGetManifestResponse")]
    [return: System.ServiceModel.MessageParameterAttribute(Name="BackupManifest")]
    System.Xml.XmlElement AisBackupGetManifest();
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisBackupGetManifest", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupGetManifestResponse")]
    System.IAsyncResult BeginAisBackupGetManifest(System.AsyncCallback callback, object asyncState);
    
    [return: System.ServiceModel.MessageParameterAttribute(Name="BackupManifest")]
    System.Xml.XmlElement EndAisBackupGetManifest(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisBackupGetStatus", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupGetStatusResponse")]
    System.Nullable<bool> AisBackupGetStatus(out string progress, System.Guid JobId, System.Nullable<int> limit, System.Nullable<int> offset);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisBackupGetStatus", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupGetStatusResponse")]
    System.IAsyncResult BeginAisBackupGetStatus(System.Guid JobId, System.Nullable<int> limit, System.Nullable<int> offset, System.AsyncCallback callback, object asyncState);
    
    System.Nullable<bool> EndAisBackupGetStatus(out string progress, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisBackupInit", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupInitResponse")]
    void AisBackupInit(System.Guid JobId, string backupType, System.Nullable<System.Guid> dbid, string function, string G2ServerUrl);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisBackupInit", ReplyAction="http://cz.valvivex.com/IAuth/AisBackupInitResponse")]
    System.IAsyncResult BeginAisBackupInit(System.Guid JobId, string backupType, System.Nullable<System.Guid> dbid, string function, string G2ServerUrl, System.AsyncCallback callback, object asyncState);
    
    void EndAisBackupInit(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisGetInfoById", ReplyAction="http://cz.valvivex.com/IAuth/AisGetInfoByIdResponse")]
    bool AisGetInfoById(out System.Xml.XmlElement AisManifest, System.Guid AisDbId);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisGetInfoById", ReplyAction="http://cz.valvivex.com/IAuth/AisGetInfoByIdResponse")]
    System.IAsyncResult BeginAisGetInfoById(System.Guid AisDbId, System.AsyncCallback callback, object asyncState);
    
    bool EndAisGetInfoById(out System.Xml.XmlElement AisManifest, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisGetInfoByUrl", ReplyAction="http://cz.valvivex.com/IAuth/AisGetInfoByUrlResponse")]
    bool AisGetInfoByUrl(out System.Xml.XmlElement AisManifest, out string ServerName, out string ServerPort, out System.Guid AisDbId, string AisType, string AisUrl);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisGetInfoByUrl", ReplyAction="http://cz.valvivex.com/IAuth/AisGetInfoByUrlResponse")]
    System.IAsyncResult BeginAisGetInfoByUrl(string AisType, string AisUrl, System.AsyncCallback callback, object asyncState);
    
    bool EndAisGetInfoByUrl(out System.Xml.XmlElement AisManifest, out string ServerName, out string ServerPort, out System.Guid AisDbId, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisInitModule", ReplyAction="http://cz.valvivex.com/IAuth/AisInitModuleResponse")]
    [return: System.ServiceModel.MessageParameterAttribute(Name="AisManifest")]
    System.Xml.XmlElement AisInitModule(System.Guid DbId, string ModuleName, int ModuleVersion);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisInitModule", ReplyAction="http://cz.valvivex.com/IAuth/AisInitModuleResponse")]
    System.IAsyncResult BeginAisInitModule(System.Guid DbId, string ModuleName, int ModuleVersion, System.AsyncCallback callback, object asyncState);
    
    [return: System.ServiceModel.MessageParameterAttribute(Name="AisManifest")]
    System.Xml.XmlElement EndAisInitModule(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisStart", ReplyAction="http://cz.valvivex.com/IAuth/AisStartResponse")]
    void AisStart(System.Guid dbId, string serial, string key, string[] productCode);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisStart", ReplyAction="http://cz.valvivex.com/IAuth/AisStartResponse")]
    System.IAsyncResult BeginAisStart(System.Guid dbId, string serial, string key, string[] productCode, System.AsyncCallback callback, object asyncState);
    
    void EndAisStart(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/AisSubscribe", ReplyAction="http://cz.valvivex.com/IAuth/AisSubscribeResponse")]
    System.Guid AisSubscribe(out System.Xml.XmlElement AisManifest, string AisType, string AisUrl, string Certificate);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/AisSubscribe", ReplyAction="http://cz.valvivex.com/IAuth/AisSubscribeResponse")]
    System.IAsyncResult BeginAisSubscribe(string AisType, string AisUrl, string Certificate, System.AsyncCallback callback, object asyncState);
    
    System.Guid EndAisSubscribe(out System.Xml.XmlElement AisManifest, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/GetCert", ReplyAction="http://cz.valvivex.com/IAuth/GetCertResponse")]
    string GetCert(out int ServerPort);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/GetCert", ReplyAction="http://cz.valvivex.com/IAuth/GetCertResponse")]
    System.IAsyncResult BeginGetCert(System.AsyncCallback callback, object asyncState);
    
    string EndGetCert(out int ServerPort, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/LdapList", ReplyAction="http://cz.valvivex.com/IAuth/LdapListResponse")]
    cz.valvivex.com.LookupAllResult LdapList(out cz.valvivex.com.AuthInfo[] AuthInfos, string Filter, cz.valvivex.com.AuthInfo FirstAuthInfo, cz.valvivex.com.Direction Direction, int Count, int MaxDocumentAge);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/LdapList", ReplyAction="http://cz.valvivex.com/IAuth/LdapListResponse")]
    System.IAsyncResult BeginLdapList(string Filter, cz.valvivex.com.AuthInfo FirstAuthInfo, cz.valvivex.com.Direction Direction, int Count, int MaxDocumentAge, System.AsyncCallback callback, object asyncState);
    
    cz.valvivex.com.LookupAllResult EndLdapList(out cz.valvivex.com.AuthInfo[] AuthInfos, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/LdapLogin", ReplyAction="http://cz.valvivex.com/IAuth/LdapLoginResponse")]
    cz.valvivex.com.AuthResult LdapLogin(out cz.valvivex.com.AuthInfo AuthInfo, string Username, string PasswordEnc);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/LdapLogin", ReplyAction="http://cz.valvivex.com/IAuth/LdapLoginResponse")]
    System.IAsyncResult BeginLdapLogin(string Username, string PasswordEnc, System.AsyncCallback callback, object asyncState);
    
    cz.valvivex.com.AuthResult EndLdapLogin(out cz.valvivex.com.AuthInfo AuthInfo, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/LdapLookup", ReplyAction="http://cz.valvivex.com/IAuth/LdapLookupResponse")]
    cz.valvivex.com.LookupResult LdapLookup(out cz.valvivex.com.AuthInfo AuthInfo, System.Guid Guid);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/LdapLookup", ReplyAction="http://cz.valvivex.com/IAuth/LdapLookupResponse")]
    System.IAsyncResult BeginLdapLookup(System.Guid Guid, System.AsyncCallback callback, object asyncState);
    
    cz.valvivex.com.LookupResult EndLdapLookup(out cz.valvivex.com.AuthInfo AuthInfo, System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IAuth/Logout", ReplyAction="http://cz.valvivex.com/IAuth/LogoutResponse")]
    void Logout();
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IAuth/Logout", ReplyAction="http://cz.valvivex.com/IAuth/LogoutResponse")]
    System.IAsyncResult BeginLogout(System.AsyncCallback callback, object asyncState);
    
    void EndLogout(System.IAsyncResult result);
}

namespace cz.valvivex.com {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Direction", Namespace="http://cz.valvivex.com/")]
    public enum Direction : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Next = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Previous = 1,
    }
}
