// Stand-in for XLabs (XLabs.Core, XLabs.IoC, XLabs.Platform, XLabs.Serialization, XLabs.Forms),
// which no registry serves here. Only the members that the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace XLabs
{
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value) { Value = value; }
        public T Value { get; }
    }
}

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public interface IDependencyContainer
    {
        IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class;
        IResolver GetResolver();
    }

    /// <summary>A container of factories, each keyed by the type it makes.</summary>
    public class SimpleContainer : IDependencyContainer, IResolver
    {
        private readonly Dictionary<Type, Func<IResolver, object>> _factories = new Dictionary<Type, Func<IResolver, object>>();

        public IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            _factories[typeof(T)] = r => func(r);
            return this;
        }

        public IResolver GetResolver() => this;

        public T Resolve<T>() where T : class
        {
            return _factories.TryGetValue(typeof(T), out var factory) ? (T)factory(this) : null;
        }
    }

    public static class Resolver
    {
        private static IResolver _resolver;

        public static bool IsSet => _resolver != null;

        public static void SetResolver(IResolver resolver)
        {
            if (_resolver != null) throw new InvalidOperationException("The resolver is already set.");
            _resolver = resolver;
        }

        public static void ResetResolver(IResolver resolver = null) => _resolver = resolver;

        public static T Resolve<T>() where T : class
        {
            if (_resolver == null) throw new InvalidOperationException("The resolver is not set.");
            return _resolver.Resolve<T>();
        }
    }
}

namespace XLabs.Platform.Device
{
    public interface IDisplay
    {
    }

    public interface IDevice
    {
        IDisplay Display { get; }
    }
}

namespace XLabs.Serialization
{
    public interface IJsonSerializer
    {
        string Serialize<T>(T obj);
        T Deserialize<T>(string data);
    }
}

namespace XLabs.Serialization.JsonNET
{
    public class JsonSerializer : IJsonSerializer
    {
        public string Serialize<T>(T obj) => Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        public T Deserialize<T>(string data) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data);
    }
}

namespace XLabs.Forms.Controls
{
    using XLabs.Serialization;

    /// <summary>
    /// A web view with a bridge: native code calls page functions with CallJsFunction, and the page
    /// sends named messages to the callbacks registered here. The platform's renderer loads Uri or
    /// Source and reports each load.
    /// </summary>
    public class HybridWebView : View
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(HybridWebView));

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(HybridWebView));

        private readonly Dictionary<string, Action<string>> _callbacks = new Dictionary<string, Action<string>>();

        /// <summary>Raised by the renderer when a page has loaded.</summary>
        public EventHandler LoadFinished;

        public event EventHandler<EventArgs<Uri>> Navigating;

        /// <summary>Raised for each CallJsFunction with the script the page runs.</summary>
        public event EventHandler<EventArgs<string>> JavaScriptLoadRequested;

        public HybridWebView(IJsonSerializer jsonSerializer)
        {
            JsonSerializer = jsonSerializer;
        }

        public IJsonSerializer JsonSerializer { get; }

        public Uri Uri
        {
            get => (Uri)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public WebViewSource Source
        {
            get => (WebViewSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>The scripts sent to the page, oldest first.</summary>
        public List<string> ScriptCalls { get; } = new List<string>();

        public void RegisterCallback(string name, Action<string> action) => _callbacks[name] = action;

        /// <summary>A message from the page: runs the callback registered under its name.</summary>
        public bool MessageReceived(string name, string data)
        {
            if (!_callbacks.TryGetValue(name, out var action)) return false;
            action(data);
            return true;
        }

        /// <summary>Each argument goes to the page serialized as JSON.</summary>
        public void CallJsFunction(string funcName, params object[] parameters)
        {
            var script = funcName + "(" + string.Join(",", parameters.Select(p => JsonSerializer.Serialize(p))) + ");";
            ScriptCalls.Add(script);
            JavaScriptLoadRequested?.Invoke(this, new EventArgs<string>(script));
        }

        public void OnNavigating(Uri uri) => Navigating?.Invoke(this, new EventArgs<Uri>(uri));

        public void OnLoadFinished() => LoadFinished?.Invoke(this, EventArgs.Empty);
    }
}
