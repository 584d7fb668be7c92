/*
 * Exercises the shared mobile framework directly rather than through the app's pages. It covers
 * scripts and the callbacks they register, command dispatch to handlers and observers, and the map
 * manager. It also covers app helpers for threads, orientation, layouts, resources and the device,
 * the geo helpers and clustering, the HTTP client, the timer and the extended web view. Several
 * tests first call FrameworkTests.Boot, Phone.Launch or Fleet.Start. Results are read back from
 * the ApplicationManager key-value store, from lists filled by local observers, or from the values
 * the helpers return.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using DorteTia.Mobile;
using DorteTia.Mobile.Application;
using DorteTia.Mobile.Geo;
using DorteTia.Mobile.Geo.QuadTree;
using DorteTia.Mobile.Model;
using DorteTia.Mobile.Networking;
using Jint.Native;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;
using Point = DorteTia.Mobile.Model.Point;
using Position = Xamarin.Forms.Maps.Position;

namespace MideTec.Tests.Framework
{
    public class ScriptApiTests
    {
        /// <summary>
        /// A command type with no data, dispatched only to count who receives it.
        /// </summary>
        public class Ping : CommandArgs
        {
        }

        /// <summary>
        /// The counters are static, so they add up across every dispatch of Ping in the process;
        /// the command test registers this type in DependencyService as the handler for Ping.
        /// </summary>
        public class PingHandler : ICommand<Ping>
        {
            public static int Calls;
            public static Ping Last;
            public void Execute(object sender, Ping args) { Calls++; Last = args; }
        }

        /// <summary>
        /// Creates App.Map on first use and reuses it afterwards, so the tests in a class share one
        /// MapManager together with whatever handlers earlier tests attached to it.
        /// </summary>
        private static MapManager Map => Ui.Run(() => App.Map ?? (App.Map = new MapManager()));

        private static object Get(string key) => App.ApplicationManager.Get(key);

        [Fact]
        public void Scripts_store_values_and_hear_the_maps_pins_clicks_and_shapes()
        {
            FrameworkTests.Boot();
            var map = Map;
            // The script stores plain values and registers callbacks for pins, map clicks and
            // shapes; each callback writes what it received back into the store under an api. key.
            Ui.Run(() => ApplicationManager.Evaluate(@"
                Application.Set('api.value', 'stored');
                Application.Set('api.pins', 0);
                onMapPinAdded(function () { Application.Set('api.pins', Application.Get('api.pins') + 1); });
                onMapClicked(function (lat, lon) { Application.Set('api.click', lat + ',' + lon); });
                onMapShapeAdded(function (shape) { Application.Set('api.shape', shape.IsOpen); });"));

            Ui.Run(() =>
            {
                // Two pins go in with a single AddPins call, followed by one click at (1.5, 2.5)
                // and one open shape.
                map.AddPins(new List<PinPoint> { new PinPoint(), new PinPoint() });
                map.OnMapClicked(1.5, 2.5);
                map.AddShape(new Shape { Points = new[] { new Point(1, 1) }, IsOpen = true });
            });

            Assert.Equal("stored", Get("api.value"));
            // The pin counter ends at 1, so onMapPinAdded ran once for the batch of two pins;
            // script numbers come back as double, hence 1.0.
            Assert.Equal(1.0, Get("api.pins"));
            // The click callback joins latitude and longitude with a comma: 1.5 and 2.5 give
            // "1.5,2.5".
            Assert.Equal("1.5,2.5", Get("api.click"));
            Assert.Equal(true, Get("api.shape"));
            // Evaluate converts the script result to the type asked for: a JsValue (1 + 2 gives
            // 3), a string, a double (120000 / 1000 gives 120), an array of two items, or an
            // object.
            Assert.Equal(3.0, Ui.Run(() => ApplicationManager.Evaluate<JsValue>("1 + 2").AsNumber()));
            Assert.Equal("CD456EF", Ui.Run(() => ApplicationManager.Evaluate<string>("'CD' + 456 + 'EF'")));
            Assert.Equal(120.0, Ui.Run(() => ApplicationManager.Evaluate<double>("120000 / 1000")));
            Assert.Equal(2, Ui.Run(() => ApplicationManager.Evaluate<object[]>("['AB123CD', 'CD456EF']")).Length);
            Assert.NotNull(Ui.Run(() => ApplicationManager.Evaluate("({ plate: 'AB123CD' })")));
        }

        [Fact]
        public void Scripts_hear_the_menu_and_login_shown_and_run_menu_commands()
        {
            FrameworkTests.Boot();
            var shown = new List<List<UICommand>>();
            // Collects the command list of each ShowMenuCommandArgs dispatched while subscribed.
            Action<object, ShowMenuCommandArgs> observer = (s, e) => shown.Add(e.Commands);
            ApplicationManager.Subscribe(observer);
            var command = Ui.Run(() => ApplicationManager.Evaluate<UICommand>(@"
                Application.Set('api.menu', '');
                Application.Set('api.login', '');
                onMenuShowing(function () { Application.Set('api.menu', Application.Get('api.menu') + 'showing,'); });
                onMenuShowed(function () { Application.Set('api.menu', Application.Get('api.menu') + 'showed'); });
                onLoginShowing(function () { Application.Set('api.login', Application.Get('api.login') + 'showing,'); });
                onLoginShowed(function () { Application.Set('api.login', Application.Get('api.login') + 'showed'); });
                var command = new (importNamespace('DorteTia.Mobile.Model').UICommand)();
                command.Key = 'PING';
                onUICommandExecute(command, function (sender, args) { Application.Set('api.executed', args.Command.Key); });
                command"));

            Ui.Run(() =>
            {
                App.ApplicationManager.ShowMenu(new[] { command });
                App.ApplicationManager.ShowLogin();
                // Executing the command runs the script's onUICommandExecute handler, which stores
                // the Key of the command it was passed.
                command.Execute(this, new UIMenuCommandArgs { Command = command });
            });
            ApplicationManager.Unsubscribe(observer);

            // Each showing callback must run before its showed callback, and each only once, so
            // both strings read "showing,showed".
            Assert.Equal("showing,showed", Get("api.menu"));
            Assert.Equal("showing,showed", Get("api.login"));
            Assert.Equal("PING", Get("api.executed"));
            // ShowMenu told the subscribed observer once, and the list it passed holds just the
            // command the script created.
            Assert.Same(command, shown.Single().Single());
        }

        [Fact]
        public void Commands_reach_their_handler_and_subscribed_observers_until_they_unsubscribe()
        {
            FrameworkTests.Boot();
            DependencyService.Register<ICommand<Ping>, PingHandler>();
            var seen = new List<Ping>();
            Action<object, Ping> observer = (s, e) => seen.Add(e);
            ApplicationManager.Subscribe(observer);

            var first = new Ping();
            ApplicationManager.DispatchCommand(this, first);
            ApplicationManager.Unsubscribe(observer);
            ApplicationManager.DispatchCommand(this, new Ping());

            // The observer heard only the first Ping, sent before Unsubscribe, while the handler
            // ran for both dispatches, so Calls is 2.
            Assert.Equal(new[] { first }, seen);
            Assert.Equal(2, PingHandler.Calls);
            Assert.NotNull(PingHandler.Last);

            var pings = 0;
            Action ping = () => pings++;
            // A parameterless Action can also be subscribed by command type; it ran once for the
            // single dispatch between Subscribe and Unsubscribe.
            ApplicationManager.Subscribe(typeof(Ping), ping);
            ApplicationManager.DispatchCommand(this, new Ping());
            ApplicationManager.Unsubscribe(typeof(Ping), ping);
            Assert.Equal(1, pings);

            var navigated = new List<string>();
            Action<object, NavigateCommandArgs> navigation = (s, e) => navigated.Add(e.Target);
            ApplicationManager.Subscribe(navigation);
            // The script function navigateTo must dispatch a NavigateCommandArgs whose Target is
            // its first argument.
            Ui.Run(() => ApplicationManager.Evaluate("navigateTo('CONSUMPTIONINPUT', [])"));
            ApplicationManager.Unsubscribe(navigation);
            Assert.Equal(new[] { "CONSUMPTIONINPUT" }, navigated);
        }
    }

    public class MapManagerTests
    {
        private static MapManager Map => Ui.Run(() => App.Map ?? (App.Map = new MapManager()));

        /// <summary>
        /// A closed triangle: the last point repeats the first.
        /// </summary>
        private static readonly Point[] Triangle = { new Point(0, 0), new Point(10, 2), new Point(2, 10), new Point(0, 0) };

        [Fact]
        public void A_tap_inside_a_polygon_is_reported_after_the_map_click()
        {
            var map = Map;
            var events = new List<string>();
            ApplicationManager.MapClickedObservers.Register(new Action<double, double>((lat, lon) => events.Add("click")));
            map.OnPolygonClicked += (point, e) => events.Add("polygon " + point.X + "," + point.Y);

            // (4,4) lies inside the triangle, while (9,9) lies past the edge from (10,2) to
            // (2,10), where x + y = 12. In the diamond around (5,5), (2,2) gives |2-5| + |2-5| =
            // 6, which is more than 5, so it is outside.
            Assert.True(map.isPointInPolygon(new Point(4, 4), Triangle));
            Assert.False(map.isPointInPolygon(new Point(9, 9), Triangle));
            Assert.False(map.isPointInPolygon(new Point(2, 2), new[] { new Point(0, 5), new Point(5, 10), new Point(10, 5), new Point(5, 0), new Point(0, 5) }));
            Assert.True(map.PolygonClicked(new[] { new Shape { Points = Triangle } }, 4, 4));
            Assert.False(map.PolygonClicked(new[] { new Shape { Points = Triangle } }, 9, 9));
            // Each PolygonClicked call raises the map click, and OnPolygonClicked fires only for
            // the point inside a shape, so the events read click, polygon 4,4, click.
            Assert.Equal(new[] { "click", "polygon 4,4", "click" }, events);
        }

        [Fact]
        public void Clear_empties_the_map_with_one_reset_and_one_forced_refresh_and_Region_moves_it()
        {
            var map = Map;
            Ui.Run(() => map.AddPins(new List<PinPoint> { new PinPoint(), new PinPoint() }));
            var resets = new List<NotifyCollectionChangedAction>();
            // Subscribed after AddPins, so only the changes that Clear makes are recorded.
            map.PinPoints.CollectionChanged += (s, e) => resets.Add(e.Action);
            var refreshes = 0;
            Action<object, ForceMapRefresh> refreshed = (s, e) => refreshes++;
            ApplicationManager.Subscribe(refreshed);

            Ui.Run(() => map.Clear());
            ApplicationManager.Unsubscribe(refreshed);

            Assert.Empty(map.PinPoints);
            Assert.Empty(map.Shapes);
            // Clear must empty the pins with one Reset rather than one Remove per pin, and force a
            // single map refresh.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, resets);
            Assert.Equal(1, refreshes);

            var span = MapSpan.FromCenterAndRadius(new Position(41.9, 12.5), Distance.FromKilometers(5));
            Ui.Run(() => map.Region = span);
            // Setting Region keeps the very span as LastMoveToRegion.
            Assert.Same(span, Ui.Run(() => map.LastMoveToRegion));
        }
    }

    public class AppApiTests
    {
        /// <summary>
        /// A minimal device whose Display can be compared by reference after SetResolver.
        /// </summary>
        private class Device : XLabs.Platform.Device.IDevice
        {
            public XLabs.Platform.Device.IDisplay Display { get; } = new Screen();
        }

        /// <summary>
        /// This nested Screen hides Xamarin.Forms.Platform.Android.Screen inside AppApiTests, which
        /// is why the rotation test writes that class out in full.
        /// </summary>
        private class Screen : XLabs.Platform.Device.IDisplay
        {
        }

        [Fact]
        public void Pushed_messages_run_on_the_main_thread_in_order()
        {
            FrameworkTests.Boot();
            var ran = new List<(int, bool)>();
            for (var i = 1; i <= 3; i++)
                App.PushMessage(new Action<int>(n => ran.Add((n, Android.OS.Looper.MainLooper.IsCurrentThread))), new object[] { i });

            Ui.WaitUntil(() => ran.Count == 3, 10000, "the pushed messages");
            // The three messages must run in the order they were pushed, and all of them on the
            // main thread.
            Assert.Equal(new[] { (1, true), (2, true), (3, true) }, ran);
        }

        [Fact]
        public void A_rotated_device_changes_the_orientation_and_tells_the_listeners()
        {
            Phone.Launch();
            var heard = new List<StackOrientation>();
            App.OrientationEventHandler listener = (o, e) => heard.Add(o);
            App.OnOrientationChanged += listener;

            // Landscape must give Horizontal and Portrait Vertical, and App.Orientation keeps the
            // last one.
            Ui.Run(() => Xamarin.Forms.Platform.Android.Screen.Activity.OnConfigurationChanged(new Android.Content.Res.Configuration { Orientation = Android.Content.Res.Orientation.Landscape }));
            Ui.Run(() => Xamarin.Forms.Platform.Android.Screen.Activity.OnConfigurationChanged(new Android.Content.Res.Configuration { Orientation = Android.Content.Res.Orientation.Portrait }));
            App.OnOrientationChanged -= listener;

            Assert.Equal(new[] { StackOrientation.Horizontal, StackOrientation.Vertical }, heard);
            Assert.Equal(StackOrientation.Vertical, App.Orientation);
        }

        [Fact]
        public void Views_overlap_a_layout_at_a_corner_or_fill_it()
        {
            Ui.Run(() =>
            {
                var layout = new AbsoluteLayout();
                var corner = new Label();
                var fill = new Label();
                App.OverlapView(layout, corner, App.AbsoluteLayoutPosition.TopRight);
                App.OverlapView(layout, fill, App.AbsoluteLayoutPosition.Full);

                // TopRight puts the view at proportional position (1,0) with its own size, since
                // -1 is AbsoluteLayout's autosize, and only the position is proportional. Full
                // gives proportional bounds (0,0,1,1) on every axis, so the view fills the layout.
                Assert.Equal(new Rectangle(1, 0, -1, -1), AbsoluteLayout.GetLayoutBounds(corner));
                Assert.Equal(AbsoluteLayoutFlags.PositionProportional, AbsoluteLayout.GetLayoutFlags(corner));
                Assert.Equal(new Rectangle(0, 0, 1, 1), AbsoluteLayout.GetLayoutBounds(fill));
                Assert.Equal(AbsoluteLayoutFlags.All, AbsoluteLayout.GetLayoutFlags(fill));
            });
        }

        [Fact]
        public void Resources_are_read_by_path_and_the_device_is_resolved()
        {
            // The resource is named by its path inside the assembly, here the framework's own.
            Assert.Contains("distanceTo", App.GetResourceString(typeof(ApplicationManager).Assembly, "Resources.latlong.js"));

            var device = new Device();
            App.SetResolver(device);
            // A second SetResolver call with the same device must not fail, and GetDevice and
            // GetDisplay still return that device and its display.
            App.SetResolver(device);
            Assert.Same(device, App.GetDevice());
            Assert.Same(device.Display, App.GetDisplay());
        }
    }

    public class GeoApiTests
    {
        [Fact]
        public void Distance_is_given_in_miles_kilometres_or_nautical_miles()
        {
            var a = new Position(0, 0);
            var b = new Position(1, 0);

            // One degree of latitude is about 69.09 miles, 111.19 kilometres or 60 nautical miles;
            // the last argument sets how many decimal places are compared.
            Assert.Equal(69.09, Helpers.Distance(a, b), 2);
            Assert.Equal(111.19, Helpers.Distance(a, b, Helpers.Unit.Kilometers), 2);
            Assert.Equal(60.0, Helpers.Distance(a, b, Helpers.Unit.NauticalMiles), 1);
        }

        [Fact]
        public void The_centre_and_radius_cover_the_positions()
        {
            var center = Helpers.CalculateCenterAndRadius(new List<Position>(), out var radius);
            // An empty list gives a fixed default centre and a radius of 350.
            Assert.Equal((41.933777, 12.511597, 350.0), (center.Latitude, center.Longitude, radius));

            center = Helpers.CalculateCenterAndRadius(new List<Position> { new Position(45, 9) }, out radius);
            // A single position is its own centre, with a radius of 0.1 rather than zero.
            Assert.Equal((45.0, 9.0, 0.1), (Math.Round(center.Latitude, 6), Math.Round(center.Longitude, 6), radius));

            center = Helpers.CalculateCenterAndRadius(new List<Position> { new Position(0, -1), new Position(0, 1) }, out radius);
            Assert.Equal(0, center.Latitude, 6);
            Assert.Equal(0, center.Longitude, 6);
            // The points (0,-1) and (0,1) centre on (0,0), and the radius is the distance from
            // there to either point: one degree of longitude at the equator, about 69.09 miles.
            Assert.Equal(69.09, radius, 2);
        }

        [Fact]
        public void The_geocoder_names_a_position_by_the_device()
        {
            Phone.Launch();

            // Here the geocoder names a position by its coordinates to five decimals, so 45.4642
            // gives 45.46420, and it finds no position for an address.
            Assert.Equal("45.46420, 9.19000", Helpers.GetAddressesForPositionAsync(new Position(45.4642, 9.19)).Result.Single());
            Assert.Empty(Helpers.GetPositionsForAddressAsync("Milano").Result);
        }

        [Fact]
        public void A_filter_leaves_annotations_out_of_the_clusters()
        {
            var pins = new[] { new PinPoint<string, Point>("a", new Point(41.1, 12.1)), new PinPoint<string, Point>("b", new Point(41.2, 12.2)) };
            var clustering = new FrameworkTests.Clustering();
            // With no annotations set, a query of the region returns nothing.
            Assert.Empty(clustering.ClusteredAnnotationsWithinMapRect(new MapRect(40, 11, 43, 13), 1));
            Assert.Empty(clustering.AllAnnotations());
            clustering.SetAnnotations(pins);

            // The two pins, 0.1 apart on each axis, come back from the query as a single
            // AnnotationCluster.
            Assert.IsType<AnnotationCluster<string, Point>>(clustering.ClusteredAnnotationsWithinMapRect(new MapRect(40, 11, 43, 13), 1).Single());
            // The filter keeps only the pins marked true, so the one item left carries annotation
            // "a".
            var filtered = clustering.ClusteredAnnotationsWithinMapRect(new MapRect(40, 11, 43, 13), 1, new Dictionary<PinPoint<string, Point>, bool> { [pins[0]] = true, [pins[1]] = false });
            Assert.Equal("a", filtered.Single().Annotation);
        }
    }

    public class NetworkingAndTimerTests
    {
        [Fact]
        public void PostHttpAsync_decodes_the_reply_and_gives_default_on_a_failing_status()
        {
            Fleet.Start();
            var client = new HttpRestClient();
            // The password is sent as its hash from the framework's SHA1 class.
            var login = new LoginRequestModel { Username = "mario.rossi", Password = new DorteTia.Mobile.Crypto.SHA1().CalculateHash("fleet2024") };

            Assert.True(client.PostHttpAsync<LoginRequestModel, UserProfile>(Fleet.Url, "api/v1/RemoteAngel/Login", login).Result.IsAuthenticated);
            // The unknown token gets a failing status from the server, and the call then gives the
            // default value, null, instead of throwing.
            Assert.Null(client.PostHttpAsync<FleetListRequestModel, FleetList>(Fleet.Url, "api/v1/RemoteAngel/Fleet", new FleetListRequestModel { Token = "unknown" }).Result);
        }

        [Fact]
        public void The_timer_waits_its_due_time_repeats_and_stops_when_cancelled()
        {
            var started = DateTime.UtcNow;
            var calls = new List<DateTime>();
            // Due time 200 and period 50: the first tick comes after 200, then one every 50.
            var timer = new DorteTia.Mobile.Threading.Timer(state => { lock (calls) calls.Add(DateTime.UtcNow); }, null, 200, 50);
            Thread.Sleep(100);
            // At 100, before the due time, nothing has run yet.
            Assert.Empty(calls);
            Ui.Poll(() => { lock (calls) return calls.Count >= 3; }, what: "three ticks");
            timer.Dispose();
            // The wait after Dispose lets any tick already running finish; the count taken then
            // must not grow over the following 200.
            Thread.Sleep(150);
            int count;
            lock (calls) count = calls.Count;
            Thread.Sleep(200);

            // The first tick may come at most 10 early, to allow for clock and scheduling jitter.
            Assert.True(calls[0] - started >= TimeSpan.FromMilliseconds(190));
            lock (calls) Assert.Equal(count, calls.Count);
        }
    }

    public class ExtendedWebViewTests
    {
        [Fact]
        public void Callbacks_decode_json_and_pages_load_from_the_base_url_or_a_resource()
        {
            Phone.Launch();
            Ui.Run(() =>
            {
                var webView = new ExtendedWebView();
                Dictionary<string, int> received = null;
                // The callback's JSON text is decoded into the registered type: a=1 and b=2 sum to
                // 3.
                webView.RegisterCallback<Dictionary<string, int>>("sum", d => received = d);
                webView.MessageReceived("sum", "{\"a\":1,\"b\":2}");
                Assert.Equal(3, received.Values.Sum());

                webView.LoadHTMLFromFile("Page.html", "Content");
                // The page's address is BaseUrl followed by the folder and the file name.
                Assert.Equal(ApplicationManager.BaseUrl + "Content/Page.html", webView.Uri.AbsoluteUri);

                webView.SetHtmlByResourcePath("Resources.boot.js", typeof(ApplicationManager).Assembly);
                var source = (HtmlWebViewSource)webView.Source;
                Assert.Contains("boot_finished", source.Html);
                // The resource is read as html text and given BaseUrl as its base, so relative
                // links resolve there.
                Assert.Equal(ApplicationManager.BaseUrl, source.BaseUrl);
            });

            var shown = Phone.Find<ExtendedWebView>(Phone.Page);
            Ui.Run(() => shown.SetHtmlByResourcePath("Resources.boot.js", typeof(ApplicationManager).Assembly));
            // The web view on screen is found through its renderer on Screen, and the resource's
            // html must reach that renderer's native Control.
            Ui.WaitUntil(() => ((DorteTia.Mobile.Droid.ExtendedWebViewRenderer)Xamarin.Forms.Platform.Android.Screen.RendererOf(shown)).Control.Html.Contains("boot_finished"), what: "the resource's html shown");
        }

        [Fact]
        public void OnNavigated_keeps_the_cookies_once_the_listeners_ran()
        {
            Phone.Launch();
            Ui.Run(() =>
            {
                var webView = new ExtendedWebView();
                var cookies = new CookieCollection { new Cookie("session", "1", "/", "example.com") };
                webView.OnNavigated(new CookieNavigatedEventArgs { Url = "http://example.com/", Cookies = cookies });
                // With no Navigated listener, OnNavigated does not keep the cookies.
                Assert.Null(webView.Cookies);

                CookieCollection seen = null;
                webView.Navigated += (s, e) => seen = ((ExtendedWebView)s).Cookies;
                webView.OnNavigated(new CookieNavigatedEventArgs { Url = "http://example.com/", Cookies = cookies });
                Assert.Null(seen);
                // With a listener, the cookies are kept only after the listeners ran: the handler
                // still saw null, and afterwards Cookies is the same collection that was passed
                // in.
                Assert.Same(cookies, webView.Cookies);
            });
        }
    }
}
