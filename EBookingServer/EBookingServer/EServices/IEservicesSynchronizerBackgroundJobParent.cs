/*
 * Joins the eServices working-hours, G3 assist parent and G2WHDataManager contracts with the
 * shared services a background eServices synchronizer reads. These are the cache, catalog, SQL
 * server, throttling notifier, external calendar synchronizer, G2 connector factory and G2
 * capabilities.
 */
using cz.valvivex.com.EBooking;

namespace EBookingServer.EServices
{
	public interface IEservicesSynchronizerBackgroundJobParent:EBooking.EServices.IEServicesWHDataManager, IG3AssistFactoryParent, G2WHDataManager
	{
		IEBookingCache Cache { get; }
		DatabaseAisInfoCatalog DatabaseAisInfoCatalog { get; }
		EBooking.IAppointmentThrottlingManager DelayedG2ChangeNotifier { get; }
		IExternalCalendarSynchronizer ExternalCalendarSynchronizer { get; }
		G2ConnectorFactoryLazy G2ConnectorFactory { get; }
		EBooking.G2ServerCapabilities G2ServerCapabilities { get; }
		MSQL.SqlServer Server { get; }
		string ServerVersion { get; }
	}
}
