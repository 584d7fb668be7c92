// Stand-in for the fleet server: serves the app's web API and SignalR hub on the loopback URL
// given with --urls (default http://127.0.0.1:5080).
using System;
using System.Linq;

var urls = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
if (!new Uri(urls).IsLoopback)
    throw new ArgumentException("The fleet server listens on loopback only: " + urls);
FleetServer.FleetApp.Build(urls).Run();
