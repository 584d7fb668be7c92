/*
 * Acts as the static hub of a Xamarin.Forms app. It lazily supplies the ApplicationManager, and a
 * timer-driven message pump hands queued delegates to the main thread. It also offers helpers for
 * embedded resources, AbsoluteLayout placement, orientation tracking and the XLabs resolver.
 * PushMessage may be called from any thread; entries wait in the queue until a timer tick drains
 * them. The constructor initializes the manager, sets DefaultApplicationAssembly and starts the
 * pump, so the single-argument resource helpers depend on an App having been built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DorteTia.Mobile.Application;
using DorteTia.Mobile.Model;
using DorteTia.Mobile.Threading;
using DorteTia.Mobile.Views;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace DorteTia.Mobile
{
    public class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Backing field for ApplicationManager; RegisterApplicationManager can set it, and so can
        /// any caller, since it is public.
        /// </summary>
        public static ApplicationManager _applicationManager;

        /// <summary>
        /// Assigning this directly skips OnOrientationChanged; only ChangeOrientation raises the
        /// event.
        /// </summary>
        public static StackOrientation Orientation { get; set; } = StackOrientation.Vertical;

        /// <summary>
        /// Held in a static field, so constructing a second App replaces the earlier timer
        /// reference.
        /// </summary>
        private static Timer _messagePumpTimer;



        public delegate void OrientationEventHandler(StackOrientation orientation, EventArgs e);

        public static event OrientationEventHandler OnOrientationChanged;

        public static ExtendedWebView WebView { get; set; }

        public static MapManager Map
        {
            get
            {
                return _mapManager;
            }
            set
            {
                if (_mapManager != value)
                    _mapManager = value;
            }
        }

        /// <summary>
        /// Returns a registered instance if one was set before the first read; otherwise it builds
        /// a default one and keeps it. Registering before the App constructor runs means the
        /// registered instance is the one initialized.
        /// </summary>
        public static ApplicationManager ApplicationManager
        {
            get
            {
                if (_applicationManager == null)
                    _applicationManager = new ApplicationManager();
                return _applicationManager;
            }
        }

        public static void RegisterApplicationManager(ApplicationManager applicationManager)
        {
            _applicationManager = applicationManager;
        }

        /// <summary>
        /// Pending delegate calls with their argument arrays, in FIFO order; Enqueue and Dequeue
        /// both happen under a lock on this queue object.
        /// </summary>
        private static Queue<Tuple<Delegate, object[]>> _messageQueue = new Queue<Tuple<Delegate, object[]>>();
        private static MapManager _mapManager;

        public App()
        {
            ApplicationManager.Initialize();
            DefaultApplicationAssembly = GetType().GetTypeInfo().Assembly;

            // The pump callback receives this instance as its state; the Timer type comes from the
            // app's own threading namespace.
            _messagePumpTimer = new Timer(MessagePumpTimerCallback, this, 3000, 100, true);
        }

        /// <summary>
        /// The unlocked Count check skips locking on empty ticks; the loop rechecks Count under the
        /// lock. Each tick posts messages until more than 50 ms have passed since it began. The
        /// check runs after each post, so at least one message goes out per non-empty tick, and the
        /// rest wait for the next tick.
        /// </summary>
        private void MessagePumpTimerCallback(object state)
        {
            if (_messageQueue.Count > 0)
            {
                lock (_messageQueue)
                {
                    DateTime start = DateTime.UtcNow;
                    while (_messageQueue.Count > 0)
                    {
                        var message = _messageQueue.Dequeue();
                        // This only schedules the call, so the 50 ms budget measures posting time,
                        // not the time the delegates take to run on the UI thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Arguments are bound at run time. A wrong argument count or type,
                                // or an exception thrown inside the target (wrapped in
                                // TargetInvocationException), is written to debug output and does
                                // not stop later messages.
                                message.Item1.DynamicInvoke(message.Item2);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine(ex.ToString());
                            }
                        });

                        if ((DateTime.UtcNow - start).TotalMilliseconds > 50)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The delegate runs later on the main thread, after every message queued before it.
        /// </summary>
        public static void PushMessage(Delegate @delegate, object[] parameters)
        {
            lock (_messageQueue)
            {
                _messageQueue.Enqueue(new Tuple<Delegate, object[]>(@delegate, parameters));
            }
        }

        /// <summary>
        /// The path is used as the full manifest name with no assembly prefix, unlike
        /// GetResourceStream. An unknown name gives a null stream, which StreamReader rejects with
        /// ArgumentNullException.
        /// </summary>
        public static string GetResource(string path)
        {
            Stream stream = typeof(ApplicationManager).GetTypeInfo().Assembly.GetManifestResourceStream(path);
            return GetResourceFromStream(stream);
        }

        /// <summary>
        /// Disposing the reader also closes the stream passed in.
        /// </summary>
        public static string GetResourceFromStream(Stream stream)
        {
            using (var sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// The property is set before the event fires, so handlers reading App.Orientation see the
        /// new value. The event fires even when the value is unchanged.
        /// </summary>
        public static void ChangeOrientation(StackOrientation orientation)
        {
            Orientation = orientation;
            if (OnOrientationChanged != null)
            {
                OnOrientationChanged(Orientation, new EventArgs());
            }
        }

        /// <summary>
        /// Children are added in argument order; no views gives an empty layout.
        /// </summary>
        public static StackLayout GetStackContainer(params View[] views)
        {
            var stackLayout = new StackLayout();
            foreach (View v in views)
            {
                stackLayout.Children.Add(v);
            }
            return stackLayout;
        }

        public enum AbsoluteLayoutPosition
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            Center,
            BottomCenter,
            TopCenter,
            CenterLeft,
            CenterRight,
            Full,
            Both
        }

        /// <summary>
        /// Position is proportional and size is -1 (auto-size): 0 puts the view against the left or
        /// top edge, 1 against the right or bottom, 0.5 centres it. Full and Both fill the layout.
        /// </summary>
        public static AbsoluteLayout OverlapView(AbsoluteLayout layout, View view, AbsoluteLayoutPosition subview)
        {
            // Any value the switch does not name keeps this empty rectangle.
            Rectangle rectangle = new Rectangle();
            switch (subview)
            {
                case AbsoluteLayoutPosition.BottomLeft:
                    rectangle = new Rectangle(0, 1, -1, -1);
                    break;
                case AbsoluteLayoutPosition.BottomRight:
                    rectangle = new Rectangle(1, 1, -1, -1);
                    break;
                case AbsoluteLayoutPosition.BottomCenter:
                    rectangle = new Rectangle(0.5, 1, -1, -1);
                    break;
                case AbsoluteLayoutPosition.TopLeft:
                    rectangle = new Rectangle(0, 0, -1, -1);
                    break;
                case AbsoluteLayoutPosition.TopRight:
                    rectangle = new Rectangle(1, 0, -1, -1);
                    break;
                case AbsoluteLayoutPosition.TopCenter:
                    rectangle = new Rectangle(0.5, 0, -1, -1);
                    break;
                case AbsoluteLayoutPosition.Center:
                    rectangle = new Rectangle(0.5, 0.5, -1, -1);
                    break;
                case AbsoluteLayoutPosition.CenterLeft:
                    rectangle = new Rectangle(0, 0.5, -1, -1);
                    break;
                case AbsoluteLayoutPosition.CenterRight:
                    rectangle = new Rectangle(1, 0.5, -1, -1);
                    break;
                case AbsoluteLayoutPosition.Full:
                case AbsoluteLayoutPosition.Both:
                    // Fills the layout: position and size are both proportional.
                    layout.Children.Add(view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                    return layout;
            }

            layout.Children.Add(view, rectangle, AbsoluteLayoutFlags.PositionProportional);
            return layout;
        }

        public static void InitializeWebView()
        {
            WebView = new ExtendedWebView();
        }

        public static void InitializeMapView()
        {
            Map = new MapManager();
        }

        /// <summary>
        /// Uses the view's current measured size, so the view must already be laid out. Example: on
        /// iOS inside a NavigationPage (toolbar 65), in Vertical orientation a view measuring
        /// 800×400 gets WidthRequest 465 and HeightRequest 735. In Horizontal orientation a 400×800
        /// view gets 865×400.
        /// </summary>
        public static void AdjustView(View view, Page container)
        {
            double height = view.Height;
            double width = view.Width;
            double toolbar = 0;
            if (container.Parent is NavigationPage)
            {
                toolbar = GetToolbarPadding();
            }

            // Only a shape that contradicts the stored orientation is changed; a view already
            // matching it is left alone.
            if (Orientation == StackOrientation.Horizontal && view.Width < view.Height)
            {
                view.WidthRequest = height + toolbar;
                view.HeightRequest = width;
            }
            else if (Orientation == StackOrientation.Vertical && view.Width > view.Height)
            {
                view.WidthRequest = height + toolbar;
                view.HeightRequest = width - toolbar;
            }
        }

        public static NavigationMenuView GetMainPage(Page page, List<UICommand> commands)
        {
            return new NavigationMenuView(page, commands, null);
        }

        public static Stream GetStreamFromPath(string path)
        {
            return typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(path);
        }

        public static Stream GetResourceStream(Assembly assembly, string resourcePath)
        {            
            // The manifest name is the assembly's simple name, a dot, then the path, so
            // "DorteTia.Mobile" and "Scripts.app.js" give "DorteTia.Mobile.Scripts.app.js". An
            // unknown name yields null.
            return assembly.GetManifestResourceStream(assembly.GetName().Name + $".{resourcePath}");
        }

        /// <summary>
        /// The reader disposes the resource stream. A missing resource gives a null stream and an
        /// ArgumentNullException from StreamReader.
        /// </summary>
        public static string GetResourceString(Assembly assembly, string resourcePath)
        {
            using (var sr = new StreamReader(GetResourceStream(assembly, resourcePath)))
            {
                return sr.ReadToEnd();
            }
        }

        public static Stream GetResourceStream(string resourcePath)
        {
            return GetResourceStream(DefaultApplicationAssembly, resourcePath);
        }

        public static string GetResourceString(string resourcePath)
        {
            return GetResourceString(DefaultApplicationAssembly, resourcePath);
        }        

        /// <summary>
        /// The App constructor sets this from the runtime type, so a subclass in another assembly
        /// makes that assembly the default.
        /// </summary>
        public static Assembly DefaultApplicationAssembly = null;

        /// <summary>
        /// Any existing resolver is reset first, so the latest device wins. IDisplay is resolved
        /// through the registered IDevice's Display.
        /// </summary>
        public static void SetResolver(IDevice device)
        {
            if (Resolver.IsSet)
            {
                Resolver.ResetResolver(null);
            }


            var container = new SimpleContainer()
                .Register(t => device)
                .Register(t => t.Resolve<IDevice>().Display);

            Resolver.SetResolver(container.GetResolver());
        }

        /// <summary>
        /// Depends on SetResolver having registered an IDevice beforehand.
        /// </summary>
        public static IDevice GetDevice()
        {
            return Resolver.Resolve<IDevice>();
        }

        public static IDisplay GetDisplay()
        {
            return GetDevice().Display;
        }

        public static string DBName { get; set; } = "sampleDB.sqlite";

        /// <summary>
        /// AdjustView adds this value when the page sits in a NavigationPage: 65 on iOS, 0 on every
        /// other platform.
        /// </summary>
        public static double GetToolbarPadding()
        {
            if (Device.RuntimePlatform == Device.iOS)
                return 65;
            else
                return 0;
        }

        /// <summary>
        /// Assigns only when the page differs, so setting the current page again does nothing. Any
        /// exception, including one from a null Application.Current, is swallowed.
        /// </summary>
        public static void SetMainPage(Page page)
        {
            try
            {
                if (Xamarin.Forms.Application.Current.MainPage != page)
                    Xamarin.Forms.Application.Current.MainPage = page;
            }
            catch
            {

            }
        }
    }
}
