/*
 * WCF endpoint behavior for client endpoints: when applied to a client runtime, it registers one
 * HeaderAddingMessageInspector built from the stored login info, so each outgoing request passes
 * through that inspector. The binding, dispatch and validation hooks do nothing.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using valvivex.lib.service;

namespace ECommunicationServerService.eMessage.eBooking
{
  /// <summary>
  /// Endpoint behaviour klienta ECommunication: do každého požadavku přidá hlavičky X-VALVIVEX-* (HeaderAddingMessageInspector).
  /// </summary>
  public class HeaderAddingClientBehavior : IEndpointBehavior
  {
    private readonly ILoginInfoServerSide2 parent;

    public HeaderAddingClientBehavior(ILoginInfoServerSide2 parent)
    {
      this.parent = parent;
    }

    public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
    {
    }

    public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
    {
      clientRuntime.MessageInspectors.Add(new HeaderAddingMessageInspector(parent));
    }

    /// <summary>
    /// Left empty because the behavior is for client endpoints; on a service endpoint it adds
    /// nothing.
    /// </summary>
    public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
    {
    }

    public void Validate(ServiceEndpoint endpoint)
    {
    }
  }
}
