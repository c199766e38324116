using System.ServiceProcess;

namespace valvivex.ebooking_1
{
	static class Program
	{
		/// <summary>
		/// Hlavní vstupní bod aplikace.
		/// </summary>
		static void Main()
		{
			// More than one user service may exist in the process. When the service 
			// control manager sends a start command, it starts the entry that matches 
			// the service name specified in the command. Notice that ServiceBase is a 
			// base class provided by the System.ServiceProcess namespace that represents
			// a service that the Service Control Manager (SCM) can start and stop.
			ServiceBase.Run(
				new ServiceBase[] {
				new EBooking1Service()
			});
		} // konec metody main
	} // konec class Program
} // konec namespace valvivex.ebooking_1
