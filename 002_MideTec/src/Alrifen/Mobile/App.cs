namespace Alrifen.Mobile
{
    /// <summary>
    /// The app base of the Alrifen products, on the framework's App.
    /// </summary>
    public class App : DorteTia.Mobile.App
    {
    }
}
