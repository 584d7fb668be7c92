// Stand-in for Xamarin.Forms.Maps.Android: the Forms map drawn on the Google Maps stand-in, and
// the geocoder of the device stand-in, which names a position by its coordinates and reads such a name back.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Android.Gms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            // Unlike the library, whose geocoder asks the platform for real addresses, this stub
            // returns one name made of the coordinates to five decimals, so latitude 1.5 and
            // longitude -2.25 give "1.50000, -2.25000", which the forward lookup below parses back
            // to that position.
            Xamarin.Forms.Maps.Geocoder.GetAddressesForPositionFuncAsync = position => Task.FromResult<IEnumerable<string>>(new[]
            {
                string.Format(CultureInfo.InvariantCulture, "{0:0.00000}, {1:0.00000}", position.Latitude, position.Longitude)
            });
            Xamarin.Forms.Maps.Geocoder.GetPositionsForAddressAsyncFunc = address =>
            {
                // A "lat, lon" text, as the reverse lookup writes it, names that position; any other text none.
                var parts = (address ?? "").Split(',');
                return Task.FromResult<IEnumerable<Xamarin.Forms.Maps.Position>>(parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)
                    ? new[] { new Xamarin.Forms.Maps.Position(latitude, longitude) }
                    : new Xamarin.Forms.Maps.Position[0]);
            };
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>A native map view holding its GoogleMap.</summary>
    public class MapView : global::Android.Views.View
    {
        public MapView(global::Android.Content.Context context) : base(context) { }

        public GoogleMap Map { get; } = new GoogleMap();
    }

    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        public MapRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap => Control?.Map;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                MessagingCenter.Unsubscribe<Map, MapSpan>(this, "MapMoveToRegion");
            if (e.NewElement != null)
            {
                SetNativeControl(new MapView(Context));
                MessagingCenter.Subscribe<Map, MapSpan>(this, "MapMoveToRegion", (map, span) => { if (map == Element) MoveToRegion(span); }, e.NewElement);
                UpdateMapType();
                if (e.NewElement.LastMoveToRegion != null) MoveToRegion(e.NewElement.LastMoveToRegion);
                OnMapReady(NativeMap);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                MessagingCenter.Unsubscribe<Map, MapSpan>(this, "MapMoveToRegion");
            base.Dispose(disposing);
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Map.MapTypeProperty.PropertyName) UpdateMapType();
        }

        private void UpdateMapType()
        {
            NativeMap.MapType = Element.MapType == MapType.Hybrid ? GoogleMap.MapTypeHybrid : GoogleMap.MapTypeNormal;
        }

        /// <summary>The camera moves at once, and the map reports the region it shows.</summary>
        private void MoveToRegion(MapSpan span)
        {
            // Unlike Xamarin.Forms.Maps, whose renderer moves the GoogleMap camera, this stub
            // leaves the native map untouched and sets VisibleRegion to the requested span
            // directly.
            Element.VisibleRegion = span;
        }
    }
}
