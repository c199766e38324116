[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://cz.valvivex.com/", ConfigurationName="IUpgrade", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
public interface IUpgrade {
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IUpgrade/CleanInstallLogs", ReplyAction="http://cz.valvivex.com/IUpgrade/CleanInstallLogsResponse")]
    void CleanInstallLogs();
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IUpgrade/CleanInstallLogs", ReplyAction="http://cz.valvivex.com/IUpgrade/CleanInstallLogsResponse")]
    System.IAsyncResult BeginCleanInstallLogs(System.AsyncCallback callback, object asyncState);
    
    void EndCleanInstallLogs(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IUpgrade/GetServerUpdates", ReplyAction="http://cz.valvivex.com/IUpgrade/GetServerUpdatesResponse")]
    System.Xml.XmlElement GetServerUpdates(System.Xml.XmlElement el);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IUpgrade/GetServerUpdates", ReplyAction="http://cz.valvivex.com/IUpgrade/GetServerUpdatesResponse")]
    System.IAsyncResult BeginGetServerUpdates(System.Xml.XmlElement el, System.AsyncCallback callback, object asyncState);
    
    System.Xml.XmlElement EndGetServerUpdates(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="GET", ReplyAction="http://cz.valvivex.com/IUpgrade/GetUpdatesResponse")]
    System.Xml.XmlElement GetUpdates();
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="GET", ReplyAction="http://cz.valvivex.com/IUpgrade/GetUpdatesResponse")]
    System.IAsyncResult BeginGetUpdates(System.AsyncCallback callback, object asyncState);
    
    System.Xml.XmlElement EndGetUpdates(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IUpgrade/InstallServerUpdate", ReplyAction="http://cz.valvivex.com/IUpgrade/InstallServerUpdateResponse")]
    System.Xml.XmlElement InstallServerUpdate(System.Xml.XmlElement el);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IUpgrade/InstallServerUpdate", ReplyAction="http://cz.valvivex.com/IUpgrade/InstallServerUpdateResponse")]
    System.IAsyncResult BeginInstallServerUpdate(System.Xml.XmlElement el, System.AsyncCallback callback, object asyncState);
    
    System.Xml.XmlElement EndInstallServerUpdate(System.IAsyncResult result);
}
