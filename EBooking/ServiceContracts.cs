using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml;

[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[ServiceContract(Namespace = "http://cz.valvivex.com/", ConfigurationName = "IAuth")]
public interface IAuth
{
    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisBackupCancel", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupCancelResponse")]
    void AisBackupCancel(Guid JobId);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisBackupCancel", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupCancelResponse")]
    IAsyncResult BeginAisBackupCancel(Guid JobId, AsyncCallback callback, object asyncState);

    void EndAisBackupCancel(IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisBackupGetManifest", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupGetManifestResponse")]
    [return: MessageParameter(Name = "BackupManifest")]
    XmlElement AisBackupGetManifest();

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisBackupGetManifest", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupGetManifestResponse")]
    IAsyncResult BeginAisBackupGetManifest(AsyncCallback callback, object asyncState);

    [return: MessageParameter(Name = "BackupManifest")]
    XmlElement EndAisBackupGetManifest(IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisBackupGetStatus", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupGetStatusResponse")]
    bool? AisBackupGetStatus(out string progress, Guid JobId);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisBackupGetStatus", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupGetStatusResponse")]
    IAsyncResult BeginAisBackupGetStatus(Guid JobId, AsyncCallback callback, object asyncState);

    bool? EndAisBackupGetStatus(out string progress, IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisBackupInit", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupInitResponse")]
    void AisBackupInit(Guid JobId, string TargetArchive);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisBackupInit", ReplyAction = "http://cz.valvivex.com/IAuth/AisBackupInitResponse")]
    IAsyncResult BeginAisBackupInit(Guid JobId, string TargetArchive, AsyncCallback callback, object asyncState);

    void EndAisBackupInit(IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisGetInfoByUrl", ReplyAction = "http://cz.valvivex.com/IAuth/AisGetInfoByUrlResponse")]
    bool AisGetInfoByUrl(out XmlElement AisManifest, out string ServerName, out string ServerPort, out Guid AisDbId, string AisType, string AisUrl);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisGetInfoByUrl", ReplyAction = "http://cz.valvivex.com/IAuth/AisGetInfoByUrlResponse")]
    IAsyncResult BeginAisGetInfoByUrl(string AisType, string AisUrl, AsyncCallback callback, object asyncState);

    bool EndAisGetInfoByUrl(out XmlElement AisManifest, out string ServerName, out string ServerPort, out Guid AisDbId, IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisInitModule", ReplyAction = "http://cz.valvivex.com/IAuth/AisInitModuleResponse")]
    [return: MessageParameter(Name = "AisManifest")]
    XmlElement AisInitModule(Guid DbId, string ModuleName, int ModuleVersion);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisInitModule", ReplyAction = "http://cz.valvivex.com/IAuth/AisInitModuleResponse")]
    IAsyncResult BeginAisInitModule(Guid DbId, string ModuleName, int ModuleVersion, AsyncCallback callback, object asyncState);

    [return: MessageParameter(Name = "AisManifest")]
    XmlElement EndAisInitModule(IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisStart", ReplyAction = "http://cz.valvivex.com/IAuth/AisStartResponse")]
    void AisStart(Guid dbId, string serial, string key, string[] productCode);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisStart", ReplyAction = "http://cz.valvivex.com/IAuth/AisStartResponse")]
    IAsyncResult BeginAisStart(Guid dbId, string serial, string key, string[] productCode, AsyncCallback callback, object asyncState);

    void EndAisStart(IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/AisSubscribe", ReplyAction = "http://cz.valvivex.com/IAuth/AisSubscribeResponse")]
    Guid AisSubscribe(out XmlElement AisManifest, string AisType, string AisUrl, string Certificate);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/AisSubscribe", ReplyAction = "http://cz.valvivex.com/IAuth/AisSubscribeResponse")]
    IAsyncResult BeginAisSubscribe(string AisType, string AisUrl, string Certificate, AsyncCallback callback, object asyncState);

    Guid EndAisSubscribe(out XmlElement AisManifest, IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/GetCert", ReplyAction = "http://cz.valvivex.com/IAuth/GetCertResponse")]
    string GetCert(out int ServerPort);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/GetCert", ReplyAction = "http://cz.valvivex.com/IAuth/GetCertResponse")]
    IAsyncResult BeginGetCert(AsyncCallback callback, object asyncState);

    string EndGetCert(out int ServerPort, IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/LdapList", ReplyAction = "http://cz.valvivex.com/IAuth/LdapListResponse")]
    cz.valvivex.com.LookupAllResult LdapList(out cz.valvivex.com.AuthInfo[] AuthInfos, string Filter, cz.valvivex.com.AuthInfo FirstAuthInfo, cz.valvivex.com.Direction Direction, int Count, int MaxDocumentAge);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/LdapList", ReplyAction = "http://cz.valvivex.com/IAuth/LdapListResponse")]
    IAsyncResult BeginLdapList(string Filter, cz.valvivex.com.AuthInfo FirstAuthInfo, cz.valvivex.com.Direction Direction, int Count, int MaxDocumentAge, AsyncCallback callback, object asyncState);

    cz.valvivex.com.LookupAllResult EndLdapList(out cz.valvivex.com.AuthInfo[] AuthInfos, IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/LdapLogin", ReplyAction = "http://cz.valvivex.com/IAuth/LdapLoginResponse")]
    cz.valvivex.com.AuthResult LdapLogin(out cz.valvivex.com.AuthInfo AuthInfo, string Username, string PasswordEnc);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/LdapLogin", ReplyAction = "http://cz.valvivex.com/IAuth/LdapLoginResponse")]
    IAsyncResult BeginLdapLogin(string Username, string PasswordEnc, AsyncCallback callback, object asyncState);

    cz.valvivex.com.AuthResult EndLdapLogin(out cz.valvivex.com.AuthInfo AuthInfo, IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/LdapLookup", ReplyAction = "http://cz.valvivex.com/IAuth/LdapLookupResponse")]
    cz.valvivex.com.LookupResult LdapLookup(out cz.valvivex.com.AuthInfo AuthInfo, Guid Guid);

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/LdapLookup", ReplyAction = "http://cz.valvivex.com/IAuth/LdapLookupResponse")]
    IAsyncResult BeginLdapLookup(Guid Guid, AsyncCallback callback, object asyncState);

    cz.valvivex.com.LookupResult EndLdapLookup(out cz.valvivex.com.AuthInfo AuthInfo, IAsyncResult result);

    [OperationContract(Action = "http://cz.valvivex.com/IAuth/Logout", ReplyAction = "http://cz.valvivex.com/IAuth/LogoutResponse")]
    void Logout();

    [OperationContract(AsyncPattern = true, Action = "http://cz.valvivex.com/IAuth/Logout", ReplyAction = "http://cz.valvivex.com/IAuth/LogoutResponse")]
    IAsyncResult BeginLogout(AsyncCallback callback, object asyncState);

    void EndLogout(IAsyncResult result);
}

[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[ServiceContract(Namespace = "http://cz.valvivex.com/", ConfigurationName = "IUpgrade", SessionMode = SessionMode.NotAllowed)]
public interface IUpgrade
{
    [OperationContract(Action = "GET", ReplyAction = "http://cz.valvivex.com/IUpgrade/GetUpdatesResponse")]
    XmlElement GetUpdates();

    [OperationContract(AsyncPattern = true, Action = "GET", ReplyAction = "http://cz.valvivex.com/IUpgrade/GetUpdatesResponse")]
    IAsyncResult BeginGetUpdates(AsyncCallback callback, object asyncState);

    XmlElement EndGetUpdates(IAsyncResult result);
}
