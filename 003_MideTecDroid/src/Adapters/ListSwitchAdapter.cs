/*
 * Renders a ListSwitch element as a native Android Switch and keeps the two in sync. Native
 * toggles are written back to the element's IsToggled, and element toggles reach the native switch
 * only when SetDeviceItem is set. The thumb and track are tinted by checked and enabled state,
 * recomputed whenever the element changes and on every native change. Handlers attached in
 * OnElementChanged are removed when the element is replaced and in Dispose.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using MideTec.Components;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace MideTec.Droid.Adapters
{
    class ListSwitchAdapter : ViewRenderer<ListSwitch, Android.Widget.Switch>
    {
        /// <summary>
        /// Created once in the constructor and reused for every element this renderer shows.
        /// </summary>
        Android.Widget.Switch switchControl;

		public ListSwitchAdapter(Context context)
			: base(context)
		{
            switchControl = new Android.Widget.Switch(context);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<ListSwitch> e)
		{
			base.OnElementChanged(e);

			// SetNativeControl runs only while no control is installed, so the CheckedChange
			// handler is attached once.
			if (Control == null)
			{
                switchControl.CheckedChange += ControlValueChanged;
				SetNativeControl(switchControl);
			}

            // When an element is replaced, the tint is first recomputed from the native control's
            // current state. The old element's handler is then removed so that element no longer
            // drives this switch.
            if (e.OldElement != null)
            {
                // Each disabled colour differs from its enabled one only in the alpha byte (33
                // instead of FF), giving the same hue faded.
                var checkedColor = Control.Enabled ? Color.ParseColor("#FFFF0000") : Color.ParseColor("#33FF0000");
                var uncheckedColor = Control.Enabled ? Color.ParseColor("#FFA9A9A9") : Color.ParseColor("#33A9A9A9");

                if (Control.Checked)
                {
                    Control.ThumbDrawable.SetColorFilter(new PorterDuffColorFilter(checkedColor, PorterDuff.Mode.SrcAtop));
                    Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(checkedColor, PorterDuff.Mode.SrcAtop));
                }
                else 
                {
                    Control.ThumbDrawable.SetColorFilter(new PorterDuffColorFilter(uncheckedColor, PorterDuff.Mode.SrcAtop));
					Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(uncheckedColor, PorterDuff.Mode.SrcAtop));
                }

                e.OldElement.Toggled -= ElementToggled;
            }
            if (e.NewElement != null)
			{
				// The tint follows the new element's IsEnabled and IsToggled, which are copied to
				// the native switch below.
				var checkedColor = e.NewElement.IsEnabled ? Color.ParseColor("#FFFF0000") : Color.ParseColor("#33FF0000");
				var uncheckedColor = e.NewElement.IsEnabled ? Color.ParseColor("#FFA9A9A9") : Color.ParseColor("#33A9A9A9");

                if (e.NewElement.IsToggled)
				{
                    Control.ThumbDrawable.SetColorFilter(new PorterDuffColorFilter(checkedColor, PorterDuff.Mode.SrcAtop));
                    Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(checkedColor, PorterDuff.Mode.SrcAtop));
				}
				else
				{
					Control.ThumbDrawable.SetColorFilter(new PorterDuffColorFilter(uncheckedColor, PorterDuff.Mode.SrcAtop));
					Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(uncheckedColor, PorterDuff.Mode.SrcAtop));
				}

				e.NewElement.Toggled += ElementToggled;
				Control.TextOn = e.NewElement.TextOn;
				Control.TextOff = e.NewElement.TextOff;
				// Setting Checked fires CheckedChange when the value differs, which runs
				// ControlValueChanged and writes the same value back to the element.
				Control.Checked = e.NewElement.IsToggled;
				Control.Enabled = e.NewElement.IsEnabled;
			}     
		}  

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Both handlers are removed so that neither the native switch nor the element
				// keeps calling into a disposed renderer.
				Control.CheckedChange -= ControlValueChanged;
				Element.Toggled -= ElementToggled;
			}

			base.Dispose(disposing);
		}

		void ElementToggled(object sender, ToggledEventArgs e)
		{
            // Only elements with SetDeviceItem set push IsToggled to the native switch. Other
            // elements change only through user taps.
            if (((ListSwitch)sender).SetDeviceItem != null)
            {
                Control.Checked = Element.IsToggled;
            }
		}

		void ControlValueChanged(object sender, EventArgs e)
		{
			((IElementController)Element).SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, Control.Checked);
			// After the native state has been written back to the element, the tint is recomputed
			// from the control's own Checked and Enabled values.
			var checkedColor = Control.Enabled ? Color.ParseColor("#FFFF0000") : Color.ParseColor("#33FF0000");
			var uncheckedColor = Control.Enabled ? Color.ParseColor("#FFA9A9A9") : Color.ParseColor("#33A9A9A9");

			if (Control.Checked)
			{
				Control.ThumbDrawable.SetColorFilter(new PorterDuffColorFilter(checkedColor, PorterDuff.Mode.SrcAtop));
				Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(checkedColor, PorterDuff.Mode.SrcAtop));
			}
			else
			{
				Control.ThumbDrawable.SetColorFilter(new PorterDuffColorFilter(uncheckedColor, PorterDuff.Mode.SrcAtop));
				Control.TrackDrawable.SetColorFilter(new PorterDuffColorFilter(uncheckedColor, PorterDuff.Mode.SrcAtop));
			}
		}
	}
}
