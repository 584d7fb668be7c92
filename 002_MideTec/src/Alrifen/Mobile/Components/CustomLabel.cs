using Xamarin.Forms;

namespace Alrifen.Mobile.Components
{
    /// <summary>
    /// A label drawn on a rounded background.
    /// </summary>
    public class CustomLabel : Label
    {
        public double CurvedCornerRadius { get; set; }

        public Color CurvedBackgroundColor { get; set; }
    }
}
