/*
 * Drives the device-settings pages end to end: each test signs in through HomeTests, opens a page
 * by a home-menu key, and finds each vehicle's row as the ListSwitch inside a rendered ViewCell of
 * the page's list. Taps go to the native Android switch behind a row's renderer, and alerts are
 * read and answered on Screen. Each outcome is checked twice: in the status the business service
 * reports for a command and a vehicle, and in the row that the app's reload shows afterwards. Two
 * helpers read private fields by reflection to see the state of the page's SignalR hub
 * connections.
 */
using System.Linq;
using Alrifen.Mobile.SignalR;
using MideTec.Components;
using MideTec.Models;
using MideTec.Tests.Home;
using MideTec.Views;
using Xamarin.Forms;
using Xunit;
using Screen = Xamarin.Forms.Platform.Android.Screen;
using Service = MideTec.Services.Business.MideTec;

namespace MideTec.Tests.Devices
{
    public class DeviceSettingsTests
    {
        /// <summary>
        /// Returns only once the navigation controller's SetDevicePage is shown, the list has at
        /// least four rows and the SignalR client is connected, so callers can look rows up by
        /// plate straight away.
        /// </summary>
        private static SetDevicePage Open(string menuKey)
        {
            HomeTests.Select(menuKey);
            var page = Phone.WaitFor<SetDevicePage>(p => p == NavigationController.SetDevicePage);
            Ui.WaitUntil(() => Switches(page).Length >= 4 && SignalRClient.IsConnected, what: "the devices");
            return page;
        }

        /// <summary>
        /// Single throws unless the page holds exactly one ListView and each of its ViewCells holds
        /// exactly one ListSwitch.
        /// </summary>
        private static ListSwitch[] Switches(SetDevicePage page) => Ui.Run(() =>
            Screen.CellsOf(Phone.Descendants(page).OfType<ListView>().Single()).OfType<ViewCell>()
                .Select(c => Phone.Descendants(c.View).OfType<ListSwitch>().Single()).ToArray());

        /// <summary>The row of this plate. The rows come from one list that every device page refills, so a late refill may show a row twice.</summary>
        private static ListSwitch SwitchOf(SetDevicePage page, string plate) => Switches(page).LastOrDefault(s => Ui.Run(() => s.SetDeviceItem?.LicensePlate) == plate);

        /// <summary>The user taps the native switch that shows this row's setting.</summary>
        private static void Tap(ListSwitch element)
        {
            Assert.NotNull(element);
            // RendererOf returns the interface, so the renderer's Control property is read by
            // reflection; the Android Switch is toggled through that native control rather than by
            // setting IsToggled on the element.
            Ui.Run(() => ((Android.Widget.Switch)Screen.RendererOf(element).GetType().GetProperty("Control").GetValue(Screen.RendererOf(element))).Toggle());
        }

        private static Microsoft.AspNet.SignalR.Client.ConnectionState HubState(SetDevicePage page)
        {
            // Reads the page's private SignalR client first, then that client's own hub
            // connection, and returns its State.
            var client = typeof(SetDevicePage).GetField("_signalRClient", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
            return ((Microsoft.AspNet.SignalR.Client.HubConnection)typeof(SignalRClient).GetField("_ownConnection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(client)).State;
        }

        /// <summary>
        /// Blocks on the service call; Single throws if the vehicle is missing from the list or
        /// appears in it twice.
        /// </summary>
        private static int StoredState(int commandId, int vehicleId) =>
            Service.DeviceSettingsList(commandId).GetAwaiter().GetResult().DeviceSettingsResultList.Single(d => d.VehicleId == vehicleId).DeviceStatus;

        [Fact]
        public void Engine_lock_asks_sends_the_command_and_shows_the_pushed_state()
        {
            HomeTests.SignedIn();
            var page = Open("VEHICLESLISTENGINELOCK");
            var before = StoredState(1, 1);
            var row = SwitchOf(page, "AB123CD");
            // A stored status of 1 must show as a toggled switch, and any other status as off.
            Assert.Equal(before == 1, Ui.Run(() => row.IsToggled));

            Tap(row);
            var alert = Phone.WaitForAlert();
            // The confirmation offers the opposite of the current state: a stored 1 expects the
            // unlock text, and any other value the lock text.
            Assert.Equal(before == 1 ? global::Resources.MideTecResources.EngineUnlockConfirmationStr : global::Resources.MideTecResources.EngineLockConfirmationStr, alert.Message);
            Ui.Run(() => Screen.Answer(true));

            Ui.Poll(() => StoredState(1, 1) != before, what: "the stored state");
            // The reload must bring a new ListSwitch, not the tapped one, showing the flipped
            // state and enabled.
            Ui.WaitUntil(() => SwitchOf(page, "AB123CD") is ListSwitch shown && shown != row && shown.IsToggled == (before != 1) && shown.IsEnabled, what: "the pushed reload showing the new state");
        }

        [Fact]
        public void Cancel_sends_nothing_parking_protection_asks_nothing_and_the_search_filters()
        {
            HomeTests.SignedIn();
            var page = Open("VEHICLESLISTENGINELOCK");
            var engineLock = page;
            var engine = StoredState(1, 2);
            Tap(SwitchOf(page, "CD456EF"));
            Phone.WaitForAlert();
            Ui.Run(() => Screen.Answer(false));
            // Answering cancel leaves the stored status as it was.
            Assert.Equal(engine, StoredState(1, 2));

            page = Open("PARKING_PROTECTION");
            var parking = StoredState(5, 3);
            // The count is taken before the tap; comparing it once the state has changed shows
            // that this switch raised no alert.
            var alerts = Ui.Run(() => Screen.Alerts.Count);
            Tap(SwitchOf(page, "EF789GH"));
            Ui.Poll(() => StoredState(5, 3) != parking, what: "the stored state");
            Assert.Equal(alerts, Ui.Run(() => Screen.Alerts.Count));
            Assert.Equal(engine, StoredState(1, 2));

            // Two pulls whose loads overlap list each device once.
            Ui.Run(() =>
            {
                var view = (IListViewController)Phone.Descendants(page).OfType<ListView>().Single();
                view.SendRefreshing();
                view.SendRefreshing();
            });
            // A fixed wait lets both refreshes finish before the plates are read; any plate listed
            // twice makes the distinct count smaller than the full count.
            System.Threading.Thread.Sleep(1000);
            var plates = Ui.Run(() => ((System.Collections.Generic.IEnumerable<SetDeviceItem>)Phone.Descendants(page).OfType<ListView>().Single().ItemsSource).Select(i => i.LicensePlate).ToList());
            Assert.Equal(plates.Distinct().Count(), plates.Count);

            // The page that the parking page replaced lets its hub connection go; the page shown keeps its own.
            Ui.Poll(() => HubState(engineLock) == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected, what: "the replaced page's connection stopped");
            Assert.Equal(Microsoft.AspNet.SignalR.Client.ConnectionState.Connected, HubState(page));

            // The lower-case partial text must still leave only CD456EF, so the filter matches
            // part of a plate whatever its case; Distinct allows for a row shown twice.
            Ui.Run(() => Phone.Find<SearchBar>(page).Text = "cd456");
            Assert.Equal(new[] { "CD456EF" }, Ui.Run(() => ((System.Collections.Generic.IEnumerable<SetDeviceItem>)Phone.Descendants(page).OfType<ListView>().Single().ItemsSource).Select(i => i.LicensePlate).Distinct().ToArray()));
        }

        [Fact]
        public void Privacy_goes_over_http_and_the_reload_shows_the_privacy_icon()
        {
            HomeTests.SignedIn();
            var page = Open("PRIVACY");
            Ui.WaitUntil(() => SwitchOf(page, "CD456EF") is ListSwitch shown && !shown.IsToggled, what: "privacy off");

            Tap(SwitchOf(page, "CD456EF"));

            Ui.Poll(() => StoredState(6, 2) == 1, what: "privacy stored");
            Ui.WaitUntil(() => SwitchOf(page, "CD456EF") is ListSwitch shown && shown.IsToggled && shown.SetDeviceItem.ImageSource == "ic_privacy_list.png", what: "the pushed reload with the privacy icon");
            Tap(SwitchOf(page, "CD456EF"));
            Ui.Poll(() => StoredState(6, 2) == 0, what: "privacy off");

            // A change the server never got shows the connection error and leaves the switch usable.
            Ui.WaitUntil(() => SwitchOf(page, "CD456EF") is ListSwitch shown && !shown.IsToggled && shown.IsEnabled, what: "the pushed reload with privacy off");
            // Until the using block ends, the app's requests go to a closed port, so this change
            // reaches no server.
            using (Fleet.Down())
            {
                var row = SwitchOf(page, "CD456EF");
                Tap(row);
                Assert.Equal(global::Resources.MideTecResources.ComunicationErrorTitle, Phone.WaitForAlert().Title);
                Ui.Run(() => Screen.Answer(true));
                Assert.True(Ui.Run(() => row.IsEnabled));
            }
        }

        [Fact]
        public void Without_the_hub_a_command_shows_the_connection_error()
        {
            HomeTests.SignedIn();
            var page = Open("VEHICLESLISTSERVICE");
            // Stops SignalRClient's static _connection by reflection while the page stays open.
            Ui.Run(() => ((Microsoft.AspNet.SignalR.Client.HubConnection)typeof(SignalRClient).GetField("_connection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Stop());

            Ui.WaitUntil(() => SwitchOf(page, "GH012IL") != null, what: "the row");
            Tap(SwitchOf(page, "GH012IL"));
            Phone.WaitForAlert();
            Ui.Run(() => Screen.Answer(true));

            // The first alert is the confirmation; the connection error appears only after it is
            // accepted.
            Assert.Equal(global::Resources.MideTecResources.ComunicationErrorTitle, Phone.WaitForAlert().Title);
            Ui.Run(() => Screen.Answer(true));
        }
    }
}
