/*
 * Passes configuration-part updates from the async server interface on to its synchronous
 * counterpart.
 */
using System.Xml;
using cz.valvivex.com.EBooking;
using EbookingContract;

namespace EBooking
{
    public class DataManagerServerConfigAsyncAdaptor : IDataManagerServerConfigAsync
    {
        private IDataManagerServerAsync server;

        public DataManagerServerConfigAsyncAdaptor(IDataManagerServerAsync server)
        {
            this.server = server;
        }

        public XmlElement SetConfigPart(ConfigPart[] confPart)
        {
            // The server object must also implement IDataManagerServer, or this cast throws
            // InvalidCastException.
            return ((IDataManagerServer)server).SetConfigPart(confPart);
        }
    }
}
