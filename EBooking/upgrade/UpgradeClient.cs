namespace upgrade
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System;
    using System.ServiceModel.Channels;
    using System.Xml;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpgradeClient : System.ServiceModel.ClientBase<IUpgrade>, IUpgrade
    {

        public UpgradeClient()
        {
        }

        public UpgradeClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public UpgradeClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpgradeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpgradeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public System.IAsyncResult BeginGetUpdates(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetUpdates(callback, asyncState);
        }

        public System.Xml.XmlElement EndGetUpdates(System.IAsyncResult result)
        {
            return base.Channel.EndGetUpdates(result);
        }

        public System.Xml.XmlElement GetUpdates()
        {
            return base.Channel.GetUpdates();
        }
    }
}
