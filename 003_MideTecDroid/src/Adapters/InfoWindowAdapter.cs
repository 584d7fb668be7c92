/*
 * Builds Google Maps info-window views for markers drawn by a CustomMapRenderer, after Initialize
 * registers the class with the Xamarin.Forms dependency service as both info-window adapter and
 * click listener. The renderer is attached and detached through the companion interface, and
 * GetInfoWindow asks it for the annotation behind a marker. Clusters show counts of moving and
 * stopped vehicles. Single pins show a title and either a snippet or an address fetched in the
 * background, after which the window is reopened so it is rebuilt with that address.
 */
using System;
using System.Linq;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using DorteTia.Mobile;
using DorteTia.Mobile.Droid;
using DorteTia.Mobile.Geo;
using Alrifen.Mobile.Model;

namespace MideTec.Droid.Adapters
{
    public class InfoWindowAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter, ICustomMapRendererCompanion, GoogleMap.IOnInfoWindowClickListener
    {
        CustomMapRenderer _customMapRenderer;

        public static void Initialize()
        {
            Xamarin.Forms.DependencyService.Register<GoogleMap.IInfoWindowAdapter, InfoWindowAdapter>();
            Xamarin.Forms.DependencyService.Register<GoogleMap.IOnInfoWindowClickListener, InfoWindowAdapter>();
        }

        public void Attach(CustomMapRenderer customMapRenderer)
        {
            _customMapRenderer = customMapRenderer;
        }

        /// <summary>
        /// The reference is cleared only when it belongs to the renderer passed in, so a late
        /// detach from an old renderer cannot drop a newer one attached meantime.
        /// </summary>
        public void Detach(CustomMapRenderer customMapRenderer)
        {
            if (_customMapRenderer == customMapRenderer)
            {
                _customMapRenderer = null;
            }
        }

        /// <summary>
        /// Returns null so that GetInfoWindow alone decides what the window shows.
        /// </summary>
        public Android.Views.View GetInfoContents(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// When this returns null (no renderer attached or no inflater available), GetInfoContents
        /// also returns null, so the map falls back to its default window.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            if (_customMapRenderer == null)
            {
                return null;
            }

            Android.Views.View view = null;

            var inflater = Application.Context.GetSystemService(Android.Content.Context.LayoutInflaterService) as Android.Views.LayoutInflater;

            if (inflater != null)
            {
                var annotation = _customMapRenderer.GetAnnotation(marker);

                if (annotation is DroidAnnotationCluster)
                {
                    // Every cluster member must carry a VehiclePinPoint, or the cast throws. Any
                    // state other than Running counts as stopped.
                    var movingCount = ((DroidAnnotationCluster)annotation).Annotations.Count(a => ((VehiclePinPoint)a.PinPoint).State == VehiclePinPointState.Running);
                    var stoppedCount = ((DroidAnnotationCluster)annotation).Annotations.Count(a => ((VehiclePinPoint)a.PinPoint).State != VehiclePinPointState.Running);

                    view = inflater.Inflate(Resource.Layout.info_window_cluster, null);

					var txtClusterTitle = view.FindViewById<Android.Widget.TextView>(Resource.Id.txtClusterTitle);
					var txtFechaHora = view.FindViewById<Android.Widget.TextView>(Resource.Id.txtFechaHora);

					if (txtClusterTitle != null) {
						txtClusterTitle.Text = global::Resources.MideTecResources.ClusteriOSTitle;
					}
					if (txtFechaHora != null) {
						txtFechaHora.Text = string.Format("{0} {1}\n{2} {3}",
                                                          global::Resources.MideTecResources.ClusteriOSMovingLbl, movingCount,
                                                          global::Resources.MideTecResources.ClusteriOSStoppedLbl, stoppedCount);
                    }
                }
                else
                {
                    // Non-cluster annotations are cast to CustomPinPoint. A pin with an Id gets
                    // the touch layout; one without gets the plain layout.
                    var customPin = annotation.PinPoint as CustomPinPoint;
                    var hasID = customPin.Id != null;

                    view = inflater.Inflate(hasID ? Resource.Layout.info_window_touch : Resource.Layout.info_window, null);

					var txtClusterTitle = view.FindViewById<Android.Widget.TextView>(Resource.Id.txtClusterTitle);
					var txtFechaHora = view.FindViewById<Android.Widget.TextView>(Resource.Id.txtFechaHora);

					if (txtClusterTitle != null) {
                        txtClusterTitle.Text = customPin.GetTitle(); 
					}
					if (txtFechaHora != null) 
					{
						// An empty address or the placeholder "..." starts a reverse-geocode
						// lookup, and the view reads "Loading..." until it completes.
						if (string.IsNullOrEmpty(customPin.Address)  || customPin.Address.Equals("..."))
						{
							txtFechaHora.Text = "Loading...";
							// The continuation runs off the main thread, and task.Result rethrows
							// if the lookup failed. Only the first address is stored on the pin,
							// and the marker is touched only from the main thread.
							Helpers.GetAddressesForPositionAsync(customPin.Pin.Position).ContinueWith(task =>
							{
						        if (task.Result.Any())
						        {
							        customPin.Address = task.Result.First();
							        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
								    {
                                        // Hiding and reshowing a still-open window makes the map
                                        // call GetInfoWindow again. With the address now stored,
                                        // that call takes the snippet branch below.
                                        if (marker.IsInfoWindowShown)
                                        {
                                            marker.HideInfoWindow();
                                            marker.ShowInfoWindow();
                                        }
							        });
						        }
							});
						}
						else
						{
							// The same snippet text is assigned to both the marker and the view.
							txtFechaHora.Text = marker.Snippet = customPin.GetSnippet();
						}
					}
                }
            }

            return view;
        }

        /// <summary>
        /// Clicks are received but have no effect.
        /// </summary>
        public void OnInfoWindowClick(Marker marker)
        {
        }

	}
}
