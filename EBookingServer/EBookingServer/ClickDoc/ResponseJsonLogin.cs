/*
 * Declares an empty login response type that holds no JSON and has only a parameterless
 * constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EBookingServer.ClickDoc
{
    internal class ResponseJsonLogin
    {
        public ResponseJsonLogin()
        {
        }
    }

}
