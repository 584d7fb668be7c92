/*
 * A tappable bordered box that shows a check mark while Checked is true. The tap command only
 * flips Checked, and the bindable property's change callback does the rest: it updates the mark
 * and raises CheckedChanged, so a change made through a binding acts just like a tap.
 */
using Xamarin.Forms;

namespace Alrifen.Mobile.Controls
{
    /// <summary>
    /// A check box: a tap toggles Checked, and each change raises CheckedChanged.
    /// </summary>
    public class CustomCheckbox : ContentView
    {
        /// <summary>
        /// Xamarin.Forms runs the change callback only when the value actually changes, so setting
        /// Checked to its current value raises no CheckedChanged. The default false draws no mark
        /// until the first change.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CustomCheckbox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomCheckbox)bindable).OnCheckedChanged((bool)newValue));

        private readonly Label _mark = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public event System.EventHandler<bool> CheckedChanged;

        public CustomCheckbox()
        {
            Content = new Frame { Padding = 0, BorderColor = Color.Gray, Content = _mark };
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });
        }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        private void OnCheckedChanged(bool value)
        {
            _mark.Text = value ? "✓" : string.Empty;
            CheckedChanged?.Invoke(this, value);
        }
    }
}
