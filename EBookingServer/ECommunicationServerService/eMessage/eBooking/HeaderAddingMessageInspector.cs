/*
 * WCF client message inspector that stamps each outgoing HTTP request with headers describing the
 * logged-in client, taken from the server-side login info given to the constructor. It also reads
 * two headers from each HTTP reply. Header values are percent-encoded on the way out and decoded
 * on the way in, so text outside the header character set survives transport.
 */
using System;
using System.Diagnostics;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using valvivex.lib.service;

namespace ECommunicationServerService.eMessage.eBooking
{
  public class HeaderAddingMessageInspector : IClientMessageInspector
  {
    private ILoginInfoServerSide2 parent;

    public HeaderAddingMessageInspector(ILoginInfoServerSide2 parent)
    {
      this.parent = parent;
    }

    public void AfterReceiveReply(ref Message reply, object correlationState)
    {
      // zpracování headerů z příchozí messages
      if (reply.Properties != null && reply.Properties.ContainsKey(HttpResponseMessageProperty.Name))
      {
        var prop = (HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name];
        if (prop != null)
        {
          getValueFromHeaderSafe(prop, "X-VALVIVEX-SERVICEID");
          getValueFromHeaderSafe(prop, "X-VALVIVEX-SERVERVER");
        }
      }
    }

    public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
    {
      HttpRequestMessageProperty httpProp;
      // Reuses an HTTP request property already on the message so earlier headers are kept;
      // otherwise attaches a new one.
      if (request.Properties.ContainsKey(HttpRequestMessageProperty.Name))
      {
        httpProp = (HttpRequestMessageProperty)request.Properties[HttpRequestMessageProperty.Name];
      }
      else
      {
        httpProp = new HttpRequestMessageProperty();
        request.Properties.Add(HttpRequestMessageProperty.Name, httpProp);
      }

      string userIdStr = parent.AisUserId.ToString(System.Globalization.CultureInfo.InvariantCulture);
      headersAddSafe(httpProp, "X-VALVIVEX-USERID", userIdStr);
      headersAddSafe(httpProp, "X-VALVIVEX-AUTHUSERID", parent.AisAuthUserId);
      headersAddSafe(httpProp, "X-VALVIVEX-CLIENTID", parent.ClientId);
      headersAddSafe(httpProp, "X-VALVIVEX-COMPNAME", parent.CompName);
      headersAddSafe(httpProp, "X-VALVIVEX-G2EXTENDEDINFO", parent.G2ExtendedInfo);
      headersAddSafe(httpProp, "X-VALVIVEX-CLIENTVER", ((ILoginInfoServerSide)parent).ClientVer);
      // No correlation state is needed, so AfterReceiveReply receives null.
      return null;
    }

    /// <summary>
    /// A value that cannot be unescaped is traced and yields null, as does a missing header, so a
    /// bad reply header never fails the call.
    /// </summary>
    private static string getValueFromHeaderSafe(HttpResponseMessageProperty prop, string headerName)
    {
      var v = prop.Headers[headerName];
      string decodedValue = null;
      try
      {
        decodedValue = v == null ? null : Uri.UnescapeDataString(v);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e.ToString());
      }

      return decodedValue;
    }

    private static void headersAddSafe(HttpRequestMessageProperty prop, string headerName, string headerValue)
    {
      string encodedValue;
      if (headerValue != null)
      {
        // EscapeDataString percent-encodes the value, so for example a space becomes %20.
        encodedValue = System.Uri.EscapeDataString(headerValue);
      }
      else
      {
        encodedValue = null;
      }

      prop.Headers.Add(headerName, encodedValue);
    }
  }
}
