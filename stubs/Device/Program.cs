// Stand-in for the Android device's launcher: does Android's part of starting the app. It starts
// the activity marked MainLauncher and runs the main looper until Ctrl+C.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;

var launcher = typeof(MideTec.Droid.StartActivity).Assembly.GetTypes()
    .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    Looper.MainLooper.Quit();
};

Console.WriteLine("[device] launching " + launcher.FullName);
Application.Context.StartActivity(launcher);
Looper.MainLooper.Loop();
