/*
 * Holds the Kerio server URL and login shared by all calendar mappings built from one KerioConfig
 * element; values are stored as given, with no checks.
 */
namespace EBookingServer.ExternalCalendars
{
	class KerioSynchronizerConfig : IKerioSynchronizerConfig
	{
		private string kerioPassword;
		private string kerioServerUrl;
		private string kerioUserName;

		public KerioSynchronizerConfig(string kerioServerUrl, string kerioUserName, string kerioPassword)
		{
			this.kerioUserName = kerioUserName;
			this.kerioPassword = kerioPassword;
			this.kerioServerUrl = kerioServerUrl;
		}

		public string KerioPassword => kerioPassword;

		public string KerioServerUrl => kerioServerUrl;

		public string KerioUserName => kerioUserName;

		public override string ToString()
		{
			// Shows only the password length, so traced configs do not carry the password itself.
			return $"KerioSynchronizerConfig:{kerioServerUrl}:{kerioUserName}:{(kerioPassword ?? "").Length }";
		}
	}
}
