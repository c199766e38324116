/*
 * Serializable pair of a GlobalActivityDef array and its ActivityContextType; the parameterless
 * constructor leaves Activities null, the typed one starts it empty.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
	[DataContract(Namespace = "http://cz.valvivex.com/")]
	public class ActivityContextGroup
	{
		public ActivityContextGroup(ActivityContextType activityContextType)
		{
			ContextType = activityContextType;
			Activities = new GlobalActivityDef[0];
		}
		public ActivityContextGroup()
		{
		}
		[DataMember]
		public GlobalActivityDef[] Activities { get; set; }
		[DataMember]
		public ActivityContextType ContextType { get; set; }
	}
}
