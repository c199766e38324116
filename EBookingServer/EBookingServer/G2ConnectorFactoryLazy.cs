/*
 * Hands out G2Interface2Lazy wrappers that all share the one G2ConnectorFactory owned here.
 * Creating a wrapper opens nothing, and Dispose disposes the shared factory.
 */
using System;
using valvivex.lib;
using ixberen;
using EBooking;

// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	public class G2ConnectorFactoryLazy : IG2ConnectorFactory, IDisposable
	{
		private G2ConnectorFactory g2ConnectorFactory;

		public G2ConnectorFactoryLazy()
		{
			g2ConnectorFactory = new G2ConnectorFactory();
		}

		public IG2Interface2 CreateG2Interface(IDatabaseAisInfo aisConfig)
		{
			return new G2Interface2Lazy(g2ConnectorFactory, aisConfig);
		}

		public void Dispose()
		{
			g2ConnectorFactory.Dispose();
		}
	}
}
