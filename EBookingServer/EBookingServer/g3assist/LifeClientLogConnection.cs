using System;
using System.Diagnostics;

namespace EBookingServer.g3assist
{
	/// <summary>
	/// For using in C# using/each blocks.
	/// Encapsulates LifeClientLogFactory and channel creation.
	/// Opens the channel by constructor and closes it by Dispose().
	/// </summary>
	public class LifeClientLogConnection : IDisposable
	{
		LifeClientLog inner;

		public LifeClientLogConnection(LifeClientLogFactory factory)
		{
			inner = factory.CreateLifeClient();
			inner.Open();
		}

		public LifeClientLog LifeClient
		{
			get
			{
				return inner;
			}
		}

		public void Dispose()
		{
			try
			{
				inner.Close();
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.ToString());
			}
		}
	}
}
