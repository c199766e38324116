/*
 * State of the client process shared by everything that talks to the server for the host (G2): which AIS
 * and practice database, which user is logged in the host (Login, "digest|username"), the client id sent
 * with every call, the server's version and instance as its replies report them, and the services the
 * host hands over (Alcatraz secret store, e-message URL). It is the DataManager's parent and the login
 * state the DataManagerProxy sends as X-VALVIVEX-* headers.
 */
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using valvivex.lib.evrovio;
using valvivex.lib.service;

namespace EBooking
{
    public class G2SharedCore : IDataManagerParent
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G2SharedCore).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G2SharedCore).ToString(), "1");

        /// <summary>
        /// Beta (test) services of the e-message provider; appSetting "beta" = 1.
        /// </summary>
        public static bool BetaEnabled => "1".Equals(System.Configuration.ConfigurationManager.AppSettings["beta"]);

        private readonly Subject<int> loginAisUserId = new Subject<int>();
        private readonly Subject<int> logoutAisUserId = new Subject<int>();
        private readonly string clientId = Guid.NewGuid().ToString("N");
        private string userId;

        public Guid AisDbId { get; set; }
        public string AisType { get; set; }
        public string AisUrl { get; set; }
        public string ServerName { get; set; }
        public string ServerPort { get; set; }
        public object AlcatrazService { get; set; }
        public string DentistConnectionString { get; set; }
        public Guid? DentistGuid_ZZ { get; set; }
        public string EMessageUrl { get; set; }
        public string G2ExtendedInfo { get; set; }
        public object ComMsmHandle { get; set; }
        public bool IsMissingComMsmHandle => ComMsmHandle == null;

        #region IClientCache / ILoginInfoClientSide
        public string ServerVersion { get; set; }
        public string ServiceInstanceID { get; set; }
        public string ClientVer => typeof(G2SharedCore).Assembly.GetName().Version.ToString();
        public IObservable<int> LoginAisUserId => loginAisUserId;
        public IObservable<int> LogoutAisUserId => logoutAisUserId;
        #endregion

        #region ILoginInfo
        /// <summary>AIS id of the user logged in the host, -1 while nobody is.</summary>
        public int AisUserId
        {
            get
            {
                int result = -1;
                string[] ids = (userId ?? "").Split('|');
                if (ids.Length >= 1 && !int.TryParse(ids[0], out result)) result = -1;
                return result;
            }
        }

        public string AisAuthUserId
        {
            get
            {
                string[] ids = (userId ?? "").Split('|');
                return ids.Length >= 2 ? ids[1] : "";
            }
        }

        public string ClientId => clientId;
        public string CompName => Environment.MachineName;
        #endregion

        #region IEvrovioInvokerCore
        public ILoginInfo LoginInfo => this;
        public IGlobalApplicationConfiguration Configuration => this;
        public Version AgentVersion => typeof(G2SharedCore).Assembly.GetName().Version;
        #endregion

        public void Init(IInitStruct initStruct)
        {
            AisType = initStruct.AisType;
            AisUrl = initStruct.AisUrl;
            ServerName = initStruct.ServerName;
            ServerPort = initStruct.ServerPort;
        }

        /// <summary>
        /// A user logged in the host ("digest|username", the digest being the AIS user id); a user id
        /// without a digest logs the current user out.
        /// </summary>
        public void Login(string userId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|Login|{DateTime.Now:o}|{userId}");
            int previous = AisUserId;
            this.userId = userId;
            if (previous != -1 && previous != AisUserId) logoutAisUserId.OnNext(previous);
            if (AisUserId != -1 && previous != AisUserId) loginAisUserId.OnNext(AisUserId);
        }

        public override string ToString() => $"G2SharedCore:{AisType}|{AisUrl}|{AisDbId}|{AisUserId}|{ClientId}|{ServerName}:{ServerPort}";
    }
}
