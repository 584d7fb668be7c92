// Stand-in for Google Play services maps on the device: the map keeps the markers and lines it is
// given, shows a marker's info window through the adapter set on it, and lets whoever plays the
// user tap markers and info windows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId, Android.Graphics.Bitmap bitmap)
        {
            ResourceId = resourceId;
            Bitmap = bitmap;
        }

        public int ResourceId { get; }

        public Android.Graphics.Bitmap Bitmap { get; }
    }

    public sealed class BitmapDescriptorFactory : Java.Lang.Object
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            Android.Runtime.ResourceIdManager.PathOf(resourceId, ".png");
            return new BitmapDescriptor(resourceId, null);
        }

        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor(0, image);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) { Icon = iconDescriptor; return this; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        private readonly Android.Gms.Maps.GoogleMap _map;

        internal Marker(Android.Gms.Maps.GoogleMap map, string id, MarkerOptions options)
        {
            _map = map;
            Id = id;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public string Id { get; }
        /// <summary>
        /// Position has only a getter here, so a marker stays where it was added, while the Maps
        /// SDK's Marker can be moved with setPosition.
        /// </summary>
        public LatLng Position { get; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public BitmapDescriptor Icon { get; }

        public bool IsInfoWindowShown => _map.InfoWindowMarker == this;

        public void ShowInfoWindow() => _map.ShowInfoWindow(this);

        public void HideInfoWindow()
        {
            if (IsInfoWindowShown) _map.ShowInfoWindow(null);
        }
    }

    public sealed class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public int Color { get; private set; }
        public float Width { get; private set; }

        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
        public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public const int MapTypeHybrid = 4;

        private int _nextMarker;
        private IInfoWindowAdapter _infoWindowAdapter;
        private IOnInfoWindowClickListener _infoWindowClickListener;

        public interface IInfoWindowAdapter : Android.Runtime.IJavaObject
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public interface IOnInfoWindowClickListener : Android.Runtime.IJavaObject
        {
            void OnInfoWindowClick(Marker marker);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
            public bool Handled { get; set; } = true;
        }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public List<Marker> Markers { get; } = new List<Marker>();

        public List<PolylineOptions> Polylines { get; } = new List<PolylineOptions>();

        public int MapType { get; set; } = MapTypeNormal;

        public Marker InfoWindowMarker { get; private set; }

        /// <summary>The view the adapter gave for the info window shown, or null for the map's own.</summary>
        public Android.Views.View InfoWindow { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + _nextMarker++, options);
            Markers.Add(marker);
            return marker;
        }

        /// <summary>
        /// Nothing is returned here, while the Maps SDK's addPolyline gives back a Polyline;
        /// Polylines keeps the options objects themselves.
        /// </summary>
        public void AddPolyline(PolylineOptions options) => Polylines.Add(options);

        public void Clear()
        {
            Markers.Clear();
            Polylines.Clear();
            InfoWindowMarker = null;
            InfoWindow = null;
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => _infoWindowAdapter = adapter;

        public void SetOnInfoWindowClickListener(IOnInfoWindowClickListener listener) => _infoWindowClickListener = listener;

        internal void ShowInfoWindow(Marker marker)
        {
            InfoWindowMarker = marker;
            InfoWindow = marker == null ? null : _infoWindowAdapter?.GetInfoWindow(marker) ?? _infoWindowAdapter?.GetInfoContents(marker);
        }

        /// <summary>The user taps a marker: the click listeners run, and unless one handled it the info window of the marker, if still on the map, opens.</summary>
        public void TapMarker(Marker marker)
        {
            // Only the info window opens here, while the Maps SDK by default also moves the camera
            // to a tapped marker that no listener handled.
            var args = new MarkerClickEventArgs(marker) { Handled = false };
            MarkerClick?.Invoke(this, args);
            if (!args.Handled && Markers.Contains(marker)) marker.ShowInfoWindow();
        }
    }
}
