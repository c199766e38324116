/*
 * Creates a LifeClientLog around a new LifeClient whose endpoint is built from the configured life
 * client host. It uses the binding from StartupToolboxSrv.createBindigMtom.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

using EBooking;

namespace EBookingServer.g3assist {
	public class LifeClientLogFactory {
		static private BooleanSwitch ssIntf = new BooleanSwitch(typeof(LifeClientLogFactory).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(LifeClientLogFactory)}", "1");

		public LifeClientLog CreateLifeClient() {
			string serverLifeClient = G3AssistLifeManagerSupport.GetServerLifeClient();

			string eservicesUrl;
			// This follows the same rule as GetServerLifeUrl: a dotted value is a full host, and a
			// bare name gets the domain suffix.
			if (serverLifeClient.Contains(".")) {
				eservicesUrl = "https://" + serverLifeClient + "/g3assist/life";
			} else {
				eservicesUrl = "https://" + serverLifeClient + ".portal.example/g3assist/life";
			}
			var binding = StartupToolboxSrv.createBindigMtom();
			var uri = new Uri(eservicesUrl);
			Trace.WriteLine($"eservicesUrl: {eservicesUrl}");
			var endpoint = new EndpointAddress(uri);
			return new LifeClientLog(new LifeClient(binding, endpoint));
		}
	}
}
