/*
 * Drives the vehicle list pages end to end on the emulated phone. Each test signs in through the
 * home tests' helpers and opens a list from the side menu or by direct navigation. Once the
 * four-vehicle fleet shows, it taps rows, types in the search bar, presses back or answers
 * dialogs. Report data is read back from the script calls the report's web view records, by
 * parsing the JSON argument of the last setReportData call. Every screen read and write goes
 * through Ui.Run, so it executes on the main thread.
 */
using System.Collections.Generic;
using System.Linq;
using DorteTia.Mobile.Application;
using MideTec.Tests.Home;
using MideTec.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using Screen = Xamarin.Forms.Platform.Android.Screen;

namespace MideTec.Tests.Vehicles
{
    public class VehicleListTests
    {
        /// <summary>Signed in, the list opened from the side menu, or by navigating to a target no menu entry has.</summary>
        private static VehiclesListPage OpenList(string target, string username = "mario.rossi")
        {
            HomeTests.SignedIn(username);
            // A target with a menu entry is opened by tapping that entry, so the menu path is
            // exercised; any other target goes to NavigationController directly.
            if (HomeTests.MenuCommands.Any(c => c.Key == target))
                HomeTests.Select(target);
            else
                Ui.Run(() => NavigationController.NavigateTo(target));
            var page = Phone.WaitFor<VehiclesListPage>();
            // OpenList returns only once exactly four rows show, so every caller starts from the
            // same fleet.
            Ui.WaitUntil(() => Rows(page).Count == 4, what: "the fleet");
            return page;
        }

        private static List<VehicleItem> Rows(VehiclesListPage page) => Phone.Rows<VehicleItem>(page);

        private static void Tap(VehiclesListPage page, string plate) => Phone.TapRow<VehicleItem>(page, v => v.LicensePlate == plate);

        /// <summary>
        /// Waits until at least count setReportData calls have been recorded, then parses the last
        /// one; a higher count skips data sent earlier.
        /// </summary>
        private static JObject ReportSent(ExtendedWebView webView, int count = 1)
        {
            Ui.WaitUntil(() => webView.ScriptCalls.Count(s => s.StartsWith("setReportData(")) >= count, what: "the report");
            var call = Ui.Run(() => webView.ScriptCalls.Last(s => s.StartsWith("setReportData(")));
            // Strips the call prefix and any trailing ';' and ')' characters to leave the JSON
            // object, e.g. "setReportData({...});" becomes "{...}".
            return JObject.Parse(call.Substring("setReportData(".Length).TrimEnd(';', ')'));
        }

        [Fact]
        public void The_report_list_opens_a_vehicles_report_computed_from_its_route()
        {
            var list = OpenList("VEHICLESLISTREPORT");
            Assert.Equal(global::Resources.MideTecResources.ReportVehicleListTitleBar, Ui.Run(() => list.Title));
            Assert.Equal(new[] { "AB123CD", "GH012IL", "CD456EF", "EF789GH" }, Rows(list).Select(v => v.LicensePlate));

            // The report reads the fleet again when none is kept.
            Ui.Run(() => App.ApplicationManager.Set("CACHED_FLEETLIST", null));
            Tap(list, "CD456EF");
            // The wait runs on a pool task, so the test can bound it at 20 seconds and fail with a
            // message instead of hanging.
            var opened = System.Threading.Tasks.Task.Run(() => Phone.WaitFor<ReportPage>());
            Assert.True(opened.Wait(20000), "the report opens");
            var report = opened.Result;
            Assert.Equal("Reporting - CD456EF", Ui.Run(() => report.Title));
            var data = ReportSent(Phone.Find<ExtendedWebView>(report));

            // The expected hours add up: 18:30:00 stopped plus 1:30:00 working gives the 20:00:00
            // total.
            Assert.Equal("20:00:00", (string)data["TotalHours"]);
            Assert.Equal("18:30:00", (string)data["StopHours"]);
            Assert.Equal("1:30:00", (string)data["WorkHours"]);
            Assert.Equal("Anna Neri", (string)data["StopItems"].Single()["Driver"]);
            Assert.Equal(4, data["SpeedItems"].Count());
            // The expected address is the raw coordinate pair with five decimals.
            Assert.Equal("41.89510, 12.52510", (string)data["LastPosition"]["Address"]);
            Assert.True((bool)data["RefuelingEnabled"]);
            Assert.Equal("70", (string)data["RefuelItems"].Single()["FuelLevel"]);
        }

        [Fact]
        public void The_search_filters_by_id_plate_or_driver()
        {
            var list = OpenList("VEHICLESLISTTRACKING");
            var search = Phone.Find<SearchBar>(list);

            // Two pulls whose loads overlap list each vehicle once.
            Ui.Run(() =>
            {
                // Both refreshes are raised in one main-thread turn, so the second pull starts
                // before the first load can finish.
                var view = (IListViewController)Phone.Descendants(list).OfType<ListView>().Single();
                view.SendRefreshing();
                view.SendRefreshing();
            });
            Ui.WaitUntil(() => !list.IsBusy && Rows(list).Count >= 4, what: "the fleet again");
            // The pause lets a late second load complete, so duplicated rows would show up as a
            // count above four.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(4, Rows(list).Count);

            // Matching is partial and ignores case: "103" matches an id, "gh012" a plate and
            // "NERI" a driver, and an empty text restores all four rows.
            Ui.Run(() => search.Text = "103");
            Assert.Equal(new[] { "EF789GH" }, Rows(list).Select(v => v.LicensePlate));
            Ui.Run(() => search.Text = "gh012");
            Assert.Equal(new[] { "GH012IL" }, Rows(list).Select(v => v.LicensePlate));
            Ui.Run(() => search.Text = "NERI");
            Assert.Equal(new[] { "CD456EF" }, Rows(list).Select(v => v.LicensePlate));
            Ui.Run(() => search.Text = "");
            Assert.Equal(4, Rows(list).Count);
        }

        [Theory]
        [InlineData("VEHICLESLISTTRACKING", "AB123CD", FleetMode.RealtimeTracking)]
        [InlineData("VEHICLESLISTMAP", "CD456EF", FleetMode.HistoryTracking)]
        public void Tracking_and_map_lists_track_a_moving_vehicle_live_and_a_stopped_one_in_history(string menuKey, string plate, FleetMode mode)
        {
            var list = OpenList(menuKey);

            Tap(list, plate);

            // The map list and the tracking list take their titles from different resources.
            Assert.Equal(menuKey == "VEHICLESLISTMAP" ? global::Resources.MideTecResources.VehiclesListStr : global::Resources.MideTecResources.VehiclesListBarTitle, Ui.Run(() => list.Title));
            var map = Phone.WaitFor<FleetManagementPage>();
            // The tapped vehicle decides the mode: AB123CD is tracked in real time, CD456EF in
            // history.
            Assert.Equal(mode, Ui.Run(() => map.FleetMode));

            // Back goes straight to the list, which loads each vehicle once.
            var shown = 0;
            // The handler is attached before back is pressed, so the count covers only the return
            // to the list.
            Ui.Run(() => list.Appearing += (s, e) => shown++);
            Ui.Run(() => Screen.Activity.OnBackPressed());
            Ui.WaitUntil(() => Screen.Page == list && !list.IsBusy && Rows(list).Count >= 4, what: "the list again");
            Assert.Equal(1, Ui.Run(() => shown));
            Assert.Equal(new[] { "AB123CD", "GH012IL", "CD456EF", "EF789GH" }, Rows(list).Select(v => v.LicensePlate));
        }

        [Fact]
        public void A_report_without_REF_has_no_refuels_and_an_empty_interval_offers_to_go_back()
        {
            var list = OpenList("VEHICLESLISTREPORT", "luca.bianchi");
            Tap(list, "AB123CD");
            var report = Phone.WaitFor<ReportPage>();
            var webView = Phone.Find<ExtendedWebView>(report);
            // The number of report calls already made is read first, so ReportSent waits for a new
            // call instead of returning data sent before.
            var sent = Ui.Run(() => webView.ScriptCalls.Count(s => s.StartsWith("setReportData(")));
            var data = ReportSent(webView, sent + 1);
            Assert.False((bool)data["RefuelingEnabled"]);
            // RefuelItems must be present as a JSON null token, which is mapped to null; any other
            // value fails.
            Assert.Null(data["RefuelItems"].Type == JTokenType.Null ? null : data["RefuelItems"]);

            // Simulates the web page asking for a custom interval, which opens the interval
            // dialog.
            Ui.Run(() => webView.MessageReceived("setInterval", ""));
            Ui.WaitUntil(() => Phone.Descendants(report).OfType<CustomIntervalDialog>().Any(), what: "the interval dialog");
            var dialog = Phone.Find<CustomIntervalDialog>(report);
            // The interval is one hour starting three days ago; taking the end date and time from
            // start.AddHours(1) keeps the end correct if that hour crosses midnight.
            var start = System.DateTime.Now.AddDays(-3);
            Ui.Run(() =>
            {
                var dates = Phone.Descendants(dialog).OfType<DatePicker>().ToList();
                var times = Phone.Descendants(dialog).OfType<TimePicker>().ToList();
                dates[0].Date = start.Date;
                times[0].Time = start.TimeOfDay;
                dates[1].Date = start.AddHours(1).Date;
                times[1].Time = start.AddHours(1).TimeOfDay;
                ((IButtonController)Phone.Descendants(dialog).OfType<Button>().Single(b => b.Text == "SET")).SendClicked();
            });

            // With no data in that interval an alert appears whose cancel text is BackToList;
            // answering false there returns to the vehicle list.
            var alert = Phone.WaitForAlert();
            Assert.Equal(global::Resources.MideTecResources.BackToList, alert.Cancel);
            Ui.Run(() => Screen.Answer(false));
            Phone.WaitFor<VehiclesListPage>();
        }
    }
}
