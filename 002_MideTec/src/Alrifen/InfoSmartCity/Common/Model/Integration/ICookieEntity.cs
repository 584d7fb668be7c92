/*
 * Contract for any entity that carries a readable and writable cookie string.
 */
namespace Alrifen.InfoSmartCity.Common.Model.Integration
{
    public interface ICookieEntity
    {
        string Cookie { get; set; }
    }
}
