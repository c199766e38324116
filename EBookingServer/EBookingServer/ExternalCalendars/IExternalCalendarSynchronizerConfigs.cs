/*
 * Declares configuration and callback contracts for syncing booking calendars with an external
 * calendar server. Each mapping ties one booking calendar Guid to a server config holding URL,
 * user name and password. The configs object lists every mapping and looks one up by calendar id.
 * The parent fetches appointments for a batch of date intervals.
 */
using EbookingContract;
using System;
using System.Collections.Generic;

namespace EBookingServer.ExternalCalendars
{
	public interface IExternalCalendarSynchronizerConfigs
	{
		IEnumerable<IKerioCalendarMappingConfig> KerioCalendarConfigs { get; }

		IKerioCalendarMappingConfig GetKerioConfigByCalendarId(Guid calendarId);
	}

	public interface IExternalCalendarSynchronizerParent
	{
		DateIntervalAppointments[] GetDateIntervalAppointments(DateIntervalAppointments[] intervalAppointments);
	}

	public interface IKerioSynchronizerConfig
	{
		string KerioPassword { get; }
		string KerioServerUrl { get; }
		string KerioUserName { get; }
	}

	public interface IKerioCalendarMappingConfig
	{
		Guid EbSynchronizedCalendar { get; }
		IKerioSynchronizerConfig KerioConfig { get; }
		string KerioUrlWithUserName { get; }
	}
}
