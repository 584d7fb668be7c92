/*
 * Calls the fleet server directly through the app's service layer, with no screens involved. Each
 * test starts the server with Fleet.Start and logs in with a SHA1-hashed password. The first test
 * goes on to read the fleet and a route, then sends a hub message and waits for the server to push
 * it back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Alrifen.Mobile.SignalR;
using Xunit;
using Service = MideTec.Services.Business.MideTec;

namespace MideTec.Tests.Server
{
    public class FleetServerTests
    {
        /// <summary>
        /// The password is hashed before it is sent, and the device fields are left empty.
        /// </summary>
        private static LoginRequestModel Login(string username, string password) => new LoginRequestModel
        {
            Username = username,
            Password = new DorteTia.Mobile.Crypto.SHA1().CalculateHash(password),
            DeviceType = "",
            RegistrationId = ""
        };

        [Fact]
        public async Task The_app_logs_in_reads_fleet_and_route_and_sends_a_command_through_the_hub()
        {
            Fleet.Start();

            var profile = await Service.LoginAsync(Login("mario.rossi", "fleet2024"));
            Assert.True(profile.IsAuthenticated);
            Assert.Equal(3, profile.CustomerTypeId);

            var fleet = await Service.GetFleetListAsync();
            Assert.Equal(new[] { 1, 2, 3, 4 }, fleet.Fleet.Select(v => v.VehicleId).OrderBy(id => id));

            // The window runs from 65 to 25 minutes ago, and the route it returns holds three
            // moving positions and one stopover.
            var route = await Service.GetVehicleRouteAsync(new GetVehicleRouteRequest { VehicleId = 1, StartDate = DateTime.Now.AddMinutes(-65), EndDate = DateTime.Now.AddMinutes(-25) });
            var moving = route.VehiclePositionsList.Where(p => !p.IsStopover).ToList();
            Assert.Equal(3, moving.Count);
            // Zip pairs each position with the next one, so the check requires moving positions
            // ordered newest first.
            Assert.True(moving.Zip(moving.Skip(1), (a, b) => a.PositionDate > b.PositionDate).All(x => x));
            Assert.Single(route.VehiclePositionsList, p => p.IsStopover);

            var client = new SignalRClient(Fleet.Url);
            var pushed = new TaskCompletionSource<bool>();
            // TrySetResult allows for more than one push, and only the first completes the task.
            client.OnMessageReceived += () => pushed.TrySetResult(true);
            await client.Start();
            Assert.True(SignalRClient.IsConnected);
            // The settings read below passes the same 5 and expects vehicle 2 to report status 1.
            await SignalRClient.GetHubProxy.Invoke("Send", profile.CustomerId, 2, 5, 1);
            // The push must arrive within ten seconds, or the delay task wins and Assert.Same
            // fails.
            Assert.Same(pushed.Task, await Task.WhenAny(pushed.Task, Task.Delay(10000)));

            var settings = await Service.DeviceSettingsList(5);
            Assert.Equal(1, settings.DeviceSettingsResultList.Single(s => s.VehicleId == 2).DeviceStatus);
        }

        [Fact]
        public async Task A_wrong_password_is_not_authenticated()
        {
            Fleet.Start();

            var profile = await Service.LoginAsync(Login("mario.rossi", "wrong"));

            Assert.False(profile.IsAuthenticated);
        }
    }
}
