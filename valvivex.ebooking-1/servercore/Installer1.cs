/*
 * Marked with RunInstaller(true), so the .NET installer tooling picks it up and registers the
 * process as an automatically started service named "valvivex.ebooking-1" running under
 * LocalSystem. The service installer and the process installer are both added to Installers.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace valvivex.servercore
{
	[RunInstaller(true)]
	public class Installer1 : Installer
	{
		private ServiceProcessInstaller processInstaller;
		private ServiceInstaller serviceInstaller;
		private IContainer components;

		public Installer1()
		{
			processInstaller = new ServiceProcessInstaller();
			serviceInstaller = new ServiceInstaller();

			//set the service account
			processInstaller.Account = ServiceAccount.LocalSystem;

			//set the " Service start mode" 
			serviceInstaller.StartType = ServiceStartMode.Automatic;
			serviceInstaller.ServiceName = "valvivex.ebooking-1";
			// The service control manager will not start this service until LanmanServer is
			// running, and it stops this service before stopping LanmanServer.
			serviceInstaller.ServicesDependedOn = new string[] { "LanmanServer" };


			Installers.Add(serviceInstaller);
			Installers.Add(processInstaller);
		}

		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
} // konec namespace valvivex.servercore
