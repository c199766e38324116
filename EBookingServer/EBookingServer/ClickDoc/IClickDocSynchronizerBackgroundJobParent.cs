/*
 * Adds a DelayedG2ChangeNotifier to the patient-loader contract and redeclares its Cache,
 * DatabaseAisInfoCatalog and Server with the same types.
 */
using cz.valvivex.com.EBooking;

namespace EBookingServer.ClickDoc
{
	public interface IClickDocSynchronizerBackgroundJobParent:IClickDocG2PatientsLoader
	{
		IEBookingCache Cache { get; }
		DatabaseAisInfoCatalog DatabaseAisInfoCatalog { get; }
		EBooking.IAppointmentThrottlingManager DelayedG2ChangeNotifier { get; }
		MSQL.SqlServer Server { get; }
	}
}
