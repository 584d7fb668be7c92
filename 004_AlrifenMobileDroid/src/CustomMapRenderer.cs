/*
 * Extends a shared map renderer so that marker options built by the base class can pass through an
 * optional app-wide strategy, and so that shapes draw as polylines with a fixed color and width of
 * 8. Initialize sets that strategy; calling it without an argument clears it.
 */
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Runtime;
using DorteTia.Mobile.Droid;
using DorteTia.Mobile.Model;
using Alrifen.Mobile;
using static Android.Resource.Drawable;

namespace Alrifen.Mobile.Droid
{
	public class CustomMapRenderer : DorteTia.Mobile.Droid.CustomMapRenderer
    {
		#region Delegates

		public delegate MarkerOptions CreateMarkerOptionsStrategyDelegate(DorteTia.Mobile.Droid.CustomMapRenderer customMapRenderer, MarkerOptions markerOptions, DroidAnnotation annotation);

		#endregion

		#region Properties

		/// <summary>
		/// Static, so one strategy applies to every renderer instance; null means markers keep the
		/// base options.
		/// </summary>
		public static CreateMarkerOptionsStrategyDelegate CreateMarkerOptionsStrategy;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// The JNI handle and ownership arguments are ignored; only the context reaches the base
		/// constructor.
		/// </summary>
		public CustomMapRenderer(System.IntPtr javaReference, JniHandleOwnership transfer, Context context) : this(context)
		{
		}

		public CustomMapRenderer(Context context) : base(context)
		{
		}

		#endregion

		#region Methods

		public override MarkerOptions CreateMarkerOptions(DroidAnnotation annotation)
		{
			MarkerOptions markerOptions = base.CreateMarkerOptions(annotation);

			if (CreateMarkerOptionsStrategy != null)
            {
				// The strategy's return value replaces the base options, so it may adjust them or
				// return new ones.
				return CreateMarkerOptionsStrategy(this, markerOptions, annotation);
            }

			return markerOptions;
		}

		public static void Initialize(CreateMarkerOptionsStrategyDelegate createMarkerOptionsStrategy = null)
		{
			CreateMarkerOptionsStrategy = createMarkerOptionsStrategy;
		}

		/// <summary>
		/// Creates the <see cref="PolylineOptions"/> for a given shape.
		/// </summary>
		public override PolylineOptions CreatePolylineOptions(Shape shape)
		{
			PolylineOptions polylineOptions = new PolylineOptions();

			polylineOptions.InvokeColor(2130737015);
			polylineOptions.InvokeWidth(8f);

			foreach (Point point in shape.Points)
			{
				// X becomes latitude and Y longitude; a shape without points yields an empty
				// polyline.
				polylineOptions.Add(new LatLng(point.X, point.Y));
			}

			return polylineOptions;
		}

		#endregion
	}
}
