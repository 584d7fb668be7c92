/*
 * Contract with a single method that returns a connection string.
 */
namespace DorteTia.Mobile
{
    public interface IGetConnectionString
    {
        string GetConnectionString();
    }
}
