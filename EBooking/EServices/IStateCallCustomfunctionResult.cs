using Newtonsoft.Json.Linq;
using System.Xml;

namespace EBooking.EServices
{
    public interface IStateCallCustomfunctionResult
    {
        /// <summary>
        /// When an asynchronous call was performed, this token contains the message ID, which will be fired in one of the progress events
        /// </summary>
        string AsyncToken { get; }
        string CallResult { get; }
        IDpError DpError { get; }
        JObject ReturnParamJson { get; }
        XmlElement GenerateElement();
    }
}
