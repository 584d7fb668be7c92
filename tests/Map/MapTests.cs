using System.Linq;
using Alrifen.Mobile.Model;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using DorteTia.Mobile.Droid;
using MideTec.Tests.Home;
using MideTec.Views;
using Xamarin.Forms.Maps;
using Xunit;
using App = DorteTia.Mobile.App;
using Screen = Xamarin.Forms.Platform.Android.Screen;

namespace MideTec.Tests.Map
{
    public class MapTests
    {
        public static CustomMapRenderer Renderer => Ui.Run(() => (CustomMapRenderer)Screen.RendererOf(App.Map));

        public static GoogleMap GoogleMap => Ui.Run(() => Renderer.Control.Map);

        /// <summary>The vehicles' markers of the map on screen, by their annotation.</summary>
        public static (Marker Marker, DroidAnnotation Annotation)[] Markers => Ui.Run(() => GoogleMap.Markers.Select(m => (m, Renderer.GetAnnotation(m))).ToArray());

        /// <summary>The user zooms the map onto a place.</summary>
        public static void ZoomTo(double latitude, double longitude, double kilometers)
        {
            Ui.Run(() => App.Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromKilometers(kilometers))));
        }

        /// <summary>Signed in, the fleet map on screen with the fleet's pins drawn.</summary>
        public static FleetManagementPage FleetMap()
        {
            HomeTests.SignedIn();
            HomeTests.Select("FLEETMANAGEMENT");
            var page = Phone.WaitFor<FleetManagementPage>();
            Ui.WaitUntil(() => Screen.RendererOf(App.Map) != null && GoogleMap.Markers.Count > 0 && !page.IsBusy, what: "the fleet's pins");
            return page;
        }

        [Fact]
        public void The_fleet_map_clusters_the_vehicles_and_a_pin_tap_tracks_a_running_vehicle()
        {
            var page = FleetMap();

            var cluster = Markers.Single(m => m.Annotation is DroidAnnotationCluster);
            Assert.Equal(new[] { 1, 2, 4 }, ((DroidAnnotationCluster)cluster.Annotation).Annotations.Select(a => ((VehiclePinPoint)a.PinPoint).VehicleId).OrderBy(id => id));
            Assert.Equal(new[] { "3" }, cluster.Marker.Icon.Bitmap.Texts);
            Assert.Equal(3, ((VehiclePinPoint)Markers.Single(m => !(m.Annotation is DroidAnnotationCluster)).Annotation.PinPoint).VehicleId);

            ZoomTo(41.9320, 12.5080, 1);
            var vehicle = Markers.Single();
            Assert.Equal(VehiclePinPointState.Running, ((VehiclePinPoint)vehicle.Annotation.PinPoint).State);
            Assert.Equal(MideTec.Droid.Resource.Drawable.truck_moving, vehicle.Marker.Icon.ResourceId);

            Ui.Run(() => GoogleMap.TapMarker(vehicle.Marker));
            Ui.WaitUntil(() => page.FleetMode == FleetMode.RealtimeTracking && GoogleMap.Polylines.Count == 1 && !page.IsBusy, what: "the route");

            Assert.Equal("Tracking - AB123CD", Ui.Run(() => page.Title));
            var route = GoogleMap.Polylines.Single();
            Assert.Equal(11, route.Points.Count);
            Assert.Equal(41.9300, route.Points.First().Latitude, 4);
            var pins = Markers.Select(m => m.Annotation.PinPoint).ToList();
            Assert.Single(pins.OfType<StartRoutePinPoint>());
            Assert.Single(pins.OfType<EndRoutePinPoint>());
            Assert.Single(pins.OfType<StopoverPinPoint>());
            Assert.Equal(new[] { MideTec.Droid.Resource.Drawable.icon_start, MideTec.Droid.Resource.Drawable.truck_moving, MideTec.Droid.Resource.Drawable.icon_end },
                new[] { typeof(StartRoutePinPoint), typeof(EndRoutePinPoint), typeof(StopoverPinPoint) }.Select(t => Markers.Single(m => m.Annotation.PinPoint.GetType() == t).Marker.Icon.ResourceId));
            Assert.True(Ui.Run(() => MideTec.Droid.MainActivity.Activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn)));
        }
    }
}
