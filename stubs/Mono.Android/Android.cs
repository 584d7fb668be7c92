// Stand-in for the Android device (Mono.Android): the Android API that the project calls, doing
// the device's part: activities, windows, layouts inflated from the app's XML, drawables read from
// its files, text views and switches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public abstract class Enum : Object
    {
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>
    /// The app's resource ids: the const fields of its Resource class, by kind and name.
    /// </summary>
    public static class ResourceIdManager
    {
        private static readonly Dictionary<int, (string Kind, string Name)> ById = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<(string, string), int> ByName = new Dictionary<(string, string), int>();

        public static void UpdateIdValues()
        {
        }

        private static void Load()
        {
            if (ById.Count > 0) return;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var kind in types.Where(t => t.IsNested && t.DeclaringType.Name == "Resource" && t.DeclaringType.Namespace != "Android"))
                    foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var id = (int)field.GetValue(null);
                        ById[id] = (kind.Name.ToLowerInvariant(), field.Name);
                        ByName[(kind.Name.ToLowerInvariant(), field.Name)] = id;
                    }
            }
        }

        public static (string Kind, string Name) Find(int id)
        {
            lock (ById)
            {
                Load();
                if (!ById.TryGetValue(id, out var entry))
                    throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
                return entry;
            }
        }

        public static int Find(string kind, string name)
        {
            lock (ById)
            {
                Load();
                return ByName.TryGetValue((kind, name), out var id) ? id : 0;
            }
        }

        /// <summary>Where the app's files of this kind lie, as packaged beside the program.</summary>
        public static string PathOf(int id, string extension)
        {
            var (kind, name) = Find(id);
            var path = Path.Combine(AppContext.BaseDirectory, "Resources", kind, name + extension);
            if (!File.Exists(path))
                throw new Android.Content.Res.Resources.NotFoundException(path);
            return path;
        }
    }
}

namespace Android
{
    public sealed class Resource : Java.Lang.Object
    {
        public sealed class Drawable : Java.Lang.Object
        {
        }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        public abstract Java.Lang.Object GetSystemService(string name);

        public abstract Android.Content.Res.Resources Resources { get; }

        /// <summary>The app's private files: a folder of the device stand-in.</summary>
        public Java.IO.File FilesDir
        {
            get
            {
                System.IO.Directory.CreateDirectory(StandIn.Device.FilesDir);
                return new Java.IO.File(StandIn.Device.FilesDir);
            }
        }

        /// <summary>Creates the activity and runs its OnCreate on the main looper.</summary>
        public void StartActivity(Type type)
        {
            var activity = (Android.App.Activity)Activator.CreateInstance(type);
            Android.OS.Looper.MainLooper.Post(() =>
            {
                // As on Android, the app's process runs in the device's language.
                var culture = new CultureInfo(Java.Util.Locale.Default.ToString().Replace('_', '-'));
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
                activity.PerformCreate();
            });
        }
    }

    public class ContextWrapper : Context
    {
        private static readonly Android.Content.Res.Resources AppResources = new Android.Content.Res.Resources();

        public override Java.Lang.Object GetSystemService(string name)
        {
            // Only the layout inflater is served here, and every other name gives null. Android
            // returns its system service for each name it defines.
            return name == LayoutInflaterService ? new Android.Views.LayoutInflater(this) : null;
        }

        public override Android.Content.Res.Resources Resources => AppResources;
    }

    public class ContextThemeWrapper : ContextWrapper
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    public class Activity : Android.Content.ContextThemeWrapper
    {
        private readonly Android.Views.Window _window = new Android.Views.Window();

        public virtual Android.Views.Window Window => _window;

        internal void PerformCreate()
        {
            Console.WriteLine("[device] activity " + GetType().FullName);
            OnCreate(new Android.OS.Bundle());
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        /// <summary>The user presses the back key.</summary>
        public virtual void OnBackPressed()
        {
        }
    }

    public class Application : Android.Content.ContextWrapper
    {
        public static Android.Content.Context Context { get; } = new Application();
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public virtual void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public virtual void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context) { Context = context; }

        public Android.Content.Context Context { get; }

        public int Id { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public virtual T FindViewById<T>(int id) where T : View
        {
            return Id == id ? this as T : null;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context) : base(context) { }

        public List<View> Children { get; } = new List<View>();

        public override T FindViewById<T>(int id)
        {
            return base.FindViewById<T>(id) ?? Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
        }
    }

    /// <summary>Builds views from the app's layout XML: each element becomes a view, and android:id its id.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Android.Content.Context _context;

        public LayoutInflater(Android.Content.Context context) { _context = context; }

        public virtual View Inflate(int resource, ViewGroup root)
        {
            var view = Create(XDocument.Load(Android.Runtime.ResourceIdManager.PathOf(resource, ".xml")).Root);
            // With a non-null root, Android attaches the new view and returns the root itself.
            // This stub adds the view to root but returns the new view.
            root?.Children.Add(view);
            return view;
        }

        private View Create(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "TextView":
                    view = new Android.Widget.TextView(_context) { Text = (string)element.Attribute(AndroidNs + "text") };
                    break;
                // Only TextView gets its own class. Any other element becomes a plain ViewGroup, a
                // Switch or Button included, so FindViewById<Switch> on its id gives null. Android
                // would build the widget the element names.
                default:
                    var group = new ViewGroup(_context);
                    group.Children.AddRange(element.Elements().Select(Create));
                    view = group;
                    break;
            }
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = Android.Runtime.ResourceIdManager.Find("id", id.Substring(id.IndexOf('/') + 1));
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Android.Content.Context context) : base(context) { }

        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Android.Content.Context context) : base(context) { }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Android.Content.Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        /// <summary>A tap by the user: an enabled button changes its state.</summary>
        public void Toggle()
        {
            // A disabled button ignores Toggle here. Android's toggle() flips the state whether or
            // not the button is enabled; only the click is blocked when it is disabled.
            if (Enabled) Checked = !Checked;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Android.Content.Context context) : base(context) { }

        public virtual Android.Graphics.Drawables.Drawable ThumbDrawable { get; set; } = new Android.Graphics.Drawables.Drawable();

        public virtual Android.Graphics.Drawables.Drawable TrackDrawable { get; set; } = new Android.Graphics.Drawables.Drawable();

        public string TextOn { get; set; }

        public string TextOff { get; set; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Android.Graphics.ColorFilter ColorFilter { get; private set; }

        public virtual void SetColorFilter(Android.Graphics.ColorFilter colorFilter) => ColorFilter = colorFilter;
    }
}
