// Stand-in for the vendor's VALVIVEX.Tools.Wcf service behaviours: ExceptionLoggingServiceBehavior traces every exception a
// service operation throws; HeaderAddingServiceBehavior answers each call with the headers X-VALVIVEX-SERVICEID (this service
// instance) and X-VALVIVEX-SERVERVER (the program's file version), which the callers read.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace VALVIVEX.Tools.Wcf
{
    public class ExceptionLoggingServiceBehavior : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
            {
                (cdb as ChannelDispatcher)?.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            Trace.WriteLine(string.Format("[ExceptionLoggingServiceBehavior]|{0:o}|{1}", DateTime.Now, error));
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }

    public class HeaderAddingServiceBehavior : IServiceBehavior, IDispatchMessageInspector
    {
        private readonly Guid instanceID;
        private readonly string serverVersion;

        public HeaderAddingServiceBehavior(Guid instanceID)
        {
            this.instanceID = instanceID;
            this.serverVersion = Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
            {
                if (cdb is ChannelDispatcher cd)
                {
                    foreach (EndpointDispatcher ed in cd.Endpoints)
                    {
                        ed.DispatchRuntime.MessageInspectors.Add(this);
                    }
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext) => null;

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply == null) return;
            HttpResponseMessageProperty prop;
            if (reply.Properties.ContainsKey(HttpResponseMessageProperty.Name))
            {
                prop = (HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name];
            }
            else
            {
                prop = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, prop);
            }
            prop.Headers["X-VALVIVEX-SERVICEID"] = Uri.EscapeDataString(instanceID.ToString());
            if (serverVersion != null) prop.Headers["X-VALVIVEX-SERVERVER"] = Uri.EscapeDataString(serverVersion);
        }
    }
}
