using System;
using System.Net;
using System.Net.Sockets;

// The engine stand-in is one static loop: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class TestRelay {
	// A relay of the tests' own (started in this process on first use), so no running game meets them.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Init() {
		Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + FreePort());
	}

	internal static int FreePort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}
