[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://cz.valvivex.com/", ConfigurationName="IG2AmicusServer", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
public interface IG2AmicusServer {
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://cz.valvivex.com/IG2AmicusServer/Invoke", ReplyAction="http://cz.valvivex.com/IG2AmicusServer/InvokeResponse")]
    System.IAsyncResult BeginInvoke(string url, string g2Func, string inputJson, System.AsyncCallback callback, object asyncState);
    
    string EndInvoke(System.IAsyncResult asyncResult);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://cz.valvivex.com/IG2AmicusServer/Invoke", ReplyAction="http://cz.valvivex.com/IG2AmicusServer/InvokeResponse")]
    string Invoke(string url, string g2Func, string inputJson);
}
