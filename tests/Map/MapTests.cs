/*
 * Checks the fleet map through the native Android map behind App.Map. The native control and each
 * marker's annotation are read from the custom renderer, and the native map holds the markers,
 * polylines and info windows. FleetMap signs in and waits until the pins are drawn. Zooming to a
 * point leaves one vehicle marker, and tapping it switches the page into realtime or history
 * tracking. PickInterval fills the interval dialog for history tracking. Several tests assert the
 * keep-screen-on window flag, which is set while tracking and cleared when the overview returns.
 */
using System.Linq;
using Alrifen.Mobile.Model;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using DorteTia.Mobile.Droid;
using MideTec.Tests.Home;
using MideTec.Views;
using Xamarin.Forms.Maps;
using Distance = Xamarin.Forms.Maps.Distance;
using Position = Xamarin.Forms.Maps.Position;
using Xamarin.Forms;
using Xunit;
using App = DorteTia.Mobile.App;
using Screen = Xamarin.Forms.Platform.Android.Screen;

namespace MideTec.Tests.Map
{
    public class MapTests
    {
        /// <summary>
        /// The renderer is looked up on the UI thread each time it is read, so it reflects the map
        /// currently on screen.
        /// </summary>
        public static CustomMapRenderer Renderer => Ui.Run(() => (CustomMapRenderer)Screen.RendererOf(App.Map));

        public static GoogleMap GoogleMap => Ui.Run(() => Renderer.Control.Map);

        /// <summary>The vehicles' markers of the map on screen, by their annotation.</summary>
        public static (Marker Marker, DroidAnnotation Annotation)[] Markers => Ui.Run(() => GoogleMap.Markers.Select(m => (m, Renderer.GetAnnotation(m))).ToArray());

        /// <summary>The user zooms the map onto a place.</summary>
        public static void ZoomTo(double latitude, double longitude, double kilometers)
        {
            // The region is a circle of the given radius in kilometres around the point, and its
            // size decides which vehicles merge into clusters.
            Ui.Run(() => App.Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromKilometers(kilometers))));
        }

        /// <summary>Signed in, the fleet map on screen with the fleet's pins drawn.</summary>
        public static FleetManagementPage FleetMap()
        {
            HomeTests.SignedIn();
            HomeTests.Select("FLEETMANAGEMENT");
            var page = Phone.WaitFor<FleetManagementPage>();
            // The renderer is checked first because GoogleMap would fail to cast before the map
            // has been rendered.
            Ui.WaitUntil(() => Screen.RendererOf(App.Map) != null && GoogleMap.Markers.Count > 0 && !page.IsBusy, what: "the fleet's pins");
            return page;
        }

        [Fact]
        public void The_fleet_map_clusters_the_vehicles_and_a_pin_tap_tracks_a_running_vehicle()
        {
            var page = FleetMap();

            var cluster = Markers.Single(m => m.Annotation is DroidAnnotationCluster);
            // Vehicles 1, 2 and 4 share one cluster. The ids are sorted because annotation order
            // is not asserted.
            Assert.Equal(new[] { 1, 2, 4 }, ((DroidAnnotationCluster)cluster.Annotation).Annotations.Select(a => ((VehiclePinPoint)a.PinPoint).VehicleId).OrderBy(id => id));
            // The cluster's bitmap text is its member count, which is three here.
            Assert.Equal(new[] { "3" }, cluster.Marker.Icon.Bitmap.Texts);
            Assert.Equal(3, ((VehiclePinPoint)Markers.Single(m => !(m.Annotation is DroidAnnotationCluster)).Annotation.PinPoint).VehicleId);

            // A 1 km region around this point leaves exactly one marker, so Markers.Single below
            // does not throw.
            ZoomTo(41.9320, 12.5080, 1);
            var vehicle = Markers.Single();
            Assert.Equal(VehiclePinPointState.Running, ((VehiclePinPoint)vehicle.Annotation.PinPoint).State);
            Assert.Equal(MideTec.Droid.Resource.Drawable.truck_moving, vehicle.Marker.Icon.ResourceId);

            Ui.Run(() => GoogleMap.TapMarker(vehicle.Marker));
            // The wait ends only once the route polyline is drawn and loading has finished, not
            // just when the mode changes.
            Ui.WaitUntil(() => page.FleetMode == FleetMode.RealtimeTracking && GoogleMap.Polylines.Count == 1 && !page.IsBusy, what: "the route");

            Assert.Equal("Tracking - AB123CD", Ui.Run(() => page.Title));
            var route = GoogleMap.Polylines.Single();
            var pins = Markers.Select(m => m.Annotation.PinPoint).ToList();
            var position = vehicle.Annotation.PinPoint.Pin.Position;
            // Latitude and longitude are compared as tuples because the route points are native
            // LatLng values and the pin holds a Forms Position.
            Assert.Equal((position.Latitude, position.Longitude), (route.Points.First().Latitude, route.Points.First().Longitude));
            Assert.Equal(position, pins.OfType<EndRoutePinPoint>().Single().Pin.Position);
            // This is an exact type match, so a subclass of StartRoutePinPoint would not be
            // counted here, unlike the OfType checks.
            Assert.Single(pins, p => p.GetType() == typeof(StartRoutePinPoint));
            Assert.Single(pins.OfType<EndRoutePinPoint>());
            Assert.Single(pins.OfType<StopoverPinPoint>());
            // The two arrays pair up in order: the start pin gets icon_start, the end pin
            // truck_moving and the stopover icon_end.
            Assert.Equal(new[] { MideTec.Droid.Resource.Drawable.icon_start, MideTec.Droid.Resource.Drawable.truck_moving, MideTec.Droid.Resource.Drawable.icon_end },
                new[] { typeof(StartRoutePinPoint), typeof(EndRoutePinPoint), typeof(StopoverPinPoint) }.Select(t => Markers.Single(m => m.Annotation.PinPoint.GetType() == t).Marker.Icon.ResourceId));
            // Live tracking keeps the screen on, and the tests below check that the flag is
            // cleared when tracking ends.
            Assert.True(Ui.Run(() => MideTec.Droid.MainActivity.Activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn)));
        }
    
        /// <summary>
        /// This yields null when no info window is open or it lacks the text view, so the waits
        /// below can poll it safely.
        /// </summary>
        private static string InfoWindowText => Ui.Run(() => GoogleMap.InfoWindow?.FindViewById<Android.Widget.TextView>(MideTec.Droid.Resource.Id.txtFechaHora)?.Text);

        [Fact]
        public void Info_windows_count_a_clusters_vehicles_and_give_a_pins_address_and_the_map_type_switches()
        {
            var page = FleetMap();
            // The button text is trimmed before comparing, so padding around the label does not
            // stop the match.
            var mapType = Phone.Descendants(page).OfType<Button>().Single(b => b.Text.Trim() == global::Resources.MideTecResources.SatString);
            Ui.Run(() => ((IButtonController)mapType).SendClicked());
            Assert.Equal(GoogleMap.MapTypeHybrid, GoogleMap.MapType);
            // A second click returns the map to normal, showing the button toggles between the two
            // types.
            Ui.Run(() => ((IButtonController)mapType).SendClicked());
            Assert.Equal(GoogleMap.MapTypeNormal, GoogleMap.MapType);

            Ui.Run(() => GoogleMap.TapMarker(Markers.Single(m => m.Annotation is DroidAnnotationCluster).Marker));
            // One moving and two stopped vehicles add up to the three counted on the cluster's
            // icon.
            Assert.Equal("Moving 1\nStopped 2", InfoWindowText);

            Ui.Run(() => Markers.Single(m => !(m.Annotation is DroidAnnotationCluster)).Marker.ShowInfoWindow());
            // The text shows a placeholder first and is replaced once the address lookup finishes.
            Assert.Equal("Loading...", InfoWindowText);
            Ui.WaitUntil(() => InfoWindowText != "Loading...", what: "the address");
            Assert.StartsWith("Paolo Gialli\nBeverly 300\n", InfoWindowText);
            Assert.EndsWith("45.47000, 9.19500", InfoWindowText);
        }

        /// <summary>The user opens the interval dialog from the toolbar, picks the interval and presses SET.</summary>
        private static void PickInterval(Page page, System.DateTime start, System.DateTime end)
        {
            Ui.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == global::Resources.MideTecResources.SelectIntervalStr)).Activate());
            var dialog = Phone.Find<CustomIntervalDialog>(page);
            Ui.Run(() =>
            {
                // The first date and time pickers in tree order are the start of the interval and
                // the second ones its end.
                var dates = Phone.Descendants(dialog).OfType<DatePicker>().ToList();
                var times = Phone.Descendants(dialog).OfType<TimePicker>().ToList();
                dates[0].Date = start.Date;
                times[0].Time = start.TimeOfDay;
                dates[1].Date = end.Date;
                times[1].Time = end.TimeOfDay;
                ((IButtonController)Phone.Descendants(dialog).OfType<Button>().Single(b => b.Text == "SET")).SendClicked();
            });
        }

        [Fact]
        public void History_tracking_takes_intervals_of_up_to_a_day_and_tells_when_one_has_no_data()
        {
            var page = FleetMap();
            ZoomTo(41.8950, 12.5250, 1);
            Ui.Run(() => GoogleMap.TapMarker(Markers.Single().Marker));
            Ui.WaitUntil(() => page.FleetMode == FleetMode.HistoryTracking && !page.IsBusy, what: "history tracking");

            var now = System.DateTime.Now;
            // A 22-hour window, within one day, is accepted and draws a route whose end pin shows
            // the vehicle stopped.
            PickInterval(page, now.AddHours(-23), now.AddHours(-1));
            Ui.WaitUntil(() => Markers.Any(m => m.Annotation.PinPoint is EndRoutePinPoint), what: "the route");
            Assert.Equal(MideTec.Droid.Resource.Drawable.truck_stopped, Markers.Single(m => m.Annotation.PinPoint is EndRoutePinPoint).Marker.Icon.ResourceId);

            // A 30-hour window is longer than a day, so the page warns instead of fetching.
            PickInterval(page, now.AddHours(-30), now);
            Assert.Equal(global::Resources.MideTecResources.WarningIntervalMsg, Phone.WaitForAlert().Message);
            Ui.Run(() => Screen.Answer(true));

            // A two-hour window three days back returns no positions, and the page reports that.
            PickInterval(page, now.AddDays(-3), now.AddDays(-3).AddHours(2));
            var alert = Phone.WaitForAlert();
            Assert.Equal(global::Resources.MideTecResources.NoDataInInterval, alert.Message);
            Ui.Run(() => Screen.Answer(false));
        }

        /// <summary>The fleet map on screen, tracking the moving AB123CD live after a tap on its pin.</summary>
        private static FleetManagementPage TrackingLive()
        {
            var page = FleetMap();
            ZoomTo(41.9320, 12.5080, 1);
            Ui.Run(() => GoogleMap.TapMarker(Markers.Single().Marker));
            Ui.WaitUntil(() => page.FleetMode == FleetMode.RealtimeTracking && GoogleMap.Polylines.Count == 1 && !page.IsBusy, what: "the live route");
            return page;
        }

        [Fact]
        public void The_fleet_map_chosen_in_the_menu_while_tracking_draws_the_overview()
        {
            var page = TrackingLive();

            // Picking the fleet map from the menu while tracking returns the same page to its
            // default mode and title.
            HomeTests.Select("FLEETMANAGEMENT");
            Ui.WaitUntil(() => page.FleetMode == FleetMode.Default && Markers.Any(m => m.Annotation is DroidAnnotationCluster) && !page.IsBusy, what: "the fleet overview");
            Assert.Equal(global::Resources.MideTecResources.AppTitle, Ui.Run(() => page.Title));
            Assert.False(Ui.Run(() => MideTec.Droid.MainActivity.Activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn)));
        }

        [Fact]
        public void History_tracking_after_a_live_view_asks_for_the_default_window()
        {
            TrackingLive();
            HomeTests.Select("VEHICLESLISTTRACKING");
            var list = Phone.WaitFor<VehiclesListPage>();
            Ui.WaitUntil(() => Phone.Rows<VehicleItem>(list).Count == 4, what: "the fleet");

            Phone.TapRow<VehicleItem>(list, v => v.LicensePlate == "CD456EF");
            var page = Phone.WaitFor<FleetManagementPage>();
            // The && binds tighter than ||, so the wait ends on the route or on any alert, and the
            // next assertion then rejects the alert case.
            Ui.WaitUntil(() => page.FleetMode == FleetMode.HistoryTracking && Markers.Any(m => m.Annotation.PinPoint is EndRoutePinPoint) || Screen.Alert != null, what: "CD456EF's route");
            Assert.Null(Ui.Run(() => Screen.Alert));
        }

        [Fact]
        public void Realtime_tracking_refetches_when_the_countdown_ends_and_back_returns_to_the_fleet()
        {
            var page = TrackingLive();

            // The map is cleared, so the polyline seen afterwards can only come from the refetch
            // that starts when the countdown runs out.
            Ui.Run(() => { page.CountdownValue = 1; App.Map.Clear(); });
            // The countdown resets to 60 when the refetch starts.
            Ui.WaitUntil(() => page.CountdownValue == 60 && GoogleMap.Polylines.Count == 1, what: "the refetch");
            // The countdown falling below 60 shows it is running again after the refetch.
            Ui.WaitUntil(() => page.CountdownValue < 60, what: "the countdown");

            Ui.Run(() => Screen.Activity.OnBackPressed());
            Ui.WaitUntil(() => page.FleetMode == FleetMode.Default && Markers.Any(m => m.Annotation is DroidAnnotationCluster), what: "the fleet overview");
            // Back leaves the same page on screen, in fleet mode, and does not navigate away.
            Assert.Same(page, Phone.Page);
            Assert.False(Ui.Run(() => MideTec.Droid.MainActivity.Activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn)));
        }
    }
}
