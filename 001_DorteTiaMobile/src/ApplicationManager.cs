/*
 * Hosts a Jint JavaScript engine that drives the app, and the map view that scripts work with.
 * Initialize runs once: it builds the shared engine, gives scripts the Application object and
 * navigateTo, registers command handlers, exposes onXxx hooks that put script callbacks into
 * static observer lists, and then runs the boot scripts. Commands go through DispatchCommand,
 * which calls the handler found in DependencyService and then the observers stored under the
 * argument type in CommandObservers. MapManager is the map view, and its pin, shape and click
 * methods notify the same static observer lists, so script callbacks run when the map changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using DorteTia.Mobile.Model;
using DorteTia.Mobile.Views;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using Xamarin.Forms;
using System.Diagnostics;
using Xamarin.Forms.Maps;
using DorteTia.Mobile.Geo;
using Point = DorteTia.Mobile.Model.Point;

namespace DorteTia.Mobile
{
    public class ApplicationManager : ICommand<ShowMenuCommandArgs>, ICommand<LoginCommandArgs>
    {
        /// <summary>
        /// Holds the App.Map reference taken when this manager is constructed, so a later change to
        /// App.Map is not seen here.
        /// </summary>
        public MapManager Map = App.Map;

        #region Javascript

        /// <summary>
        /// Passed to the engine's DebugMode option when Initialize builds the engine.
        /// </summary>
        private const bool JINT_DEBUGMODE = false;

        /// <summary>
        /// Shared by every instance and created only inside Initialize; before that GetEngine
        /// returns null and Evaluate throws.
        /// </summary>
        private static Jint.Engine _engine;
        private static bool _isInitialized;

        /// <summary>
        /// Registers this type as the handler DispatchCommand looks up for menu and login commands;
        /// virtual, so a derived manager can register other handler types.
        /// </summary>
        protected virtual void RegisterCommands()
        {
            DependencyService.Register<ICommand<ShowMenuCommandArgs>, ApplicationManager>();
            DependencyService.Register<ICommand<LoginCommandArgs>, ApplicationManager>();
        }


        #endregion

        #region ICommand Implementation(s)

        public virtual void Execute(object sender, ShowMenuCommandArgs args)
        {
        }

        public virtual void Execute(object sender, LoginCommandArgs args)
        {
        }

        #endregion

        #region JavaScript Api

        /// <summary>
        /// Each onXxx function takes a script callback and registers it with the matching static
        /// observer list, so the Notify calls in the menu, login and map methods run script code.
        /// This must run after _engine exists.
        /// </summary>
        protected void InitializeJavascriptObservers()
        {
            _engine.SetValue("onMapPinAdded", new Action<Action>(action => MapPinAddedObservers.Register(action)));
            // Click and shape callbacks are wrapped so that the coordinates or the shape reach the
            // script function through DynamicInvoke.
            _engine.SetValue("onMapClicked", new Action<Action<double, double>>(action => MapClickedObservers.Register(new Action<double, double>((x, y) => action.DynamicInvoke(x, y)))));
            _engine.SetValue("onMapShapeAdded", new Action<Action<Shape>>(action => MapShapeAddedObservers.Register(new Action<Shape>((shape) => action.DynamicInvoke(shape)))));
            _engine.SetValue("onMenuShowing", new Action<Action>(action => MenuShowingObservers.Register(action)));
            _engine.SetValue("onMenuShowed", new Action<Action>(action => MenuShowedObservers.Register(action)));
            _engine.SetValue("onLoginShowing", new Action<Action>(action => LoginShowingObservers.Register(action)));
            _engine.SetValue("onLoginShowed", new Action<Action>(action => LoginShowedObservers.Register(action)));

            // Hooks a script function to a UICommand: when the command executes, the function is
            // invoked with the application manager as the first argument and an array holding the
            // wrapped sender and args.
            _engine.SetValue("onUICommandExecute", new Action<UICommand, Delegate>((cmd, action) =>
                                                cmd.OnExecute = new Action<object, UIMenuCommandArgs>((s, e) => action.DynamicInvoke(JsValue.FromObject(_engine, App.ApplicationManager), new JsValue[] { JsValue.FromObject(_engine, s), JsValue.FromObject(_engine, e) })))
            );
        }
        /// <summary>
        /// Delegate type that lets navigateTo be exposed to scripts with a target name and an
        /// argument array.
        /// </summary>
        private delegate void NavigateToDelegate(string target, object[] args);

        /// <summary>
        /// Sends script navigation through DispatchCommand with the application manager as sender,
        /// so the NavigateCommandArgs handler runs and then its observers; parameters stays null
        /// when the script passes none.
        /// </summary>
        static void NavigateTo(string target, object[] parameters = null)
        {
            DispatchCommand<NavigateCommandArgs>(App.ApplicationManager, new NavigateCommandArgs(target, parameters));
        }

        public static void Initialize()
        {
            // The lock and the flag make the setup run once, and the flag is set before the boot
            // scripts run, so if a script throws, later calls return early without retrying.
            lock (typeof(ApplicationManager))
            {
                if (_isInitialized)
                    return;

                _isInitialized = true;

                if (_engine == null)
                {
                    // AllowClr lets scripts reach types from the app, Xamarin.Forms and Maps
                    // assemblies.
                    _engine = new Jint.Engine(cfg => cfg.AllowClr(
                        typeof(ApplicationManager).GetTypeInfo().Assembly,
                        typeof(VisualElement).GetTypeInfo().Assembly,
                        typeof(Map).GetTypeInfo().Assembly
                    ).DebugMode(JINT_DEBUGMODE));
                    _engine.SetValue("Application", App.ApplicationManager);
                    _engine.SetValue("navigateTo", new NavigateToDelegate(NavigateTo));
                }

                // Handlers and script hooks are set up before the boot scripts execute, so scripts
                // can register callbacks and dispatch commands as soon as they run.
                App.ApplicationManager.RegisterCommands();
                App.ApplicationManager.InitializeJavascriptObservers();
                _engine.Execute(App.GetResource("DorteTia.Mobile.Resources.boot.js"));
                _engine.Execute(App.GetResource("DorteTia.Mobile.Resources.latlong.js"));
                // Both flags can only come from the boot script calling Application.Set. In a
                // debug build a missing key makes the bool cast throw, and in a release build
                // Debug.Assert calls are dropped, so neither Get nor the cast runs.
                Debug.Assert((bool)App.ApplicationManager.Get("boot_started"));
                Debug.Assert((bool)App.ApplicationManager.Get("boot_finished"));

                var origin = new LatLon(52.205, 0.119);
                var destination = new LatLon(48.857, 2.351);
                var distance = origin.DistanceTo(destination, 6371e3);
                var originPoint = new Point(52.205, 0.119);
                var destinationPoint = new Point(48.857, 2.351);
                var pointDistance = ((LatLon)originPoint).DistanceTo((LatLon)destinationPoint, 6371e3);
            }
        }

        public Guid Id { get; set; }

        /// <summary>
        /// Does nothing when no web view exists.
        /// </summary>
        public void Navigate(string url)
        {
            if (App.WebView != null)
                App.WebView.Source = url;
        }

        /// <summary>
        /// Observer lists are created on first use for each key: the first subscriber creates the
        /// list and later ones add to it. The key is the Type value, which DispatchCommand&lt;T&gt;
        /// looks up as typeof(T).
        /// </summary>
        public static void Subscribe<TType, TCommandArgs>(TType type, Delegate subscriber)
            where TType : Type
            where TCommandArgs : CommandArgs
        {
            Observers observers = null;
            if (!CommandObservers.ContainsKey(type))
                CommandObservers.Add(type, observers = new Observers());
            else
                observers = CommandObservers[type];

            observers.Register(subscriber);
        }

        /// <summary>
        /// The key here is typeof(TCommandArgs), so every DispatchCommand with that argument type
        /// notifies this subscriber.
        /// </summary>
        public static void Subscribe<TCommandArgs>(Action<object, TCommandArgs> subscriber)
            where TCommandArgs : CommandArgs
        {
            Observers observers = null;
            if (!CommandObservers.ContainsKey(typeof(TCommandArgs)))
                CommandObservers.Add(typeof(TCommandArgs), observers = new Observers());
            else
                observers = CommandObservers[typeof(TCommandArgs)];

            observers.Register(subscriber);
        }

        public static void Unsubscribe<TType, TCommandArgs>(TType type, Delegate subscriber)
            where TType : Type
            where TCommandArgs : CommandArgs
        {
            Unsubscribe(type, subscriber);
        }
        public static void Unsubscribe<TCommandArgs>(Action<object, TCommandArgs> action)
            where TCommandArgs : CommandArgs
        {
            Unsubscribe(typeof(TCommandArgs), action);
        }

        public static void Subscribe(Type type, Action subscriber)
        {
            Subscribe<Type, CommandArgs>(type, subscriber);
        }

        /// <summary>
        /// Does nothing when nothing was ever subscribed under the type.
        /// </summary>
        public static void Unsubscribe(Type type, Delegate subscriber)
        {
            if (CommandObservers.ContainsKey(type))
                CommandObservers[type].Unregister(subscriber);
        }

        /// <summary>
        /// Logs only the JavaScript type of the value, not its content.
        /// </summary>
        public void Dump(JsValue value)
        {
            Debug.WriteLine("Dump: JsValue::Type = {0}", value.Type.ToString());
        }

        /// <summary>
        /// Static, so Set and Get share one store across all instances, and scripts reach it
        /// through Application; every access is locked.
        /// </summary>
        private static Dictionary<string, object> _dictionary = new Dictionary<string, object>();

        public void Set(string key, object value)
        {
            lock (_dictionary)
                _dictionary[key] = value;
        }
        /// <summary>
        /// Returns null for a missing key, so a stored null and an absent key look the same.
        /// </summary>
        public object Get(string key)
        {
            lock (_dictionary)
                return _dictionary.ContainsKey(key) ? _dictionary[key] : null;
        }

        public static object Evaluate(string source)
        {
            return Evaluate<object>(source);
        }

        public static Jint.Engine GetEngine()
        {
            return _engine;
        }

        /// <summary>
        /// Requesting JsValue returns the raw completion value. Wrapped CLR objects are unwrapped
        /// to their Target, and other values, script objects and arrays included, are converted
        /// through ToObject.
        /// </summary>
        public static T Evaluate<T>(string source)
        {
            JsValue result = _engine.Execute(source).GetCompletionValue();
            // For example, "1 + 2" converts to a boxed double 3, so Evaluate<double> returns 3,
            // while Evaluate<int> fails the unboxing cast with InvalidCastException.
            if (typeof(T).Equals(typeof(JsValue)))
                return (T)(object)result;
            else if (result.IsObject() && result.AsObject() is ObjectWrapper)
                return (T)((ObjectWrapper)result.AsObject()).Target;
            else
                return (T)result.ToObject();
        }

        public void Assert(bool condition, string message)
        {
            Debug.Assert(condition, message);
        }

        public static string BaseUrl = string.Empty;
        /// <summary>
        /// Static lists filled by the onXxx script hooks and notified by the menu, login and map
        /// methods.
        /// </summary>
        public static Observers MapPinAddedObservers = new Observers();
        public static Observers MapShapeAddedObservers = new Observers();
        public static Observers LoginShowingObservers = new Observers();
        public static Observers LoginShowedObservers = new Observers();
        public static Observers MenuShowingObservers = new Observers();
        public static Observers MenuShowedObservers = new Observers();
        public static Observers MapClickedObservers = new Observers();

        /// <summary>
        /// Order matters: Showing observers, then the handler, then Showed observers. Because this
        /// is passed as the command, the observers receive the manager as their first argument.
        /// </summary>
        public void ShowMenu(List<UICommand> commands)
        {
            MenuShowingObservers.Notify();

            DispatchCommand<ShowMenuCommandArgs>(this, this, new ShowMenuCommandArgs() { Commands = commands });

            MenuShowedObservers.Notify();
        }

        /// <summary>
        /// Array form, converted to a list and sent down the same path.
        /// </summary>
        public void ShowMenu(UICommand[] commands)
        {
            ShowMenu(commands.ToList());
        }

        public void ShowLogin()
        {
            LoginShowingObservers.Notify();

            // Resolves to the overload that takes an ICommand, so the handler gets default args,
            // which is null, and the observers get this and null.
            DispatchCommand<LoginCommandArgs>(this, this);

            LoginShowedObservers.Notify();
        }

        /// <summary>
        /// The registered handler and the observers are both given the command itself.
        /// </summary>
        public static void DispatchCommand<T>(object sender, T command) where T : CommandArgs
        {
            // The handler runs first and then the observers, which are notified even when no
            // handler is registered.
            var instance = DependencyService.Get<ICommand<T>>(DependencyFetchTarget.GlobalInstance);
            if (instance != null) instance.Execute(sender, command);

            if (CommandObservers.ContainsKey(typeof(T))) CommandObservers[typeof(T)].Notify(sender, command);
        }

        /// <summary>
        /// Unlike the overload above, the observers receive command in place of sender, and the
        /// handler gets args, which default to null.
        /// </summary>
        public static void DispatchCommand<T>(object sender, ICommand<T> command, T args = default(T)) where T : CommandArgs
        {
            var instance = DependencyService.Get<ICommand<T>>(DependencyFetchTarget.GlobalInstance);
            if (instance != null) instance.Execute(sender, args);
            if (CommandObservers.ContainsKey(typeof(T))) CommandObservers[typeof(T)].Notify(command, args);
        }

        /// <summary>
        /// Maps a command argument type to its observers and is shared by every Subscribe,
        /// Unsubscribe and DispatchCommand call.
        /// </summary>
        public static Dictionary<Type, Observers> CommandObservers = new Dictionary<Type, Observers>();

        #endregion

    }

    /// <summary>
    /// Map view that keeps observable pin and shape collections and forwards map events to the
    /// static observer lists in ApplicationManager.
    /// </summary>
    public class MapManager : Xamarin.Forms.Maps.Map
    {
        /// <summary>
        /// Last region reported through OnMapVisibleRegionChanged; Region falls back to it when the
        /// live VisibleRegion is null.
        /// </summary>
        MapSpan _visibleRegion;

        public SmartObservableCollection<PinPoint> PinPoints { get; set; } = new SmartObservableCollection<PinPoint>();
        public SmartObservableCollection<Shape> Shapes { get; } = new SmartObservableCollection<Shape>();
        public bool IsClusteringEnabled { get; set; }
        /// <summary>
        /// Any change to either collection raises PropertyChanged under that collection's name, so
        /// listeners watching those names see adds and clears.
        /// </summary>
        public MapManager()
        {
            PinPoints.CollectionChanged += (s, e) => OnPropertyChanged("PinPoints");
            Shapes.CollectionChanged += (s, e) => OnPropertyChanged("Shapes");
        }

        private void PinPoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

        }

        public Pin CreatePin() { return CreatePinEx(PinType.Generic); }
        public Pin CreatePinEx(PinType type) { return new Pin() { Type = type }; }
        public PinPoint CreatePinPoint() { return new PinPoint(); }
        public Position CreatePosition(double latitude, double longitude) { return new Position(latitude, longitude); }

        private void AddPin(PinPoint pin)
        {
            PinPoints.Add(pin);
        }
        /// <summary>
        /// Adds to App.Map's shapes, not this instance's, then passes the shape to the script
        /// observers.
        /// </summary>
        public void AddShape(Shape shape)
        {
            App.Map.Shapes.Add(shape);
            ApplicationManager.MapShapeAddedObservers.Notify(shape);
        }

        public void OnMapClicked(double latitude, double longitude)
        {
            ApplicationManager.MapClickedObservers.Notify(latitude, longitude);
        }
        /// <summary>
        /// Notifies observers without the pin and does not add it.
        /// </summary>
        public void onMapPinAdded(PinPoint pin)
        {
            ApplicationManager.MapPinAddedObservers.Notify();
        }

        /// <summary>
        /// Adds every pin and then notifies once for the whole batch; an empty list still notifies
        /// once.
        /// </summary>
        public void AddPins(List<PinPoint> pins)
        {
            foreach (var pin in pins)
                AddPin(pin);
            ApplicationManager.MapPinAddedObservers.Notify();
        }
        public void OnMapVisibleRegionChanged(MapSpan visibleRegion)
        {
            _visibleRegion = visibleRegion;
        }

        /// <summary>
        /// Reading prefers the live VisibleRegion and falls back to the last reported region.
        /// Setting null is ignored, and any other value moves App.Map.
        /// </summary>
        public MapSpan Region
        {
            get
            {
                return App.Map.VisibleRegion ?? _visibleRegion;
            }
            set
            {
                if (value != null)
                    App.Map.MoveToRegion(value);
            }
        }

        public void SetSize(double width, double height)
        {
            this.WidthRequest = width;
            this.HeightRequest = height;
        }

        /// <summary>
        /// The Point holds latitude in X and longitude in Y, as built in PolygonClicked.
        /// </summary>
        public delegate void PolygonClickedEventHandler(Point position, EventArgs e);
        public event PolygonClickedEventHandler OnPolygonClicked;

        /// <summary>
        /// Every tap is reported as a map click first. Shapes are tested in order, and only the
        /// first that contains the tap raises OnPolygonClicked.
        /// </summary>
        public bool PolygonClicked(IEnumerable<Shape> shapes, double latitude, double longitude)
        {
            OnMapClicked(latitude, longitude);

            bool polygonClicked = false;

            var tap = new Point(latitude, longitude);

            foreach (Shape shape in shapes)
            {
                if (isPointInPolygon(tap, shape.Points))
                {
                    if (OnPolygonClicked != null)
                    {
                        OnPolygonClicked(tap, new EventArgs());
                    }
                    polygonClicked = true;
                    break;
                }
            }
            return polygonClicked;
        }

        /// <summary>
        /// Even-odd rule: an odd number of edge crossings means the tap is inside. The last vertex
        /// is assumed to repeat the first, so with n points the edges starting at point 0 to point
        /// n-2 are tested. An empty list returns false, and a single point matches only on an exact
        /// equal.
        /// </summary>
        public bool isPointInPolygon(Point tap, IEnumerable<Point> points)
        {
            int i, j = 0;
            // For example, 5 points (a closed square) give iPoints = 3, so the 4 edges starting at
            // points 0 to 3 are tested.
            var iPoints = points.Count() - 2;
            // Below -1 only for an empty list.
            if (iPoints < -1)
                return false;

            var aPoints = points.ToArray();

            var vert0 = aPoints[0];

            // Exactly -1 means a single point.
            if (iPoints < 0)
                return tap.X == vert0.X && tap.Y == vert0.Y;

            var vert1 = aPoints[1];

            // Each pass tests the edge from vert0 to vert1 and then carries vert1 forward as the
            // next start; j counts the crossings.
            for (i = 0; i <= iPoints; i++, vert0 = vert1)
            {
                vert1 = aPoints[i + 1];

                if (RayCastIntersect(tap, vert0, vert1))
                    j++;
            }
            return j % 2 == 1;
        }

        /// <summary>
        /// Clears the base Pins as well as both observable collections; ResumeRefresh ends with
        /// Refresh, which dispatches ForceMapRefresh.
        /// </summary>
        public void Clear()
        {
            this.SuspendRefresh();
            this.Pins.Clear();
            this.PinPoints.Clear();
            this.Shapes.Clear();
            this.ResumeRefresh();
        }

        /// <summary>
        /// Tests whether a ray cast from the tap toward increasing Y crosses edge A-B. Edges whose
        /// X range lies wholly on one side of the tap, or that lie wholly below it in Y, are
        /// rejected first.
        /// </summary>
        bool RayCastIntersect(Point tap, Point vertA, Point vertB)
        {
            double vertAx = vertA.X;
            double vertBx = vertB.X;
            double vertAy = vertA.Y;
            double vertBy = vertB.Y;

            double tapx = tap.X;
            double tapy = tap.Y;

            if ((vertAx > tapx && vertBx > tapx) || (vertAx < tapx && vertBx < tapx) || (vertAy < tapy && vertBy < tapy))
                return false;

            //find slope of polygon boundary line
            var dXverts = (vertAx - vertBx); // height
            var dYverts = (vertAy - vertBy); // length for horizontal calc
            var m = dXverts / dYverts;

            // The edge is written as x = m*y + bCross, so bTap below is the edge's Y at the tap's
            // X.
            var bCross = -vertAy * m + vertAx;



            var bTap = (tapx - bCross) / m;
            // For example, A=(0,0), B=(2,2) and tap=(1,0) give m=1, bCross=0 and bTap=1, which is
            // above 0, so the edge counts as a crossing.
            return bTap > tapy;
        }

        /// <summary>
        /// Runs whatever handler is registered for ICommand&lt;ForceMapRefresh&gt;, then its
        /// observers.
        /// </summary>
        public void Refresh()
        {
            ApplicationManager.DispatchCommand<ForceMapRefresh>(this, new ForceMapRefresh());
        }

        /// <summary>
        /// Acts on App.Map's collections, which need not be this instance's.
        /// </summary>
        public void SuspendRefresh()
        {
            App.Map.PinPoints.SuspendCollectionChangeNotification();
            App.Map.Shapes.SuspendCollectionChangeNotification();
        }

        public void ResumeRefresh()
        {
            App.Map.PinPoints.ResumeCollectionChangeNotification();
            App.Map.Shapes.ResumeCollectionChangeNotification();
            App.Map.Refresh();
        }
    }
}
