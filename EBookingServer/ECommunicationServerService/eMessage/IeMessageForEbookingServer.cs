/*
 * Declares a WCF service contract whose single operation takes an array of Guids and returns an
 * array of EmessageEventDoc records.
 */
using System;
using System.ServiceModel;

namespace ECommunicationServerService.eMessage
{
	[ServiceContract(Namespace = "http://cz.valvivex.com/")]
	public interface IeMessageForEbookingServer
	{
		[OperationContract]
		EmessageEventDoc[] GetEventsSmsTrueStatus(Guid[] previewStateItems);


	}
}
