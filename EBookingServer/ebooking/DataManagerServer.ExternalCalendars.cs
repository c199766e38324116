using System;
using System.Linq;
using cz.valvivex.com.EBooking;
using EbookingContract;
using EBookingServer;
using EBookingServer.ExternalCalendars;

namespace EBooking
{
	public partial class DataManagerServer
	{
		/// <summary>
		/// Appointments for the external calendars' daily push, which runs without a client call: read from every practice database
		/// holding the ebooking schema (the calendar ids are unique across them).
		/// </summary>
		DateIntervalAppointments[] IExternalCalendarSynchronizerParent.GetDateIntervalAppointments(DateIntervalAppointments[] intervalAppointments)
		{
			traceIn("ExternalCalendars.GetDateIntervalAppointments", intervalAppointments.Length);
			foreach (var interval in intervalAppointments)
			{
				interval.Appointments = new Appointment[0];
			}
			foreach (var aisInfo in (databaseAisInfoCatalog.AisInfos ?? new altetro.DatabaseAisInfo[0])
				.Where(ais => ais.ApplicationInfo?.SelectSingleNode("/aisDb/schemas/schema[@name='ebooking']") != null))
			{
				using (var db = new SqlDatabaseConnectionLazy(server, getMoniker(aisInfo.Dbid), string.Empty, cache))
				{
					var dm = createIDataManagerServer(db, backgroundLoginInfo(aisInfo.Dbid));
					foreach (var interval in intervalAppointments)
					{
						interval.Appointments = interval.Appointments.Concat(dm.GetDateIntervalAppointments(interval)).ToArray();
					}
				}
			}
			traceOut("ExternalCalendars.GetDateIntervalAppointments", intervalAppointments.Sum(i => i.Appointments.Length));
			return intervalAppointments;
		}
	}
}
