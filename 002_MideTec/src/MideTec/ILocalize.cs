/*
 * Contract for anything that supplies the current culture as a CultureInfo.
 */
using System.Globalization;

namespace MideTec
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
