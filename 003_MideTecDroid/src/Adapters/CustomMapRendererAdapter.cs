/*
 * Picks the map marker icon for an annotation. A cluster gets a newly drawn bitmap that shows its
 * member count. A single pin gets a drawable chosen by its pin-point type and, for vehicle and
 * route-end pins, by their state. CreateMarkerOptions changes the MarkerOptions it is given and
 * returns that same object. GetClusterBitmap handles the cluster case, loading its base image from
 * the application resources.
 */
using Android.App;
using Android.Gms.Maps.Model;
using Android.Graphics;
using DorteTia.Mobile.Droid;
using Alrifen.Mobile.Model;

namespace MideTec.Droid.Adapters
{
    public class CustomMapRendererAdapter
    {
        public static MarkerOptions CreateMarkerOptions(CustomMapRenderer renderer, MarkerOptions markerOptions, DroidAnnotation annotation)
        {
            // Zero means no drawable was chosen. Clusters keep it at zero because their icon is
            // set directly. Pins of any other type, or with a state that has no case, leave the
            // marker's existing icon untouched.
            int icon = 0;
            if (annotation is DroidAnnotationCluster)
            {
                // The label is the member count, so a cluster of 12 annotations draws the text
                // "12" on the cluster image.
                markerOptions.SetIcon(GetClusterBitmap(((DroidAnnotationCluster)annotation).Annotations.Count.ToString()));
            }
            else
            {
                if (annotation.PinPoint is VehiclePinPoint || annotation.PinPoint is EndRoutePinPoint)
                {
                    // Vehicle and route-end pins share one state enum, so a single switch maps
                    // both kinds.
                    VehiclePinPointState state = default(VehiclePinPointState);
                    if (annotation.PinPoint is VehiclePinPoint)
                    {
                        state = (annotation.PinPoint as VehiclePinPoint).State;
                    }
                    else if (annotation.PinPoint is EndRoutePinPoint)
                    {
                        state = (annotation.PinPoint as EndRoutePinPoint).State;
                    }

                    switch (state)
                    {
                        case VehiclePinPointState.Running:
                            icon = Resource.Drawable.truck_moving;
                            break;
                        case VehiclePinPointState.Stopped:
                            icon = Resource.Drawable.truck_stopped;
                            break;
                        case VehiclePinPointState.Loading:
                            icon = Resource.Drawable.truck_loading;
                            break;
                        case VehiclePinPointState.Unloading:
                            icon = Resource.Drawable.truck_unloading;
                            break;
                    }
                }
                else if (annotation.PinPoint is StopoverPinPoint)
                {
                    icon = Resource.Drawable.icon_end;
                }
                else if (annotation.PinPoint is StartRoutePinPoint)
                {
                    icon = Resource.Drawable.icon_start;
                }
            }

            if (icon != 0)
            {
                markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(icon));
            }

            return markerOptions;
        }

        static BitmapDescriptor GetClusterBitmap(string text)
        {
            using (var paint = new Paint(PaintFlags.AntiAlias))
            {
                using (var rect = new Rect())
                {
                    using (var original = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.cluster))
                    {
                        // Drawing needs a mutable target, so the decoded resource is copied into a
                        // mutable ARGB_8888 bitmap. The original is disposed when its using block
                        // ends, and the copy is what the descriptor receives.
                        var bitmap = original.Copy(Bitmap.Config.Argb8888, mutable: true);
                        var canvas = new Canvas(bitmap);

                        paint.Color = Color.Black;
                        paint.TextSize = 48f;

                        paint.GetTextBounds(text, 0, text.Length, rect);

                        // The text is centred from its measured bounds. For a 100×100 image and
                        // text 40 wide and 30 tall, x = 50 − 20 = 30 and y = 50 + 15 = 65. Because
                        // y is the text baseline, half the height is added rather than subtracted.
                        var x = bitmap.Width / 2f - rect.Width() / 2f;
                        var y = bitmap.Height / 2f + rect.Height() / 2f;

                        canvas.DrawText(text, x, y, paint);

                        return BitmapDescriptorFactory.FromBitmap(bitmap);
                    }
                }
            }
        }
    }

}
