// Stand-in for Xamarin.Essentials' Launcher: hands the URL to the device stand-in's browser.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            StandIn.Device.OpenUri(uri);
            return Task.FromResult(true);
        }
    }
}
