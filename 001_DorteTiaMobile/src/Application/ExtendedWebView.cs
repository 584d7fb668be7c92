using System;
using System.IO;
using System.Net;
using Xamarin.Forms;
using XLabs.Serialization;
using System.Reflection;
using System.Diagnostics;
using Newtonsoft.Json;
using XLabs.Forms.Controls;

namespace DorteTia.Mobile.Application
{
    public class UserInfo
    {
        public UserInfo() { }
        /// <summary>
        /// Static, so one cookie container is shared by every UserInfo in the process.
        /// </summary>
        public static CookieContainer CookieContainer = new CookieContainer();
    }

    public delegate void WebViewNavigatedHandler(object sender, CookieNavigatedEventArgs args);

    /// <summary>
    /// Supports extra special methods for bridging C#/JavaScript calls.
    /// </summary>
    public class ExtendedWebView : ExtendedHybridWebView
    {
        /// <summary>
        /// Static and initialised before the first constructor hands it to the base.
        /// </summary>
        private static IJsonSerializer _serializer = new XLabs.Serialization.JsonNET.JsonSerializer();

        /// <summary>
        /// Hides the base event, so handlers added through a base-typed reference do not receive
        /// it.
        /// </summary>
        public new event WebViewNavigatedHandler Navigated;

        public CookieCollection Cookies { get; protected set; }

        public ExtendedWebView() : base(_serializer)
        {
            // The assignment replaces any handler set earlier.
            this.LoadFinished = (s, e) =>
            {
                Debug.WriteLine("PDS");
            };
        }

        /// <summary>
        /// Cookies is updated only when someone subscribes, and only after the handlers run.
        /// Handlers therefore still see the previous cookies.
        /// </summary>
        public virtual void OnNavigated(CookieNavigatedEventArgs args)
        {
            var handler = this.Navigated;
            if (handler != null)
            {
                handler(this, args);
                this.Cookies = args.Cookies;
            }
        }

        public void SetHtmlByResourcePath(string resourcePath, Assembly resourceAssembly = null)
        {
            var source = new HtmlWebViewSource();
            // Falls back to App.DefaultApplicationAssembly when no assembly is given.
            source.Html = App.GetResourceString(resourceAssembly ?? App.DefaultApplicationAssembly, resourcePath);
            source.BaseUrl = ApplicationManager.BaseUrl;
            this.Source = source;
        }

        public void LoadHTMLFromFile(string file, string folder)
        {
            this.LoadHTMLFromFile(folder + "/" + file);
        }

        public void LoadHTMLFromFile(string path)
        {
            Uri = GetUriFromPath(path);
        }

        private Uri GetUriFromPath(string path)
        {
            // Path.Combine discards BaseUrl when path is rooted.
            return new Uri(Path.Combine(ApplicationManager.BaseUrl, path));
        }

        /// <summary>
        /// Register a typed lambda as callback.
        /// This will try to deserialize the given json automatically to the given type specified in the callback lambda
        /// T => the parm type of the lambda which is expected to be given in json and is to be deserialized to the lambda parm type
        /// name = > the name of the javascript function (callable from js)
        /// action => lambda to be called
        /// </summary>
        public new void RegisterCallback<T>(string name, Action<T> action)
        {
            // The string from JavaScript is deserialized to T before action runs. A
            // deserialization error is thrown from inside the callback.
            base.RegisterCallback(name, (string jsonValue) => action(JsonConvert.DeserializeObject<T>(jsonValue)));
        }
    }

    public enum CookieNavigationMode
    {
        Back,
        Forward,
        New,
        Refresh,
        Reset
    }

    public class CookieNavigationEventArgs : EventArgs
    {
        public string Url { get; set; }
        public CookieNavigationEventArgs() { }
    }

    public class CookieNavigatedEventArgs : CookieNavigationEventArgs
    {
        public CookieCollection Cookies { get; set; }
        public CookieNavigationMode NavigationMode { get; set; }
        public CookieNavigatedEventArgs() { }
    }
}
