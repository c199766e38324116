/*
 * Holds a read-only snapshot of server-side login data and builds one by merging an existing login
 * with fallback values. Create casts the incoming login to the server-side interface and copies
 * its database id, extended info, client version, type and URL unchanged. For user id, auth user
 * id, client id and computer name it keeps the incoming value and uses the supplied argument only
 * when the incoming one is -1 or blank.
 */
using valvivex.lib.service;
using System;
namespace EBookingServer {
    public class LoginInfo : ILoginInfoServerSide2 {
        private string aisAuthUserId;
        private Guid aisDbId;
        private string aisType;
        private string aisUrl;
        private int aisUserId;
        private string clientId;
        private string clientVer;
        private string compName;
        private string connectionId;
        private string g2ExtendedInfo;
        private string soapAction;
        public LoginInfo(Guid aisDbId, int aisUserId, string aisAuthUserId, string compName, string clientId, string g2ExtendedInfo, string clientVer, string aisType, string aisUrl) {
            this.aisDbId = aisDbId;
            this.aisUserId = aisUserId;
            this.aisAuthUserId = aisAuthUserId;
            this.clientId = clientId;
            this.compName = compName;
            this.g2ExtendedInfo = g2ExtendedInfo;
            this.clientVer = clientVer;
            this.aisType = aisType;
            this.aisUrl = aisUrl;
        }

        public string AisAuthUserId => aisAuthUserId;
        public Guid AisDbId => aisDbId;
        public string AisType => aisType;
        public string AisUrl => aisUrl;
        public int AisUserId => aisUserId;
        /// <summary>
        /// Null client id, computer name and extended info are reported as empty strings, so
        /// readers of these three properties never get null.
        /// </summary>
        public string ClientId => clientId ?? string.Empty;
        public string ClientVer => clientVer;
        public string CompName => compName ?? string.Empty;
        public string ConnectionId => connectionId;
        public string G2ExtendedInfo => g2ExtendedInfo ?? string.Empty;
        public string ServerName => null;
        public string ServerPort => null;
        public string SOAPAction => soapAction;

        /// <summary>
        /// With -1 and nulls as fallbacks, the copy keeps every incoming value, except that blank
        /// strings become null, which the getters then report as empty.
        /// </summary>
        public static ILoginInfoServerSide2 Create(ILoginInfo loginInfo) => Create(loginInfo, -1, null, null, null);

        public static ILoginInfoServerSide2 Create(ILoginInfo li, int aisUserId, string aisAuthUserId, string compName, string clientId) {
            // The cast throws InvalidCastException if li does not implement the server-side
            // interface.
            var serverSideInfo = (ILoginInfoServerSide2) li;
            Guid aisDbId = serverSideInfo.AisDbId;
            // -1 marks an unknown user: an incoming -1 with argument 42 gives 42, while an
            // incoming 7 gives 7 whatever the argument.
            var userId = serverSideInfo.AisUserId == -1 ? aisUserId : serverSideInfo.AisUserId;
            var authUserId = string.IsNullOrWhiteSpace(serverSideInfo.AisAuthUserId) ? aisAuthUserId : serverSideInfo.AisAuthUserId;
            var resolvedClientId = string.IsNullOrWhiteSpace(serverSideInfo.ClientId) ? clientId : serverSideInfo.ClientId;
            var resolvedCompName = string.IsNullOrWhiteSpace(serverSideInfo.CompName) ? compName : serverSideInfo.CompName;
            var g2ExtendedInfo = serverSideInfo.G2ExtendedInfo;
            var clientVer = ((ILoginInfoServerSide) serverSideInfo).ClientVer;
            return new LoginInfo(aisDbId, userId, authUserId, resolvedCompName, resolvedClientId, g2ExtendedInfo, clientVer, serverSideInfo.AisType, serverSideInfo.AisUrl);
        }

        /// <summary>
        /// The text leaves out the auth user id, client version, type and URL.
        /// </summary>
        public override string ToString() => string.Format("$LoginInfo:{0}|{1}|{2}|{3}|{4}", AisDbId, AisUserId, ClientId, CompName, G2ExtendedInfo);
    }
}
