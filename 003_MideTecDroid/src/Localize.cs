/*
 * Turns Java's default locale, such as "es_ES", into the .NET culture name "es-ES". A name that
 * .NET does not know falls back to English instead of throwing.
 */
using System.Globalization;

namespace MideTec.Droid
{
    /// <summary>
    /// The culture of the device's language setting.
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var language = Java.Util.Locale.Default.ToString().Replace("_", "-");
            try
            {
                return new CultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                return new CultureInfo("en");
            }
        }
    }
}
