using System.ServiceModel;
using EBooking;
using EBookingServer;
using valvivex.lib.service;

namespace valvivex.ebooking_1
{
	/// <summary>
	/// DataManagerServer as the service type of the WCF host: one instance for all calls (its constructor starts the
	/// background jobs), calls run concurrently; who calls is read per call from the HTTP headers by WcfLoginInfo.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class DataManagerServerWcf : DataManagerServer
	{
		public DataManagerServerWcf()
			: base(new WcfLoginInfoFactory())
		{
		}

		private class WcfLoginInfoFactory : DataManagerServer.ILoginInfoServerSide2Factory
		{
			public ILoginInfoServerSide2 Create(IAisDbIdLookupService lookupAisId)
			{
				return new WcfLoginInfo(lookupAisId);
			}
		}
	}
}
