namespace auth
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System;
    using System.ServiceModel.Channels;
    using System.Xml;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AuthClient : System.ServiceModel.ClientBase<IAuth>, IAuth
    {

        public AuthClient()
        {
        }

        public AuthClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public AuthClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public AuthClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public AuthClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public void AisBackupCancel(System.Guid JobId)
        {
            base.Channel.AisBackupCancel(JobId);
        }

        public System.Xml.XmlElement AisBackupGetManifest()
        {
            return base.Channel.AisBackupGetManifest();
        }

        public System.Nullable<bool> AisBackupGetStatus(out System.String progress, System.Guid JobId)
        {
            return base.Channel.AisBackupGetStatus(out progress, JobId);
        }

        public void AisBackupInit(System.Guid JobId, string TargetArchive)
        {
            base.Channel.AisBackupInit(JobId, TargetArchive);
        }

        public bool AisGetInfoByUrl(out System.Xml.XmlElement AisManifest, out string ServerName, out string ServerPort, out System.Guid AisDbId, string AisType, string AisUrl)
        {
            return base.Channel.AisGetInfoByUrl(out AisManifest, out ServerName, out ServerPort, out AisDbId, AisType, AisUrl);
        }

        public System.Xml.XmlElement AisInitModule(System.Guid DbId, string ModuleName, int ModuleVersion)
        {
            ((IClientChannel)base.Channel).OperationTimeout = TimeSpan.FromMinutes(10);
            return base.Channel.AisInitModule(DbId, ModuleName, ModuleVersion);
        }

        public void AisStart(System.Guid dbId, string serial, string key, string[] productCode)
        {
            base.Channel.AisStart(dbId, serial, key, productCode);
        }

        public System.Guid AisSubscribe(out System.Xml.XmlElement AisManifest, string AisType, string AisUrl, string Certificate)
        {
            ((IClientChannel)base.Channel).OperationTimeout = TimeSpan.FromMinutes(10);
            return base.Channel.AisSubscribe(out AisManifest, AisType, AisUrl, Certificate);
        }

        public System.IAsyncResult BeginAisBackupCancel(System.Guid JobId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginAisBackupCancel(JobId, callback, asyncState);
        }

        public System.IAsyncResult BeginAisBackupGetManifest(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginAisBackupGetManifest(callback, asyncState);
        }

        public System.IAsyncResult BeginAisBackupGetStatus(System.Guid JobId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginAisBackupGetStatus(JobId, callback, asyncState);
        }

        public System.IAsyncResult BeginAisBackupInit(System.Guid JobId, string TargetArchive, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginAisBackupInit(JobId, TargetArchive, callback, asyncState);
        }

        public System.IAsyncResult BeginAisGetInfoByUrl(string AisType, string AisUrl, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginAisGetInfoByUrl(AisType, AisUrl, callback, asyncState);
        }

        public System.IAsyncResult BeginAisInitModule(System.Guid DbId, string ModuleName, int ModuleVersion, System.AsyncCallback callback, object asyncState)
        {
            ((IClientChannel)base.Channel).OperationTimeout = TimeSpan.FromMinutes(10);
            return base.Channel.BeginAisInitModule(DbId, ModuleName, ModuleVersion, callback, asyncState);
        }

        public System.IAsyncResult BeginAisStart(System.Guid dbId, string serial, string key, string[] productCode, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginAisStart(dbId, serial, key, productCode, callback, asyncState);
        }

        public System.IAsyncResult BeginAisSubscribe(string AisType, string AisUrl, string Certificate, System.AsyncCallback callback, object asyncState)
        {
            ((IClientChannel)base.Channel).OperationTimeout = TimeSpan.FromMinutes(10);
            return base.Channel.BeginAisSubscribe(AisType, AisUrl, Certificate, callback, asyncState);
        }

        public System.IAsyncResult BeginGetCert(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCert(callback, asyncState);
        }

        public System.IAsyncResult BeginLdapList(string Filter, cz.valvivex.com.AuthInfo FirstAuthInfo, cz.valvivex.com.Direction Direction, int Count, int MaxDocumentAge, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginLdapList(Filter, FirstAuthInfo, Direction, Count, MaxDocumentAge, callback, asyncState);
        }

        public System.IAsyncResult BeginLdapLogin(string Username, string PasswordEnc, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginLdapLogin(Username, PasswordEnc, callback, asyncState);
        }

        public System.IAsyncResult BeginLdapLookup(System.Guid Guid, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginLdapLookup(Guid, callback, asyncState);
        }

        public System.IAsyncResult BeginLogout(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginLogout(callback, asyncState);
        }

        public void EndAisBackupCancel(System.IAsyncResult result)
        {
            base.Channel.EndAisBackupCancel(result);
        }

        public System.Xml.XmlElement EndAisBackupGetManifest(System.IAsyncResult result)
        {
            return base.Channel.EndAisBackupGetManifest(result);
        }

        public System.Nullable<bool> EndAisBackupGetStatus(out System.String progress, System.IAsyncResult result)
        {
            return base.Channel.EndAisBackupGetStatus(out progress, result);
        }

        public void EndAisBackupInit(System.IAsyncResult result)
        {
            base.Channel.EndAisBackupInit(result);
        }

        public bool EndAisGetInfoByUrl(out System.Xml.XmlElement AisManifest, out string ServerName, out string ServerPort, out System.Guid AisDbId, System.IAsyncResult result)
        {
            return base.Channel.EndAisGetInfoByUrl(out AisManifest, out ServerName, out ServerPort, out AisDbId, result);
        }

        public System.Xml.XmlElement EndAisInitModule(System.IAsyncResult result)
        {
            return base.Channel.EndAisInitModule(result);
        }

        public void EndAisStart(System.IAsyncResult result)
        {
            base.Channel.EndAisStart(result);
        }

        public System.Guid EndAisSubscribe(out System.Xml.XmlElement AisManifest, System.IAsyncResult result)
        {
            return base.Channel.EndAisSubscribe(out AisManifest, result);
        }

        public string EndGetCert(out int ServerPort, System.IAsyncResult result)
        {
            return base.Channel.EndGetCert(out ServerPort, result);
        }

        public cz.valvivex.com.LookupAllResult EndLdapList(out cz.valvivex.com.AuthInfo[] AuthInfos, System.IAsyncResult result)
        {
            return base.Channel.EndLdapList(out AuthInfos, result);
        }

        public cz.valvivex.com.AuthResult EndLdapLogin(out cz.valvivex.com.AuthInfo AuthInfo, System.IAsyncResult result)
        {
            return base.Channel.EndLdapLogin(out AuthInfo, result);
        }

        public cz.valvivex.com.LookupResult EndLdapLookup(out cz.valvivex.com.AuthInfo AuthInfo, System.IAsyncResult result)
        {
            return base.Channel.EndLdapLookup(out AuthInfo, result);
        }

        public void EndLogout(System.IAsyncResult result)
        {
            base.Channel.EndLogout(result);
        }

        public string GetCert(out int ServerPort)
        {
            return base.Channel.GetCert(out ServerPort);
        }

        public cz.valvivex.com.LookupAllResult LdapList(out cz.valvivex.com.AuthInfo[] AuthInfos, string Filter, cz.valvivex.com.AuthInfo FirstAuthInfo, cz.valvivex.com.Direction Direction, int Count, int MaxDocumentAge)
        {
            return base.Channel.LdapList(out AuthInfos, Filter, FirstAuthInfo, Direction, Count, MaxDocumentAge);
        }

        public cz.valvivex.com.AuthResult LdapLogin(out cz.valvivex.com.AuthInfo AuthInfo, string Username, string PasswordEnc)
        {
            return base.Channel.LdapLogin(out AuthInfo, Username, PasswordEnc);
        }

        public cz.valvivex.com.LookupResult LdapLookup(out cz.valvivex.com.AuthInfo AuthInfo, System.Guid Guid)
        {
            return base.Channel.LdapLookup(out AuthInfo, Guid);
        }

        public void Logout()
        {
            base.Channel.Logout();
        }
    }
}
