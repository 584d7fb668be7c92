using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using DorteTia.Mobile.Geo.QuadTree;
using DorteTia.Mobile.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Point = DorteTia.Mobile.Model.Point;
using Rect = DorteTia.Mobile.Geo.QuadTree.Rect;

namespace DorteTia.Mobile.Droid
{
    /// <summary>
    /// A map pin as drawn: the model's pin, or for a cluster the place of its members.
    /// </summary>
    public class DroidAnnotation
    {
        public DroidAnnotation(PinPoint pinPoint, double latitude, double longitude)
        {
            PinPoint = pinPoint;
            Latitude = latitude;
            Longitude = longitude;
        }

        public PinPoint PinPoint { get; }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// Several pins close together, drawn as one.
    /// </summary>
    public class DroidAnnotationCluster : DroidAnnotation
    {
        public DroidAnnotationCluster(List<DroidAnnotation> annotations, double latitude, double longitude) : base(null, latitude, longitude)
        {
            Annotations = annotations;
        }

        public List<DroidAnnotation> Annotations { get; }
    }

    /// <summary>
    /// Something that works beside a map renderer, such as its info-window adapter.
    /// </summary>
    public interface ICustomMapRendererCompanion
    {
        void Attach(CustomMapRenderer customMapRenderer);

        void Detach(CustomMapRenderer customMapRenderer);
    }

    /// <summary>
    /// Draws the framework's MapManager: its PinPoints as markers (clustered while
    /// IsClusteringEnabled) and its Shapes as lines. It redraws when they change and on
    /// ForceMapRefresh, uses the info-window adapter and click listener registered in the
    /// DependencyService, and sends "CustomPinClicked" with the pin when a marker is tapped.
    /// </summary>
    public class CustomMapRenderer : MapRenderer
    {
        /// <summary>
        /// Grid cells across the visible height when clustering.
        /// </summary>
        private const double ClusterCellsAcross = 10;

        private readonly Dictionary<string, DroidAnnotation> _annotations = new Dictionary<string, DroidAnnotation>();
        private readonly List<ICustomMapRendererCompanion> _companions = new List<ICustomMapRendererCompanion>();

        static CustomMapRenderer()
        {
            ClusteringManager.GetWorldRect = () => new Rect(-90, -180, 180, 360);
        }

        public CustomMapRenderer(Android.Content.Context context) : base(context)
        {
        }

        private MapManager Manager => Element as MapManager;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            if (e.OldElement != null)
                Release();
            base.OnElementChanged(e);
            if (e.NewElement != null)
                ApplicationManager.Subscribe<ForceMapRefresh>(OnForceMapRefresh);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Release();
            base.Dispose(disposing);
        }

        private void Release()
        {
            ApplicationManager.Unsubscribe<ForceMapRefresh>(OnForceMapRefresh);
            foreach (var companion in _companions)
                companion.Detach(this);
            _companions.Clear();
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            map.MarkerClick += OnMarkerClick;

            var infoWindowAdapter = DependencyService.Get<GoogleMap.IInfoWindowAdapter>();
            if (infoWindowAdapter != null)
                map.SetInfoWindowAdapter(infoWindowAdapter);
            var infoWindowClickListener = DependencyService.Get<GoogleMap.IOnInfoWindowClickListener>();
            if (infoWindowClickListener != null)
                map.SetOnInfoWindowClickListener(infoWindowClickListener);
            foreach (var companion in new object[] { infoWindowAdapter, infoWindowClickListener }.OfType<ICustomMapRendererCompanion>().Distinct())
            {
                companion.Attach(this);
                _companions.Add(companion);
            }
            Redraw();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(MapManager.VisibleRegion))
                Manager?.OnMapVisibleRegionChanged(Element.VisibleRegion);
            if (e.PropertyName == nameof(MapManager.PinPoints) || e.PropertyName == nameof(MapManager.Shapes) || e.PropertyName == nameof(MapManager.VisibleRegion))
                Redraw();
        }

        private void OnForceMapRefresh(object sender, ForceMapRefresh args)
        {
            Redraw();
        }

        /// <summary>
        /// The marker options of the framework: place, title and snippet of the pin.
        /// </summary>
        public virtual MarkerOptions CreateMarkerOptions(DroidAnnotation annotation)
        {
            var options = new MarkerOptions().SetPosition(new LatLng(annotation.Latitude, annotation.Longitude));
            if (annotation.PinPoint?.Pin != null)
                options.SetTitle(annotation.PinPoint.Pin.Label).SetSnippet(annotation.PinPoint.Pin.Address);
            return options;
        }

        public virtual PolylineOptions CreatePolylineOptions(Shape shape)
        {
            var options = new PolylineOptions();
            foreach (var point in shape.Points)
                options.Add(new LatLng(point.X, point.Y));
            return options;
        }

        public DroidAnnotation GetAnnotation(Marker marker)
        {
            return _annotations.TryGetValue(marker.Id, out var annotation) ? annotation : null;
        }

        private void Redraw()
        {
            var map = Manager;
            if (map == null || NativeMap == null)
                return;

            NativeMap.Clear();
            _annotations.Clear();
            foreach (var shape in map.Shapes.ToList())
                NativeMap.AddPolyline(CreatePolylineOptions(shape));

            var annotations = map.PinPoints.Where(p => p.Pin != null)
                .Select(p => new DroidAnnotation(p, p.Pin.Position.Latitude, p.Pin.Position.Longitude)).ToList();
            if (map.IsClusteringEnabled)
            {
                var clustering = new Clustering(this);
                clustering.SetAnnotations(annotations.Select(a => new PinPoint<DroidAnnotation, Point>(a, new Point(a.Latitude, a.Longitude))));
                var region = map.Region;
                var rect = region == null
                    ? new MapRect(-90, -180, 90, 180)
                    : new MapRect(region.Center.Latitude - region.LatitudeDegrees / 2, region.Center.Longitude - region.LongitudeDegrees / 2,
                                  region.Center.Latitude + region.LatitudeDegrees / 2, region.Center.Longitude + region.LongitudeDegrees / 2);
                var shown = clustering.ClusteredAnnotationsWithinMapRect(rect, region?.LatitudeDegrees ?? 180);
                clustering.DisplayAnnotations(shown.Select(ToAnnotation), NativeMap);
            }
            else
            {
                foreach (var annotation in annotations)
                    AddMarker(annotation);
            }
        }

        private static DroidAnnotation ToAnnotation(PinPoint<DroidAnnotation, Point> pin)
        {
            if (pin is AnnotationCluster<DroidAnnotation, Point> cluster)
                return new DroidAnnotationCluster(cluster.Annotations.Select(a => a.Annotation).ToList(), cluster.Coordinate.X, cluster.Coordinate.Y);
            return pin.Annotation;
        }

        private void AddMarker(DroidAnnotation annotation)
        {
            var marker = NativeMap.AddMarker(CreateMarkerOptions(annotation));
            _annotations[marker.Id] = annotation;
        }

        /// <summary>
        /// A cluster opens its info window; a pin is sent to the app as "CustomPinClicked".
        /// </summary>
        private void OnMarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            var annotation = GetAnnotation(e.Marker);
            e.Handled = false;
            if (annotation != null && !(annotation is DroidAnnotationCluster))
                ApplicationManager.DispatchCommand(this, new EventCommandArgs("CustomPinClicked", new object[] { annotation.PinPoint }));
        }

        private class Clustering : ClusteringManager<DroidAnnotation, GoogleMap, Point>
        {
            private readonly CustomMapRenderer _renderer;

            public Clustering(CustomMapRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void DisplayAnnotations(IEnumerable<DroidAnnotation> annotations, GoogleMap mapView)
            {
                foreach (var annotation in annotations)
                    _renderer.AddMarker(annotation);
            }

            public override Point CreateCoordinate(double latitude, double longitude)
            {
                return new Point(latitude, longitude);
            }

            /// <summary>
            /// zoomScale is the visible height in degrees.
            /// </summary>
            public override double FBScaleFactorForZoomScale(double zoomScale)
            {
                return ClusterCellsAcross / zoomScale;
            }
        }
    }
}
