using System;
using System.Net;
using System.Net.Sockets;

namespace MideTec.Tests
{
    /// <summary>
    /// The fleet server for the tests, on a free loopback port; the app's base-address setting
    /// points at it before the app first reads it.
    /// </summary>
    public static class Fleet
    {
        static Fleet()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            FleetServer.FleetApp.Build(Url.TrimEnd('/')).StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("MIDETEC_BASE_ADDRESS", Url);
        }

        public static string Url { get; }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void Start()
        {
        }

        /// <summary>The app's requests go to a closed loopback port, as when the server cannot be reached, until disposed.</summary>
        public static IDisposable Down()
        {
            MideTec.Services.Business.MideTec.BaseAddress = "http://127.0.0.1:" + FreePort() + "/";
            return new Restore();
        }

        private sealed class Restore : IDisposable
        {
            public void Dispose() => MideTec.Services.Business.MideTec.BaseAddress = Url;
        }
    }
}
