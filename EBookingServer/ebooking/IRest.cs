/*
 * Sessionless WCF REST contract with a single POST operation at invokes1 that takes the raw
 * request body as a Stream and returns a Stream, so the implementation parses the XML itself.
 */
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using EbookingContract;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;
using System.Xml;

namespace EBooking
{
    [ServiceContract(Namespace = "http://cz.valvivex.com/", SessionMode = SessionMode.NotAllowed)]
    public interface IRest
    {
        /// <summary>
        /// Bare body style makes each stream the whole message body, with no wrapping element.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "invokes1", Method = "POST", ResponseFormat = WebMessageFormat.Xml, RequestFormat = WebMessageFormat.Xml, BodyStyle =WebMessageBodyStyle.Bare )]
        Stream StreamedInvoke(Stream input);
    }
}
