using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrifen.Mobile.Converters
{
    /// <summary>
    /// Shows a number rounded to a whole one; null shows as empty, and text that is no number as
    /// it is. Back, empty text gives null.
    /// </summary>
    public class NumberFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            if (double.TryParse(System.Convert.ToString(value, culture), NumberStyles.Float, culture, out var number))
                return number.ToString("0", culture);
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (float.TryParse(value as string, NumberStyles.Float, culture, out var number))
                return number;
            return null;
        }
    }
}
