using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;

namespace Alrifen.Mobile.SignalR
{
    /// <summary>
    /// The connection to the fleet server's hub. The hub calls "deviceSettingsChanged" when a
    /// device's settings change, which raises OnMessageReceived. The latest client's connection
    /// is the one that IsConnected and GetHubProxy speak of.
    /// </summary>
    public class SignalRClient
    {
        public const string HubName = "FleetHub";
        public const string MessageName = "deviceSettingsChanged";

        private static HubConnection _connection;
        private static IHubProxy _hubProxy;

        private readonly HubConnection _ownConnection;

        public event Action OnMessageReceived;

        public SignalRClient(string url)
        {
            _ownConnection = _connection = new HubConnection(url);
            _hubProxy = _connection.CreateHubProxy(HubName);
            _hubProxy.On(MessageName, () => OnMessageReceived?.Invoke());
        }

        public static bool IsConnected
        {
            get { return _connection != null && _connection.State == ConnectionState.Connected; }
        }

        public static IHubProxy GetHubProxy
        {
            get { return _hubProxy; }
        }

        public Task Start()
        {
            return _ownConnection.Start(new LongPollingTransport());
        }

        public Task Stop()
        {
            return Task.Run(() => _ownConnection.Stop());
        }
    }
}
