/*
 * Ties one booking calendar Guid to one Kerio user's calendar on a server config that several
 * mappings can share.
 */
using System;

namespace EBookingServer.ExternalCalendars
{
	class KerioCalendarSynchronizerConfig : IKerioCalendarMappingConfig
	{
		private Guid ebSynchronizedCalendar;
		private IKerioSynchronizerConfig kerioConfig;
		private string kerioUserName;

		public KerioCalendarSynchronizerConfig(IKerioSynchronizerConfig kerioConfig, string ebSynchronizedCalendarText, string kerioUserName)
		{
			// Throws FormatException when the text is not a Guid.
			this.ebSynchronizedCalendar = new Guid(ebSynchronizedCalendarText);
			this.kerioUserName = kerioUserName;
			this.kerioConfig = kerioConfig;
		}

		public Guid EbSynchronizedCalendar => ebSynchronizedCalendar;

		public IKerioSynchronizerConfig KerioConfig => kerioConfig;

		/// <summary>
		/// Plain concatenation with no separator: a url ending in "/users/" plus "user1" gives
		/// ".../users/user1", so any slash must already end the configured url.
		/// </summary>
		public string KerioUrlWithUserName => kerioConfig.KerioServerUrl + kerioUserName;
	}
}
