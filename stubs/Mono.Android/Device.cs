// Stand-in for the Android device (Mono.Android): what the device itself shows and is set to.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public static class Device
    {
        /// <summary>Where the app's private files are kept; MIDETEC_DEVICE_DIR sets it.</summary>
        public static string FilesDir { get; set; } = Environment.GetEnvironmentVariable("MIDETEC_DEVICE_DIR")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "midetec-device");

        /// <summary>With airplane mode on, the device reports no network.</summary>
        public static bool AirplaneMode { get; set; }

        /// <summary>The URLs the device's browser was asked to open, oldest first.</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static void OpenUri(Uri uri)
        {
            lock (OpenedUris) OpenedUris.Add(uri);
            Console.WriteLine("[device] browser opens " + uri);
        }
    }
}
